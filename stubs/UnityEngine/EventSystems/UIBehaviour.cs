// Stand-in for Unity's UIBehaviour: the base of UI components, with the overridable UI callbacks.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}

		protected virtual void OnRectTransformDimensionsChange() { }
		protected virtual void OnTransformParentChanged() { }
		protected virtual void OnCanvasGroupChanged() { }

		/// <summary>Lets a CanvasGroup tell the UI under it that its settings changed, as the engine does.</summary>
		internal void SendCanvasGroupChanged()
		{
			OnCanvasGroupChanged();
		}
	}
}
