/*
 * Caches competition instances and the user's progress in them, keyed by integer id, from two
 * response hooks and from OnGameStateUpdate. Each handler opens transactions on the observables it
 * touches and commits only when its own BeginTransaction returned true. Removing an instance also
 * drops the progress stored under the same key. A progress update that lists fewer collected
 * levels than the cached entry is ignored. lastInstanceUpdatedDate records the highest
 * lastUpdatedDate seen.
 */
using System.Collections.Generic;
using System;
using JALMELIO.Extension;
using JALMELIO.Observation;

public class CompetitionStore : KrakenBaseStore<CompetitionStore>
{
	public readonly ObservableDictionary<int, CompetitionInstance> competitionInstances;
	public readonly ObservableDictionary<int, UserCompetition> competitionProgresses;
	
	/// <summary>
	/// Starts at 0 and only ever rises; removals never lower it.
	/// </summary>
	public int lastInstanceUpdatedDate { get; private set; }
	
	private PreferenceStore _prefStore;
	/// <summary>
	/// Reads PreferenceStore.Instance on first access and keeps it in _prefStore.
	/// </summary>
	private PreferenceStore prefStore {
		get {
			if( this._prefStore == null) {
				this._prefStore = PreferenceStore.Instance;
			}
			return this._prefStore;
		}
	}
	
	public CompetitionStore()
    {
        this.storeTrx.Add(this.competitionInstances = new ObservableDictionary<int, CompetitionInstance>());
        this.storeTrx.Add(this.competitionProgresses = new ObservableDictionary<int, UserCompetition>());
        
		RemoteClient remote = KrakenApplication.Instance.remoteClient;
		
		remote.AddResponseHook<Dictionary<int, CompetitionInstance>>("competition_instances", this, this.OnCompetitionInstancesUpdate, null, null);
		remote.AddResponseHook<Dictionary<int, UserCompetition>>("competition_progresses", this, this.OnCompetitionProgressesUpdate, null, null);
	}
	
	public void OnToastClick(ToastOverlayController<ToastType>.ToastNotification toast){
		KrakenScreenController.Instance.ShowDialog<TaskListDialogController>();
	}
	
    public void OnCompetitionInstancesUpdate(Dictionary<int, CompetitionInstance> newCompetitionInstances) {
        if (newCompetitionInstances == null) return;

	    bool csiWasTrx = this.competitionInstances.BeginTransaction();
		// The progress transaction is opened too, because removing an instance also removes the
		// progress with the same key.
		bool cupWasTrx = this.competitionProgresses.BeginTransaction();
		
        foreach (KeyValuePair<int, CompetitionInstance> kvp in newCompetitionInstances) {
			if(kvp.Value == null) {
            	this.competitionInstances.Remove(kvp.Key);
				this.competitionProgresses.Remove(kvp.Key);
        	} else {
				this.competitionInstances[kvp.Key] = kvp.Value;
				// Example: receiving dates 100 and then 90 leaves the value at 100.
				if(kvp.Value.lastUpdatedDate > this.lastInstanceUpdatedDate) {
					this.lastInstanceUpdatedDate = kvp.Value.lastUpdatedDate;
				}
			}
        }
		
		if(csiWasTrx) {
        	this.competitionInstances.CommitTransaction();
		}
        
		if(cupWasTrx) {
			this.competitionProgresses.CommitTransaction();
		}
	}
	
	public void OnCompetitionProgressesUpdate(Dictionary<int, UserCompetition> competitionProgresses) {
		if (competitionProgresses == null) return;
		
		bool wasTrx = this.competitionProgresses.BeginTransaction();
		
        foreach (KeyValuePair<int, UserCompetition> kvp in competitionProgresses) {
			if(kvp.Value == null) {
            	this.competitionProgresses.Remove(kvp.Key);
        	} else {
				// The cached entry is read before any overwrite. For example, cached 3
				// levelsCollected and incoming 2 keeps the cached entry; equal or higher counts
				// replace it, and keys not yet cached are always accepted.
				UserCompetition serverComp = this.competitionProgresses.GetValueOrDefault(kvp.Key);
				UserCompetition clientComp = kvp.Value;

				// sometimes the server is behind and it routes us to old data in latent data
				// In this case we should ignore it!
				if(serverComp != null && (clientComp.levelsCollected.Count < serverComp.levelsCollected.Count)) {
					continue;
				}
				this.competitionProgresses[kvp.Key] = kvp.Value;
        	}
       }
       
       if(wasTrx) {
	       	this.competitionProgresses.CommitTransaction();
       }
	}
	
	public void OnGameStateUpdate(GameState gameState) {
		// Both transactions are opened before the handlers run; the handlers then begin and commit
		// according to their own BeginTransaction results.
		bool csiWasTrx = this.competitionInstances.BeginTransaction();
		bool cupWasTrx = this.competitionProgresses.BeginTransaction();

        if (gameState.competitionInstances != null) {
            this.OnCompetitionInstancesUpdate(gameState.competitionInstances);
        }
        if (gameState.competitionProgresses != null) {
            this.OnCompetitionProgressesUpdate(gameState.competitionProgresses);
        }
       
		if(csiWasTrx) {
        	this.competitionInstances.CommitTransaction();
		}
        
		if(cupWasTrx) {
			this.competitionProgresses.CommitTransaction();
		}
	}
}
