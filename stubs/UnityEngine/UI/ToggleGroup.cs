// Stand-in for Unity's ToggleGroup: keeps at most one of its toggles on.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] bool m_AllowSwitchOff;

		readonly List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff
		{
			get { return m_AllowSwitchOff; }
			set { m_AllowSwitchOff = value; }
		}

		/// <summary>A group that may not be left empty turns its first toggle on when none is.</summary>
		protected override void Start()
		{
			base.Start();
			EnsureValidState();
		}

		public void EnsureValidState()
		{
			if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0) m_Toggles[0].isOn = true;
		}

		public void RegisterToggle(Toggle toggle)
		{
			if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
		}

		public void UnregisterToggle(Toggle toggle)
		{
			m_Toggles.Remove(toggle);
		}

		/// <summary>Turns every other toggle of the group off (firing their onValueChanged).</summary>
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in m_Toggles.ToArray())
			{
				if (other == toggle || !other.isOn) continue;
				other.isOn = false;
			}
		}

		public bool AnyTogglesOn()
		{
			foreach (Toggle toggle in m_Toggles)
			{
				if (toggle.isOn) return true;
			}
			return false;
		}
	}
}
