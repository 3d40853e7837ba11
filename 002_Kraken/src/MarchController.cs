/*
 * Shows one march from the realm store as a moving group: a root transform that follows the
 * march's position, on-foot troop, dragon or single-unit figures under characterContainer, and
 * name and size labels tinted by owner. Setup subscribes OnMarchUpdate to the store, and each
 * model change goes through UpdateModel, which rebuilds or mirrors the figures only when the trip
 * itself changes. Update runs the trip on server time: it moves the root, fires one-shot source
 * and arrival events (latched by sourceTimePast and arrivalTimePast), and staggers figures into
 * their arrival spots. Destroy unsubscribes, unregisters from RealmController and, when pooled,
 * resets every field for reuse.
 */
using JALMELIO.Observation;
using JALMELIO.Extension;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JALMELIO;
using UnityEngine.UI;

public class MarchController : PoolableObject, IClickListener
{
    /// <summary>
    /// Snap distance in Update is this value times march.speed times TILE_SIZE, so faster marches
    /// tolerate a larger gap before snapping instead of smoothing.
    /// </summary>
    static readonly float MARCH_SMOOTH_INTERPOLATION_THRESHOLD = 1f; // Units --> diameters of tile, multiplied by the march's speed

    /// <summary>
    /// Fast-play divisor for the trip's delays and travel time when a foreign march is first seen
    /// after its destination time.
    /// </summary>
    static readonly int MARCH_FASTPLAY_SPEED = 4;
    /// <summary>
    /// Cap on the fast-played travel time, in the same units as the march timestamps.
    /// </summary>
    static readonly int MARCH_FASTPLAY_MAX_DURATION = 2;

    public Transform characterContainer;

    public Text nameLabel;
    public Text sizeLabel;
    
    /// <summary>
    /// Set once every figure is arriving or arrived, so the arrival transition in Update stops
    /// rerunning; cleared whenever figures are rebuilt or leave again.
    /// </summary>
    private bool characterArriving;
    /// <summary>
    /// When set, Destroy runs on the first Update after arrivalTimePast latches.
    /// </summary>
    private bool destroyOnArrival = false;
    /// <summary>
    /// Latch so the "returning march left" notification in Update fires once per trip; reset in
    /// UpdateModel when the trip changes.
    /// </summary>
    private bool sourceTimePast;
    
    /// <summary>
    /// Latch for the arrival block in Update; OnMarchUpdate clears it again so a removed march
    /// replays its arrival.
    /// </summary>
    private bool arrivalTimePast;
    
    /// <summary>
    /// Per-figure arrival angles, indexed in Update in positionInfo order: dragons use dragonAngles
    /// and every other figure uses characterAngles.
    /// </summary>
    private float[] characterAngles;
    private float[] dragonAngles;

    static readonly float CHARACTER_SPAWN_RADIUS_MIN = RealmLayoutTileController.TILE_SIZE/8f;
    static readonly float CHARACTER_SPAWN_RADIUS_MAX = RealmLayoutTileController.TILE_SIZE/4f;
    
    public static readonly float CHARACTER_ARRIVING_MAX_DURATION = 10f;
    
    /// <summary>
    /// Holds every created figure, troops and dragons alike, with its offset and projection;
    /// characters and dragons split the same figures by kind.
    /// </summary>
    public readonly Dictionary<RealmCharacterController, CharacterPositionInfo> positionInfo = new Dictionary<RealmCharacterController, CharacterPositionInfo>();
    public readonly HashSet<RealmDragonController> dragons = new HashSet<RealmDragonController>();
    public readonly HashSet<RealmCharacterController> characters = new HashSet<RealmCharacterController>();
    
    public March march { get; private set; }
   
    /// <summary>
    /// Applies a new march model. Fast-play and figure rebuilds run only when the trip changes,
    /// while labels and colours update on every call.
    /// </summary>
    public void UpdateModel(March march)
    {
        March oldMarch = this.march;

        int now = (int)TimeSyncStore.Instance.CurrentServerTimestamp;

        // Fast-play is considered only on the first model or when the returning flag flips, so
        // repeated updates to the same leg don't restart the timeline.
        if (oldMarch == null || oldMarch.returning != march.returning)
        {
            // Force fast playback for foreign marches that are already past their destination time
            if (now >= march.destinationTime && !march.isStationing && !march.OwnedByMe)
            {
                // Example: a trip with departure delay 8, travel 20 and arrival delay 4 becomes 2,
                // min(2, max(1, 5)) = 2 and 1, all restarted from now.
                int departureDelay = (int)(march.DepartureDelay / MARCH_FASTPLAY_SPEED);
                int arrivalDelay = (int)(march.ArrivalDelay / MARCH_FASTPLAY_SPEED);
                int duration = Mathf.Min(MARCH_FASTPLAY_MAX_DURATION, Mathf.Max(1, (march.destinationTime - march.sourceTime) / MARCH_FASTPLAY_SPEED));
                // The four timestamps are rewritten in order, each one built on the previous, so
                // the shortened trip starts at now.
                march.departureTime = now;
                march.sourceTime = march.departureTime + departureDelay;
                march.destinationTime = march.sourceTime + duration;
                march.arrivalTime = march.destinationTime + arrivalDelay;
            }
         }

        this.march = march;

        bool returning = march.returning;

        gameObject.name = string.Format("March ({0}, {1}): {2}", march.marchType.ToString(), march.objectId, march.name);
        nameLabel.text = march.displayName;
        // Owner types not listed in the switch, such as the player's own marches, keep the white
        // default.
        RealmHelper.OwnerColorType ownerColorType = RealmHelper.GetOwnerColorType(march.ownerUserId, march.ownerGroupId);
        Color troopColor = Color.white;
        switch (ownerColorType)
        {
            case RealmHelper.OwnerColorType.CLAN:
                troopColor = SingletonBehaviour<AssetContainerController>.Instance.colorAsset.troopClan;
                break;
            case RealmHelper.OwnerColorType.ENEMY:
                troopColor = SingletonBehaviour<AssetContainerController>.Instance.colorAsset.troopEnemy;
                break;
            case RealmHelper.OwnerColorType.OTHER:
                troopColor = SingletonBehaviour<AssetContainerController>.Instance.colorAsset.troopOther;
                break;
        }

        sizeLabel.color = troopColor;
        nameLabel.color = troopColor;
        switch (march.marchType)
        {
            // The troop count is shown only on the outbound leg of these three types, with group
            // separators, e.g. 12345 as "(12,345)" in an English culture.
            case MarchType.USER_OFFENSIVE_STATIC:
                sizeLabel.text = returning ? string.Empty : string.Format("({0:n0})", march.size);
                break;
            case MarchType.USER_DEFENSIVE:
                sizeLabel.text = returning ? string.Empty : string.Format("({0:n0})", march.size);
                break;
            case MarchType.USER_RALLY_JOIN:
                sizeLabel.text = returning ? string.Empty : string.Format("({0:n0})", march.size);
                break;
            default:
                sizeLabel.text = string.Empty;
                break;
        }
        
        // Figures are rebuilt or repositioned only for a new trip: the first model, a changed
        // destination, or a departure after the old arrival.
        if(oldMarch == null || oldMarch.DestinationPosition != march.DestinationPosition || oldMarch.arrivalTime < march.departureTime)
        {
            sourceTimePast = false;
            arrivalTimePast = false;

            // First model, or a medic-state march: the figures are rebuilt from scratch and sent
            // off from their spawn offsets.
            if(oldMarch == null || march.state == MarchState.MEDIC)
            {
                // Troops and dragons are both cleared here. CreateCharacters then adds a
                // fresh set of dragons to the dragons set and positionInfo.
                ClearCharacters();
                    
                CreateCharacters();

                foreach(KeyValuePair<RealmCharacterController, CharacterPositionInfo> positioningInformation in this.positionInfo)
                { 
                    ((BasePoolableObject)positioningInformation.Key).transform.localPosition = positioningInformation.Value.position;
                    // Leave starts each figure moving.
                    positioningInformation.Key.Leave();
                }
                
            } else if(!oldMarch.returning) // resend action, waypoint indication
            {
                // Positions are kept when a march turns back with no state from a source other
                // than the old destination; otherwise each offset is mirrored through the centre
                // so the wedge points the new way.
                bool skipMovingOff = returning && !march.state.HasValue && march.SourcePosition != oldMarch.DestinationPosition;

                foreach(KeyValuePair<RealmCharacterController, CharacterPositionInfo> kvp in positionInfo)
                {
                    Vector2 position = kvp.Value.position;
                    if(!skipMovingOff)
                    {
                        position = -position;
                    }
                    // Update rewrites the entry in place, so positionInfo keeps the same figure
                    // keys and figures.
                    kvp.Value.Update(new CharacterPositionInfo(position, march.direction));
                }

                // Projections change with the new direction, so they are shifted back to start at
                // zero.
                CalibrateCharacterProjection();

                // While the march still sits on its source, figures idle facing the travel
                // direction until ReturnMarchCharacters sees it move.
                if((march.CurrentPosition - march.SourcePosition).magnitude <= 0.0001f)
                {
                    foreach(KeyValuePair<RealmCharacterController, CharacterPositionInfo> kvp in positionInfo)
                    {
                        kvp.Key.Idle();
                        kvp.Key.facing = march.direction;
                    }
                }

                // display sent in animation
                SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(new CoroutineFunction(ReturnMarchCharacters), this);
            }
            else
            {
                // A march that was already returning gets a fresh set of figures for its new trip.
                ClearCharacters();
                
                CreateCharacters();

                foreach (KeyValuePair<RealmCharacterController, CharacterPositionInfo> positioningInformation in this.positionInfo)
                {
                    ((BasePoolableObject)positioningInformation.Key).transform.localPosition = positioningInformation.Value.position;
                    positioningInformation.Key.Leave();
                }
            }
        }
        
        UpdateLabelVisibility();
    }
    
    /// <summary>
    /// Arrived marches are not subscribed to store updates and are flagged to destroy themselves
    /// once the arrival block has run.
    /// </summary>
    public void Setup(March march, bool arrived=false)
    {
        if(!arrived)
        {
            Singleton<RealmStore>.Instance.marches.ObserveKey(march.key, OnMarchUpdate);
        }
        
        UpdateModel(march);
        destroyOnArrival = arrived;

        if(march != null)
        {
            // The root starts at the model's current position, so Update smooths from there
            // instead of snapping.
            this.transform.localPosition = march.CurrentPosition;
        }
    }
    
    /// <summary>
    /// Non-forced deactivation keeps the player's own marches on screen.
    /// </summary>
    public void Deactivate(bool force)
    {
        // Owned marches are only destroyed on force
        if(!force && march.ownerUserId == UserStore.Instance.gameUser.userId)
        {
            return;
        }
        
        Destroy();
    }
    
    /// <summary>
    /// Store observer. A removal replays the last known model so the march can finish its arrival
    /// before it destroys itself.
    /// </summary>
    public void OnMarchUpdate(March oldValue, March newValue)
    {
        // Skip realm update additions on pause
        if(Singleton<RealmStore>.Instance.Paused)
        {
            return;
        }
            
        // Delete march
        if (newValue == null)
        {
            RealmStore store = Singleton<RealmStore>.Instance;
            // The observation is dropped first, so no further updates reach a controller that is
            // about to end.
            store.marches.RemoveObservationOnKey(march.key, OnMarchUpdate);

            March lastMarch = store.lastMarches.GetValueOrDefault(march.key);
            if (lastMarch != null)
            {
                UpdateModel(lastMarch);
                // Cleared after UpdateModel so the arrival block in Update runs again for the
                // replayed model, even when the trip did not change.
                arrivalTimePast = false;
            }

            destroyOnArrival = true;
        }
        // Update march
        else
        {
            UpdateModel(newValue);
        }
    }
    
    /// <summary>
    /// Coroutine that holds figures until the march leaves its source, then sends them off and lets
    /// the arrival transition run again.
    /// </summary>
    IEnumerator ReturnMarchCharacters()
    {
        // Exact vector equality: the loop waits one frame at a time until the current position
        // differs at all from the source.
        while (march.CurrentPosition == march.SourcePosition)
        {
            yield return null;
        }

        foreach(KeyValuePair<RealmCharacterController, CharacterPositionInfo> entry in positionInfo)
        {
            if(march.state == MarchState.RALLY)
            {
                // Rally figures restart from the tile's upper centre before leaving.
                entry.Key.transform.localPosition = RealmLayoutTileController.TILE_UPPER_CENTER;
            }
            
            entry.Key.Leave();
        }

        characterArriving = false;
    }
    
    /// <summary>
    /// Destroys figures by kind and drops them from positionInfo, so the dictionary never keeps a
    /// destroyed key.
    /// </summary>
    private void ClearCharacters(bool clearTroops=true, bool clearDragons=true)
    {
        if(clearTroops && characters.Count > 0)
        {
            foreach(RealmCharacterController c in characters)
            {
                positionInfo.Remove(c);
                c.Destroy();
            }
            characters.Clear();
        }
        if(clearDragons && dragons.Count > 0)
        {
            foreach(RealmDragonController c in dragons)
            {
                positionInfo.Remove(c);
                c.Destroy();
            }
            dragons.Clear();
        }
        characterArriving = false;
    }

    /// <summary>
    /// Builds the figures for the current march type and their offsets, then sets up projections
    /// and arrival angles. Types not handled below get no figures.
    /// </summary>
    private void CreateCharacters()
    {
        // creating troops and dragons for combat, gathering and rally marches
        if(march.marchType == MarchType.USER_OFFENSIVE_STATIC || march.marchType == MarchType.USER_DEFENSIVE
        || march.marchType == MarchType.USER_GATHERING || march.marchType == MarchType.USER_RALLY_JOIN)
        {
            // Only a hidden medic character is created when returning from triage
            if(march.returning && march.state == MarchState.MEDIC && march.level.HasValue && march.level.Value == 1)
            {
                RealmCharacterController character = (RealmCharacterController)SingletonBehaviour<RealmController>.Instance.InstantiateRealmCharacter();
                character.transform.SetParent(this.characterContainer, true);
                character.Setup(gameObject, RealmCharacterType.Medic, CombatSide.NONE);
                character.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.MARCH);
                positionInfo[character] = new CharacterPositionInfo(Vector2.zero, this.march.direction);
                this.characters.Add(character);
                character.gameObject.SetActive(false);
                return;
            }
            
            // @NOTE: Get created characters from the march model
            List<DisplayedTroop> troops = new List<DisplayedTroop>();
            List<DisplayedHero> dragons = new List<DisplayedHero>();
            AccessibleTechTree techTree = TechTreeStore.Instance.techTree;
            foreach(RealmComponent component in march.components)
            {
                if(component.componentType == RealmComponentType.TROOP)
                {                    
                    // Stats are looked up by troop id and level. Amount drives both the sort order
                    // and which troops get slots.
                    troops.Add(new DisplayedTroop {troopId = component.componentId, level = component.level, stats = techTree.troops[component.componentId].stats[component.level], amount = component.size});
                    continue;
                }
                if(component.componentType == RealmComponentType.DRAGON)
                {
                    // For dragons the component size is read as the rank and indexes heroRanks.
                    dragons.Add(new DisplayedHero {heroType = component.componentId, heroRank = (int)component.size, heroTier = 1, level = component.level, stats = techTree.heroRanks[component.componentId][(int)component.size]});
                    continue;
                }
            }
            
            #pragma warning disable RECS0018 // Both comparisons are based on integer types and are always true or false because of the limits of the integer type.
            // Both sorts are descending: the largest troop stacks and highest dragon ranks come
            // first.
            troops.Sort((DisplayedTroop dt1, DisplayedTroop dt2) => -dt1.amount.CompareTo(dt2.amount));
            dragons.Sort((DisplayedHero dh1, DisplayedHero dh2) => -dh1.heroRank.CompareTo(dh2.heroRank));
            #pragma warning restore RECS0018

            // Objects should take up at most a 180 degree angle wedge in the direction of travel
            float troopDegreePadding = (180f / RealmHelper.CHARACTER_COUNT);
            // With no dragons this divides by zero, but the dragon loops below then run zero
            // times, so the value is never used.
            float dragonDegreePadding = (180f / dragons.Count);

            // Create vectors that are [troopDegreePadding] apart to be used to calculate initial troop positions
            Vector2[] troopPositions = new Vector2[RealmHelper.CHARACTER_COUNT];
            Vector2[] dragonPositions = new Vector2[dragons.Count];
            for(int i = 0; i < RealmHelper.CHARACTER_COUNT; i++)
            {
                // Slots sit at the centres of equal slices of a half-turn from -90 degrees. For
                // example, 2 dragons get padding 90 and angles -45 and 45 around the travel
                // direction.
                Quaternion rotation = Quaternion.Euler(0,0,-90 + troopDegreePadding*(i+0.5f));
                troopPositions[i] = rotation * this.march.direction * CHARACTER_SPAWN_RADIUS_MAX;
            }
            // Hero positions are closer than troop positions
            for(int i = 0; i < dragons.Count; i++)
            {
                Quaternion rotation = Quaternion.Euler(0,0,-90 + dragonDegreePadding*(i+0.5f));
                dragonPositions[i] = rotation * this.march.direction * CHARACTER_SPAWN_RADIUS_MIN;
            }

            CombatSide side = CombatSide.NONE;
            if (march.marchType == MarchType.USER_OFFENSIVE_STATIC)
            {
                side = CombatSide.ATTACKER;
            }
            else if(march.marchType == MarchType.USER_DEFENSIVE)
            {
                side = CombatSide.DEFENDER;
            }

            // Troop types fill the slots in turn, largest first: with 3 types and 5 slots the
            // indices run 0, 1, 2, 0, 1. With no troops, no troop figures are made.
            for(int i = 0; troops.Count > 0 && i < RealmHelper.CHARACTER_COUNT; i++)
            {
                RealmTroopController character = (RealmTroopController)SingletonBehaviour<RealmController>.Instance.InstantiateRealmTroop();
                character.transform.SetParent(this.characterContainer, true);
                character.Setup(gameObject, RealmCharacterType.Troop, side, troops[i % troops.Count]);
                character.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.MARCH);
                positionInfo[character] = new CharacterPositionInfo(troopPositions[i], this.march.direction);
                this.characters.Add(character);
            }
            for(int i = 0; i < dragons.Count; i++)
            {
                RealmDragonController character = (RealmDragonController)SingletonBehaviour<RealmController>.Instance.InstantiateRealmDragon();
                character.transform.SetParent(this.characterContainer, true);
                character.Setup(gameObject, RealmCharacterType.Dragon, side, dragons[i]);
                character.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.MARCH);
                positionInfo[character] = new CharacterPositionInfo(dragonPositions[i], this.march.direction);
                this.dragons.Add(character);
            }
        }
        else if(march.marchType == MarchType.USER_SCOUTING)
        {
            RealmCharacterController character = (RealmCharacterController)SingletonBehaviour<RealmController>.Instance.InstantiateRealmCharacter();
            character.transform.SetParent(this.characterContainer, true);
            character.Setup(gameObject, RealmCharacterType.Scout, CombatSide.NONE);
            character.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.MARCH);
            // The single scout, wizard and trader figures all start at the tile's upper centre.
            positionInfo[character] = new CharacterPositionInfo(RealmLayoutTileController.TILE_UPPER_CENTER, this.march.direction);
            this.characters.Add(character);
        }
        else if(march.marchType == MarchType.USER_CASTING)
        {
            RealmCharacterController character = (RealmCharacterController)SingletonBehaviour<RealmController>.Instance.InstantiateRealmCharacter();
            character.transform.SetParent(this.characterContainer, true);
            character.Setup(gameObject, RealmCharacterType.Wizard, CombatSide.NONE);
            character.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.MARCH);
            positionInfo[character] = new CharacterPositionInfo(RealmLayoutTileController.TILE_UPPER_CENTER, this.march.direction);
            this.characters.Add(character);
        }
        else if(march.marchType == MarchType.USER_RESOURCE)
        {
            RealmCharacterController character = (RealmCharacterController)SingletonBehaviour<RealmController>.Instance.InstantiateRealmCharacter();
            character.transform.SetParent(this.characterContainer, true);
            character.Setup(gameObject, RealmCharacterType.Trader, CombatSide.NONE);
            character.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.MARCH);
            positionInfo[character] = new CharacterPositionInfo(RealmLayoutTileController.TILE_UPPER_CENTER, this.march.direction);
            this.characters.Add(character);
        }
        
        // Arrays are sized from the final counts, matching the separate dragon and non-dragon
        // indices used in Update.
        CalibrateCharacterProjection();
        this.characterAngles = RealmHelper.CalculateCharacterAngles(this.characters.Count);
        this.dragonAngles = RealmHelper.CalculateCharacterAngles(this.dragons.Count);
    }
    
    // Subtracts the minimal projection so the others move to the starting zero projection position
    private void CalibrateCharacterProjection()
    {
        // Example: projections 0.3, 0.5 and 0.8 become 0, 0.2 and 0.5. With no entries nothing
        // changes.
        float min = float.MaxValue;
        foreach(CharacterPositionInfo info in positionInfo.Values)
        {
            if(info.projection < min)
            {
                min = info.projection;
            }
        }
        foreach(CharacterPositionInfo info in positionInfo.Values)
        {
            info.projection -= min;
        }
    }
    
    /// <summary>
    /// Covers troops and dragons alike, since positionInfo holds both.
    /// </summary>
    public void SetCharactersActive(bool active)
    {
        foreach(RealmCharacterController character in this.positionInfo.Keys)
        {
            character.gameObject.SetActive(active);
        }
    }
    
    /// <summary>
    /// Label rules by phase: after destination time, single-unit types and self-initiated attacks
    /// show only the name; other arrived marches hide both labels; en route, both labels show.
    /// </summary>
    private void UpdateLabelVisibility()
    {
        // Activity Visual (and in going target conquest march)
        if (Singleton<TimeSyncStore>.Instance.CurrentServerTime >= march.DestinationDateTime && ((march.marchType == MarchType.USER_OFFENSIVE_STATIC && march.targetActivityInitiatorId == march.ownerUserId) || march.marchType == MarchType.USER_SCOUTING || march.marchType == MarchType.USER_CASTING || march.marchType == MarchType.USER_RESOURCE))
        {
            nameLabel.gameObject.SetActive(true);
            sizeLabel.gameObject.SetActive(false);
        }
        // Post Arrival
        else if(Singleton<TimeSyncStore>.Instance.CurrentServerTime >= march.DestinationDateTime)
        {
            nameLabel.gameObject.SetActive(false);
            sizeLabel.gameObject.SetActive(false);
        }
        // March In Route
        else
        {
            nameLabel.gameObject.SetActive(true);
            sizeLabel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Per frame: moves the root, fires the one-shot source and arrival events, and moves figures
    /// into their arrival spots near the end of the trip.
    /// </summary>
    void Update()
    {
        DateTime serverTime = TimeSyncStore.Instance.CurrentServerTime;
        Vector3 localPosition = this.transform.localPosition;
        Vector2 currentPosition = march.CurrentPosition;
        
        // Snap to CurrentPosition when far from it, otherwise smooth out the precalculated locations
        if(((Vector2)localPosition - currentPosition).magnitude > (march.speed*RealmLayoutTileController.TILE_SIZE*MARCH_SMOOTH_INTERPOLATION_THRESHOLD))
        {
            this.transform.localPosition = currentPosition;
        }
        else
        {
            this.transform.localPosition = march.GetSmoothPosition(serverTime, localPosition);
        }

        // Handle troop fixups/info when reaching the source
        if (serverTime >= march.SourceDateTime && sourceTimePast == false)
        {
            // Notify the target activity that the returning march has left
            if(march.returning)
            {
                // Activity controllers are looked up by key and may be absent, in which case
                // nothing is notified.
                if (march.marchType == MarchType.USER_OFFENSIVE_STATIC)
                {
                    RealmKey activityKey = RealmObject.GetObjectKey(RealmObjectType.USER_ACTIVITY_ATTACK, march.targetActivityId.Value);
                    CombatActivityController controller = SingletonBehaviour<RealmController>.Instance.GetActivityController(activityKey) as CombatActivityController;
                    if(controller != null)
                    {
                        controller.OnOffensiveMarchLeft(this);
                    }
                }
                
                else if (march.marchType == MarchType.USER_GATHERING)
                {
                    RealmKey activityKey = RealmObject.GetObjectKey(RealmObjectType.USER_ACTIVITY_GATHER, march.targetActivityId.Value);
                    GatheringActivityController controller = SingletonBehaviour<RealmController>.Instance.GetActivityController(activityKey) as GatheringActivityController;
                    if(controller != null)
                    {
                        controller.OnGatheringMarchLeft(this);
                    }
                }
            }
            
            sourceTimePast = true;
        }

        // Time that marching character units start arriving at/around 1x TILE_SIZE aura of destination.
        float characterArrivingDuration = Mathf.Min(CHARACTER_ARRIVING_MAX_DURATION, march.destinationTime - march.sourceTime);

        // Transition marching character units to arriving before project reaches destination.
        if(!characterArriving && (march.DestinationDateTime - serverTime).TotalSeconds < characterArrivingDuration)
        {
            bool returnArrived = true;
            bool exitMarch = false;

            if(march.marchType == MarchType.USER_OFFENSIVE_STATIC && !march.returning)
            {
                // An outbound attack exits when someone else started the target activity, or when
                // the activity still allows joining.
                exitMarch = march.targetActivityInitiatorId != march.ownerUserId;
                if(!exitMarch)
                {
                    RealmKey activityKey = RealmObject.GetObjectKey(RealmObjectType.USER_ACTIVITY_ATTACK, march.targetActivityId.Value);
                    Activity activity = Singleton<RealmStore>.Instance.activities.GetValueOrDefault(activityKey);
                    if (activity != null && activity.AllowJoin)
                    {
                        exitMarch = true;
                    }
                }
            }

            int characterIndex = 0;
            int dragonIndex = 0;
            foreach(KeyValuePair<RealmCharacterController, CharacterPositionInfo> kvp in positionInfo)
            {
                float characterAngle = 0f;

                if(kvp.Key.character == RealmCharacterType.Dragon)
                {
                    characterAngle = this.dragonAngles[dragonIndex++];
                }
                else
                {
                    characterAngle = this.characterAngles[characterIndex++];
                }
                
                
                // Only figures still parented here and moving get a destination. Others that are
                // neither arriving nor arrived keep this block rerunning on later frames.
                if(kvp.Key.transform.parent == this.characterContainer && kvp.Key.FsmActiveStateEquals(RealmCharacterController.MARCH_STATE_MOVING))
                {
                    Vector2 destinationPosition = RealmHelper.CalculateCharacterDestinationPosition(march, kvp.Key, characterAngle, exitMarch);
                    kvp.Key.Arrive(destinationPosition, exitMarch);
                }
                
                // Don't immediately remove the characters, they should arrive at their destination staggered gracefully
                else if(!kvp.Key.FsmActiveStateEquals(RealmCharacterController.MARCH_STATE_ARRIVING) && !kvp.Key.FsmActiveStateEquals(RealmCharacterController.MARCH_STATE_ARRIVED))
                {
                    returnArrived = false;
                }
            }

            if(returnArrived)
            {
                characterArriving = true;
            }
        }

        // Transition arrived characters along the destination
        if(!arrivalTimePast && (march.DestinationDateTime - serverTime).TotalSeconds < characterArrivingDuration)
        {
            foreach(KeyValuePair<RealmCharacterController, CharacterPositionInfo> kvp in positionInfo)
            {
                if(kvp.Key.FsmActiveStateEquals(RealmCharacterController.MARCH_STATE_ARRIVED))
                {
                    // The root moved this frame from localPosition to its new position, so arrived
                    // figures are shifted back by that amount and stay put on the map.
                    kvp.Key.transform.localPosition = kvp.Key.transform.localPosition + localPosition - this.transform.localPosition;
                }
            }
        }
        
        // Fires once per trip, after both the destination and arrival times have passed.
        if (serverTime >= march.DestinationDateTime && serverTime >= march.ArrivalDateTime && arrivalTimePast == false)
        {
            // After return marches have arrived, hide the characters
            if(march.returning)
            {
                foreach(RealmCharacterController character in positionInfo.Keys)
                {
                    character.gameObject.SetActive(false);
                }
            }
            
            // Send arrived hook to attack march
            else if(march.marchType == MarchType.USER_OFFENSIVE_STATIC)
            {
                RealmKey activityKey = RealmObject.GetObjectKey(RealmObjectType.USER_ACTIVITY_ATTACK, march.targetActivityId.Value);
                CombatActivityController controller = SingletonBehaviour<RealmController>.Instance.GetActivityController(activityKey) as CombatActivityController;
                if(controller != null)
                {
                    controller.OnOffensiveMarchArrived(this);
                }
            }

            arrivalTimePast = true;
        }
        
        UpdateLabelVisibility();
        
        if(arrivalTimePast && destroyOnArrival)
        {
            Destroy();
        }
    }

    /// <summary>
    /// Unsubscribes and unregisters before base.Destroy. State is reset only when the object goes
    /// back to a pool, so a reused controller starts clean.
    /// </summary>
    public override bool Destroy()
    {
        RealmKey key = march.key;
        
        Singleton<RealmStore>.Instance.marches.RemoveObservationOnKey(key, OnMarchUpdate);
        SingletonBehaviour<RealmController>.Instance.RemoveMarchController(key);

        // The key is read before this point because a pooled controller ends with march set to
        // null.
        bool hasPool = base.Destroy();
        
        // Clear
        if(hasPool)
        {
            // Stop character move coroutines
            SingletonBehaviour<CoroutineRunner>.Instance.StopCoroutine(new CoroutineFunction(ReturnMarchCharacters), this);
            
            // Destroy all created characters
            this.ClearCharacters();

            CancelInvoke("Destroy");

            this.characterArriving = false;
            this.destroyOnArrival = false;
            this.sourceTimePast = false;
            this.arrivalTimePast = false;

            this.characterAngles = null;
            this.dragonAngles = null;
            
            this.march = null;
        }

        return hasPool;
    }

    /// <summary>
    /// Returns true when it handled the click: it switches to the realm, centres the camera on the
    /// march, then opens its realm menu.
    /// </summary>
    public bool OnClick()
    {
        if (march != null)
        {
            // Center on the march
            SingletonBehaviour<NavigationController>.Instance.NavigateToRealm(null, () =>
            {
                SingletonBehaviour<NavigationController>.Instance.realmCameraController.CenterAt(march, RealmHelper.OBJECT_ONSCREEN_OFFSET, true, null, () => {
                    KrakenScreenController.Instance.ShowRealmMenu(march, false);
                });
            });
            return true;
        }
        return false;
    }
}
