// Stand-in for PlayMaker's PlayMakerFSM component: holds one Fsm, starts it with the object and updates it every frame.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	// Instantiate hands the copy the original's Fsm; Awake gives the copy its own.
	[SerializeField] private Fsm fsm;

	public Fsm Fsm
	{
		get
		{
			if (fsm == null) fsm = new Fsm(this);
			return fsm;
		}
	}

	public string ActiveStateName { get { return Fsm.ActiveStateName; } }

	public void SendEvent(string eventName)
	{
		Fsm.Event(eventName);
	}

	private void Awake()
	{
		if (fsm != null && fsm.Owner != this) fsm = fsm.CopyFor(this);
	}

	private void Start()
	{
		Fsm.Start();
	}

	private void Update()
	{
		Fsm.Update();
	}
}
