// Stand-in for the Unity Logs Viewer's Reporter: the in-game log window, which here only remembers that it was asked to show.
using UnityEngine;

public class Reporter : MonoBehaviour
{
	private static Reporter instance;

	/// <summary>The reporter in the scene, made on first use when there is none.</summary>
	public static Reporter Instance
	{
		get
		{
			if (instance == null)
			{
				var go = new GameObject("Reporter");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<Reporter>();
			}
			return instance;
		}
	}

	public bool show;

	public void doShow()
	{
		show = true;
	}

	private void Awake()
	{
		if (instance == null) instance = this;
	}
}
