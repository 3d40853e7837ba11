using System;
using System.Collections.Generic;

using JALMELIO.Observation;

using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Resource store
/// </summary>
public class ResourceStore : KrakenBaseStore<ResourceStore>
{
    #region API endpoints

    /// <summary>
    /// Resources (read-only)
    /// </summary>
    public readonly ObservableDictionary<int, Resource> displayedResources;

    /// <summary>
    /// Resources from server
    /// </summary>
    public readonly ObservableDictionary<int, Resource> serverResources;

    /// <summary>
    /// Modified resource amounts that have not been sent to the server.
    /// </summary>
    public readonly ObservableDictionary<int, float> modifiedResourceAmounts;

    /// <summary>
    /// A user's max resource amounts
    /// </summary>
    public readonly ObservableDictionary<int, float> maxOwnedAmounts;

    /// <summary>
    /// User Energy object.
    /// </summary>
    public readonly ObservableDictionary<int, Energy> userEnergy;

    /// <summary>
    /// Recovery screen resources.
    /// </summary>
    public readonly ObservableObject<RecoveryResources> recoveryResources;

    /// <summary>
    /// Maximum number of creations per sync.
    /// </summary>
    public int maxCreationsPerSync;

    /// <summary>
    /// The production interrupted.
    /// </summary>
    public bool productionInterrupted;

    /// <summary>
    /// Constructor
    /// </summary>
    public ResourceStore() : base()
    {
        // Every dictionary shares the store transaction so a game-state update can be applied as
        // one batch.
        storeTrx.Add(displayedResources = new ObservableDictionary<int, Resource>());
        storeTrx.Add(serverResources = new ObservableDictionary<int, Resource>());
        storeTrx.Add(modifiedResourceAmounts = new ObservableDictionary<int, float>());
		storeTrx.Add(maxOwnedAmounts = new ObservableDictionary<int, float>());
        storeTrx.Add(userEnergy = new ObservableDictionary <int, Energy>());
        storeTrx.Add(recoveryResources = new ObservableObject <RecoveryResources>());

        // Add response hook resources API updates
        KrakenApplication.Instance.remoteClient.AddResponseHook<Dictionary<int, Resource>>("resources", this, OnResourcesUpdate);

        // Add response hook user_energy API updates
        KrakenApplication.Instance.remoteClient.AddResponseHook<Dictionary<int, Energy>>("user_energy", this, OnEnergyUpdate);

        // Add response hook for recovery resource api updates
        KrakenApplication.Instance.remoteClient.AddResponseHook<RecoveryResources>("recovery_resources", this, OnRecoveryResourcesUpdate);

        // Observers are bound per ResourceType key, so a resource id with no matching enum value
        // is stored but never refreshes the displayed value.
        foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
        {
            // Register observers on each indexed resource in the server resources
            serverResources.ObserveKey((int) type, GetServerResourceObserver(type));

            // Register observers on each modified resource amount
            modifiedResourceAmounts.ObserveKey((int) type, GetModifiedResourceAmountObserver(type));
        }
        // The server and modified dictionaries are still empty at this point, so this normally
        // adds nothing; displayed values are filled later by the key observers.
        InitializeDisplayedResources();

        // Adhoc api comm
        KrakenApplication.Instance.remoteClient.AddResponseHook<int>("production_interrupted", this, OnInterruptionUpdate);
    }

    private void OnResourcesUpdate(Dictionary<int, Resource> updatedResources)
    {
        if (updatedResources != null)
        {
            foreach (int key in updatedResources.Keys)
            {
                // Entries are merged by key, not replaced; a resource left out of the payload
                // keeps its old value, and each assignment fires the matching observer.
                serverResources[key] = updatedResources[key];
            }
        }
    }

    private void OnEnergyUpdate(Dictionary<int, Energy> updatedEnergy)
    {
        if (updatedEnergy != null)
        {
            foreach (KeyValuePair<int, Energy> keyPair in updatedEnergy)
            {
                userEnergy[keyPair.Key] = keyPair.Value;
            }
        }
    }

    private void OnRecoveryResourcesUpdate(RecoveryResources recoveryResources)
    {
        if (recoveryResources != null)
        {
            this.recoveryResources.val = recoveryResources;
        }
    }

    /// <summary>
    /// Updates all data with new game state
    /// </summary>
    /// <param name="gameState">Game state.</param>
    public void OnGameStateUpdate(GameState gameState)
    {
        // Energy is applied last; resources go first so their observers have refreshed displayed
        // amounts before other listeners react.
        maxCreationsPerSync = gameState.maxCreationsPerSync;
        OnResourcesUpdate(gameState.resources);
        OnRecoveryResourcesUpdate(gameState.recoveryResources);
        OnInterruptionUpdate(gameState.productionInterrupted);
        OnEnergyUpdate(gameState.userEnergy);
    }

    private void InitializeDisplayedResources()
    {
        foreach (KeyValuePair<int, Resource> pair in serverResources)
        {
            float modified;
            // An unsent local change defaults to 0 when none is recorded for that key.
            modified = modifiedResourceAmounts.TryGetValue(pair.Key, out modified) ? modified : 0.0f;

            Resource r = Resource.DeepCopy(pair.Value);
            // The displayed amount is server amount plus the unsent change, limited by cap; a null
            // cap means no limit. For example, amount 80, change 30, cap 100 gives 100.
            r.amount = Mathf.Min(pair.Value.amount + modified, pair.Value.cap ?? float.MaxValue);
            displayedResources[pair.Key] = r;
        }
        UpdateMaxOwnedAmount();
    }

    private ObserverCallback<Resource, Resource> GetServerResourceObserver(ResourceType type)
    {
        return (oldValue, newValue) 
            => 
        {
            int type2 = (int) type;

            float modified;
            modified = modifiedResourceAmounts.TryGetValue(type2, out modified) ? modified : 0.0f;

            // A deep copy is written, so changing the displayed amount never touches the server
            // record.
            Resource r = Resource.DeepCopy(newValue);
            r.amount = Mathf.Min(newValue.amount + modified, newValue.cap ?? float.MaxValue);
            displayedResources[type2] = r;
            UpdateMaxOwnedAmount();
        };
    }

    private ObserverCallback<float, float> GetModifiedResourceAmountObserver(ResourceType type)
    {
        return (oldValue, newValue) 
            => 
        {
            int type2 = (int) type;

            // Only update the displayed resources if we have a copy of the server resource
            if (serverResources.ContainsKey(type2))
            {
                Resource r = serverResources[type2];
                Resource r2 = Resource.DeepCopy(r);
                // newValue is the whole unsent amount for this resource, not a step, so it is
                // added to the server amount again each time.
                r2.amount = Mathf.Min(r.amount + newValue, r.cap ?? float.MaxValue);
                displayedResources[type2] = r2;
            }
            UpdateMaxOwnedAmount();
        };
    }

    private void UpdateMaxOwnedAmount()
    {
        foreach (KeyValuePair<int, Resource> pair in displayedResources)
        {
            float max = 0;
            if (maxOwnedAmounts.ContainsKey(pair.Key))
            {
                max = maxOwnedAmounts[pair.Key];
            }
            // The maximum only rises: it is the highest displayed amount seen so far for each key,
            // starting from 0.
            maxOwnedAmounts[pair.Key] = Mathf.Max(max, pair.Value.amount);
        }
    }

    /// <summary>
    /// A function to update the interrupted state from API.
    /// </summary>
    /// <param name="interrupted">Interrupted.</param>
    void OnInterruptionUpdate(int interrupted)
    {
        // Any non-zero value from the API means production was interrupted.
        productionInterrupted = !(interrupted == 0);
    }

    /// <summary>
    /// True only when a price list exists and every price is met; an empty list returns true.
    /// </summary>
    public bool HasEnoughResourcesForPostingGroupComment()
    {
        bool hasRequired = true;
        List<int> postGroupCommentPrice = Singleton<ConfigStore>.Instance.postGroupCommentPrice;
        if (postGroupCommentPrice != null)
        {
            for (int i = 0; i < postGroupCommentPrice.Count; i++)
            {
                // Price index i is matched to resource key i + 1, so the list must follow resource
                // ids from 1; a key missing from displayedResources throws.
                hasRequired &= this.displayedResources[i+1].amount >= postGroupCommentPrice[i];
            }
        } else
        {
            // With no configured price, posting is refused.
            hasRequired = false;
        }
        
        return hasRequired;
    }

    #endregion
}
