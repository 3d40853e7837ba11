/*
 * Plays, cues and stops audio events as a state machine enters and exits states, chosen by the
 * current object type. A config asset is loaded once into a static map shared by every instance of
 * the same closed generic type. The map is created empty before the abstract LoadConfig runs, and
 * it is checked for entries afterward. OnStateEnter resets per-event play counts and plays every
 * event configured for the entered state. OnStateExit cues and/or stops those events according to
 * their flags.
 */
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Utility;
using UnityEngine;

public abstract class StateMachineAudioEmitter< TObjectType, TStateTypeEnum, TStateEventConfig, TConfig > : AudioEmitter where TStateTypeEnum : struct, System.IConvertible where TStateEventConfig : AnimatorStateAudioEventConfig< TStateTypeEnum > where TConfig : ScriptableObject
{
	#region Fields
	/// <summary>
	/// Per-event play counts for PlayEventLimitedTimesPerState. OnStateEnter clears them, so limits
	/// apply per state visit.
	/// </summary>
	protected Dictionary< string, int > playCounts = new Dictionary< string, int >( );
	protected TStateTypeEnum? currentStateType = null;
	#endregion

	#region Properties
	protected abstract string configFileName { get; }
	#endregion

	#region Methods
	protected abstract void LoadConfig( TConfig config );
	#endregion

	#region Static Fields
	// The map of object types and their corresponding events.
	protected static Dictionary< TObjectType, TStateEventConfig[] > stateLoopingEventsMap = null;
	#endregion

	#region Static Private Methods
	protected virtual void InitializeStatic( object obj )
	{
		// The map's null check makes loading happen at most once. If AssetStore is not ready yet,
		// a later call from OnStateEnter tries again.
		if( stateLoopingEventsMap == null && AssetStore.Instance != null && configFileName != null )
		{
			stateLoopingEventsMap = new Dictionary< TObjectType, TStateEventConfig[] >( );

			var configAsset = AssetStore.Instance.GetAsset< TConfig >( obj, AssetStore.GetAssetName( AssetChannel.AudioConfig, configFileName ) );

			if( configAsset == null )
			{
				Logging.LogWarning( "{0}: Configuration for {1} could not be loaded from asset {2}.", Logging.GetLogPrefix( this ), GetType().Name, configFileName );
			}

			// Runs even when the asset failed to load, after the warning, so LoadConfig receives
			// null in that case.
			LoadConfig( configAsset );

			if( stateLoopingEventsMap.Count == 0 )
			{
				Logging.LogWarning( "{0}: No state looping events for {1} were loaded.", Logging.GetLogPrefix( this ), GetType().Name );
			}

			AssetStore.Instance.ClearQueriedAssets( obj );
		}
	}
	#endregion

	#region Private Properties
	protected virtual TStateEventConfig[] eventsForCurrentObjectType
	{
		get
		{
			TStateEventConfig[] events = null;

			// Returns null when the map is not loaded, the object type is invalid or null, or the
			// type has no entry.
			if( stateLoopingEventsMap != null && currentObjectTypeValid && currentObjectType != null )
			{
				stateLoopingEventsMap.TryGetValue( currentObjectType, out events );
			}

			return events;
		}
	}

	protected abstract bool currentObjectTypeValid { get; }
	protected abstract TObjectType currentObjectType { get; }
	#endregion

	#region MonoBehaviour Implementation
	protected virtual void Awake( )
	{
		InitializeStatic( this );
	}

	protected virtual void OnDestroy( )
	{
		CancelInvoke( );
	}
	#endregion

	#region Protected Methods
	/// <summary>
	/// Expects "name,max". With "hit,2", the first two calls in a state play the event and later
	/// calls return. If the max fails to parse it becomes 0: the first call still plays, because a
	/// new entry is stored without checking, and every later call returns.
	/// </summary>
	public virtual void PlayEventLimitedTimesPerState( string eventNameCommaMaxTimes )
	{
		string[] parts = eventNameCommaMaxTimes.Split( ',' );

		string eventName = parts[ 0 ];
		int maxCount;
		int.TryParse( parts[ 1 ], out maxCount );

		int count;

		if( playCounts.TryGetValue( eventName, out count ) )
		{
			if( count >= maxCount )
			{
				return;
			}

			playCounts[ eventName ] = count + 1;
		}
		else
		{
			playCounts[ eventName ] = 1;
		}

		PlayEvent( eventName );
	}

	protected virtual void OnStateExit( TStateTypeEnum stateType )
	{
		var events = eventsForCurrentObjectType;

		if( events != null )
		{
			for( var i = 0; i < events.Length; ++i )
			{
				if( events[ i ].state.Equals( stateType ) )
				{
					// An event with both flags set is cued first and then stopped.
					if( events[ i ].cueOnExit )
					{
						TriggerCue( events[ i ].eventName );
					}

					if( events[ i ].stopOnExit )
					{
						StopEvent( events[ i ].eventName );
					}
				}
			}
		}
	}

	protected virtual void OnStateEnter( TStateTypeEnum stateType )
	{
		// Retried here so events still load when the asset store was unavailable during Awake.
		InitializeStatic( this );

		playCounts.Clear( );

		var events = eventsForCurrentObjectType;

		if( events != null )
		{
			for( var i = 0; i < events.Length; ++i )
			{
				if( events[ i ].state.Equals( stateType ) )
				{
					PlayEvent( events[ i ] );
				}
			}
		}
	}
	#endregion
}
