/*
 * Subscribes to "game_state" responses from the remote client and fans each GameState out to the
 * stores. StartObservation registers the hook with this instance as owner, and StopObservation
 * removes it by the same key and owner; StartLateObservation does nothing. OnGameStateUpdate is
 * static, so it can also be called directly, and updates each store in a fixed sequence.
 */
using JALMELIO.Observation;

public class GameStateObserver : IObserver
{
    #region IObserver implementation

    public void StartObservation()
    {
        KrakenApplication.Instance.remoteClient.AddResponseHook<GameState>("game_state", this, OnGameStateUpdate);
    }

    public void StartLateObservation()
    {
    }

    public void StopObservation()
    {
        KrakenApplication.Instance.remoteClient.RemoveResponseHook("game_state", this);
    }

    #endregion
    
    /// <summary>
    /// Stores are updated one after another in this order; if a store's update triggers work that
    /// reads another store, stores listed later have not yet received this state. Example:
    /// BankStore is updated before TutorialStore.
    /// </summary>
    public static void OnGameStateUpdate(GameState gameState)
    {
        Singleton<BankStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<LandStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<NoticeStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<ResourceStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<TroopStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<GroupStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<ChatStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<QuestStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<RequirementStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<RealmStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<ItemStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<AttributeStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<CombatStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<HeroStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<EquipmentStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<ChestStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<ClanRewardStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<CompetitionStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<ConversationStore>.Instance.OnGameStateUpdate(gameState);
        // AllyStore is reached through its own Instance rather than through Singleton<T>.
        AllyStore.Instance.OnGameStateUpdate(gameState);
        Singleton<MailStore>.Instance.OnGameStateUpdate(gameState);
        Singleton<TutorialStore>.Instance.OnGameStateUpdate(gameState);
    }
}
