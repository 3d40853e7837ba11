/*
 * Holds the conversations sent by the server, tutorial conversations injected locally, and a
 * combined list ordered by UserConversationComparer. Server updates replace userConversations
 * wholesale, while tutorial entries are added and removed one at a time by value. Each of these
 * changes then calls RecalculateConversationsByPriority, which rebuilds the combined list from
 * scratch.
 */
using JALMELIO.Observation;
using System.Collections.Generic;

public class ConversationStore : KrakenBaseStore<ConversationStore> {

    public readonly ObservableList<UserConversation> userConversations;

    public readonly ObservableList<UserConversation> tutorialConversations;
    
    /// <summary>
    /// A plain List that is not registered with storeTrx. It goes stale if either source list
    /// changes without a call to RecalculateConversationsByPriority.
    /// </summary>
    public readonly List<UserConversation> conversationsByPriority;
    
    private static UserConversationComparer conversationComparer = new UserConversationComparer();

    public ConversationStore() {
        this.storeTrx.Add(this.userConversations = new ObservableList<UserConversation>());
        this.storeTrx.Add(this.tutorialConversations = new ObservableList<UserConversation>());
        this.conversationsByPriority = new List<UserConversation>();
        KrakenApplication.Instance.remoteClient.AddResponseHook<List<UserConversation>>("conversations", (object) this, new ResponseHookCallback<List<UserConversation>>(this.OnConversationUpdate), null, null);
    }
    
    // responses
    public void OnGameStateUpdate(GameState gameState) {
        this.OnConversationUpdate(gameState.conversations);
    }
    
    public void OnConversationUpdate(List<UserConversation> conversations) {
        if (conversations == null) return;

        // Full replacement: an empty, non-null list clears every server conversation.
        this.userConversations.Clear();
        
        if (conversations != null) {
		    this.userConversations.AddRange(conversations);
        }
        
        RecalculateConversationsByPriority();
    }
    
    public void RecalculateConversationsByPriority() {

		this.conversationsByPriority.Clear();
		this.conversationsByPriority.AddRange(this.userConversations);
		this.conversationsByPriority.AddRange(this.tutorialConversations);
        
        // Order comes from UserConversationComparer; List.Sort is not stable, so entries the
        // comparer treats as equal may swap places.
        this.conversationsByPriority.Sort(conversationComparer);
    }
    
    public void InjectTutorialConversation(TutorialConversation tutorialConversation) {
    	// A fresh object is built with id = tutorialSubStep. Duplicate detection then depends on
    	// Contains matching it against existing entries, and therefore on how UserConversation
    	// compares for equality.
    	UserConversation conv = new UserConversation();
    	
    	conv.id = tutorialConversation.tutorialSubStep;
    	conv.complete = false;
    	conv.conversation = tutorialConversation;
		
		bool wasInTrx = this.tutorialConversations.BeginTransaction();
		if(!this.tutorialConversations.Contains(conv)) {
			this.tutorialConversations.Add(conv);
			this.RecalculateConversationsByPriority();
		}
		
		if(wasInTrx) {
			this.tutorialConversations.CommitTransaction();
		}
    }
    
    public void RemoveTutorialConversation(TutorialConversation tutorialConversation) {
    	UserConversation conv = new UserConversation();
    	
    	conv.id = tutorialConversation.tutorialSubStep;
    	conv.complete = false;
    	conv.conversation = tutorialConversation;
    	
		bool wasInTrx = this.tutorialConversations.BeginTransaction();
		// Removal matches the same way. Only a successful removal rebuilds the combined list and
		// asks a running tutorial to re-check with TryCheck(true).
		if(this.tutorialConversations.Remove(conv)) {
			this.RecalculateConversationsByPriority();
			
			if(TutorialController.RunningInstance != null) {
		    	TutorialController.Instance.TryCheck(true);
			}
		}

		if(wasInTrx) {
			this.tutorialConversations.CommitTransaction();
		}
    }
	/// <summary>
	/// Returns true if any tutorial conversation is present, or if any server conversation has the
	/// enum's default TriggerMode. It reads through the singleton rather than this instance.
	/// </summary>
	public bool HasPendingConversation() {
		if(this.tutorialConversations.Count > 0) {
			return true;
		}
		foreach(UserConversation conv in Singleton<ConversationStore>.Instance.userConversations) {
			if(conv.ConcreteConversation.triggerMode == default(Conversation.TriggerMode)) {
				return true;
			}
		}
		return false;
	}
}
