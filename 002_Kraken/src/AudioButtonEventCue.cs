/*
 * Turns pointer input on the required EventTrigger into an audio event. Pressing plays the event.
 * Releasing cues it onward if the pointer is still over the object, and stops it if the pointer
 * left.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent( typeof( EventTrigger ) )]
public class AudioButtonEventCue : MonoBehaviour
{
	public string eventName = "interface.generic.close_down";
	private string eventFired;

	private void Awake( )
	{
		var eventTrigger = GetComponent< EventTrigger >( );
		var downTrigger = new EventTrigger.Entry( );
		downTrigger.eventID = EventTriggerType.PointerDown;
		downTrigger.callback.AddListener( ( eventData ) => OnEventDown( ) );
		// Each entry's lambda discards the pointer event data and calls the matching public
		// handler.
		eventTrigger.triggers.Add( downTrigger );

		var upTrigger = new EventTrigger.Entry( );
		upTrigger.eventID = EventTriggerType.PointerUp;
		upTrigger.callback.AddListener( ( eventData ) => OnEventUp( ) );
		eventTrigger.triggers.Add( upTrigger );

		var exitTrigger = new EventTrigger.Entry( );
		exitTrigger.eventID = EventTriggerType.PointerExit;
		exitTrigger.callback.AddListener( ( eventData ) => OnEventExit( ) );
		eventTrigger.triggers.Add( exitTrigger );

		var enterTrigger = new EventTrigger.Entry( );
		enterTrigger.eventID = EventTriggerType.PointerEnter;
		enterTrigger.callback.AddListener( ( eventData ) => OnEventEnter( ) );
		eventTrigger.triggers.Add( enterTrigger );
	}

	public void OnEventDown( )
	{
		eventFired = eventName;
		AudioController.Instance.PlayEvent( eventFired );
	}

	public void OnEventUp( )
	{
		// eventFired is set by down or enter and cleared by exit. For example, press, drag out and
		// release stops the sound, while press, drag out, re-enter and release still cues it.
		if( eventFired != null )
		{
			AudioController.Instance.CueEvent( eventFired, false );
			eventFired = null;
		}
		else
		{
			AudioController.Instance.StopEvent( eventName );
		}
	}

	public void OnEventExit( )
	{
		eventFired = null;
	}

	public void OnEventEnter( )
	{
		eventFired = eventName;
	}
}
