using System.Collections.Generic;
using JALMELIO.Observation;

/// <summary>
/// Holds the player's progress on each tutorial track (from "user_tutorial_stages" responses and
/// game-state snapshots): the last stage completed per track and the tracks finished. Also
/// remembers which tutorial conversations were shown, for this session and across sessions
/// (kept in the preferences).
/// </summary>
public class TutorialStore : KrakenBaseStore<TutorialStore> {

    /// <summary>
    /// Latest completed stage record per track.
    /// </summary>
    public readonly ObservableDictionary<int, UserTutorialStage> userTutorials;
    /// <summary>
    /// Track to the index of its last completed stage (0 when none).
    /// </summary>
    public readonly Dictionary<int, int> currentTutorialStage = new Dictionary<int, int>();
    /// <summary>
    /// Tracks whose every stage is completed.
    /// </summary>
    public readonly HashSet<int> completedTutorials = new HashSet<int>();

    private readonly HashSet<TutorialConversation> sessionConversations = new HashSet<TutorialConversation>();

    public TutorialStore() {
        storeTrx.Add(userTutorials = new ObservableDictionary<int, UserTutorialStage>());
        KrakenApplication.Instance.remoteClient.AddResponseHook<List<UserTutorialStage>>("user_tutorial_stages", this, OnUserTutorialStagesUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        OnUserTutorialStagesUpdate(gameState.userTutorialStages);
    }

    /// <summary>
    /// Keeps, per track, the highest completed stage.
    /// </summary>
    public void OnUserTutorialStagesUpdate(List<UserTutorialStage> stages) {
        if (stages == null) {
            return;
        }
        var hasTrx = userTutorials.BeginTransaction();
        foreach (var stage in stages) {
            if (stage == null || !stage.completionDate.HasValue) {
                continue;
            }
            int current;
            if (currentTutorialStage.TryGetValue(stage.tutorialTrack, out current) && current >= stage.tutorialStage) {
                continue;
            }
            currentTutorialStage[stage.tutorialTrack] = stage.tutorialStage;
            userTutorials[stage.tutorialTrack] = stage;
            UpdateCompletion(stage.tutorialTrack);
        }
        if (hasTrx) {
            userTutorials.CommitTransaction();
        }
    }

    /// <summary>
    /// A track is finished when the tech tree has no stage after the last completed one.
    /// </summary>
    private void UpdateCompletion(int track) {
        var techTree = Singleton<TechTreeStore>.Instance.techTree;
        if (techTree == null || techTree.tutorials == null || !techTree.tutorials.ContainsKey(track)) {
            return;
        }
        if (!techTree.tutorials[track].ContainsKey(currentTutorialStage[track] + 1)) {
            completedTutorials.Add(track);
        } else {
            completedTutorials.Remove(track);
        }
    }

    /// <summary>
    /// With sessionOnly, only a showing during this session counts; otherwise a showing saved from
    /// any session counts. anyScope accepts either.
    /// </summary>
    public bool IsConversationComplete(TutorialConversation conversation, bool sessionOnly, bool anyScope = false) {
        bool shownThisSession = sessionConversations.Contains(conversation);
        if (sessionOnly && !anyScope) {
            return shownThisSession;
        }
        return shownThisSession || IsSaved(conversation);
    }

    public void MarkTutorialConversationDisplayed(TutorialConversation conversation) {
        sessionConversations.Add(conversation);
        if (IsSaved(conversation)) {
            return;
        }
        var saved = PreferenceStore.Instance.completedTutorialConversationDictionary ?? new Dictionary<int, Dictionary<int, List<int>>>();
        Dictionary<int, List<int>> byStage;
        if (!saved.TryGetValue(conversation.tutorialTrack, out byStage) || byStage == null) {
            saved[conversation.tutorialTrack] = byStage = new Dictionary<int, List<int>>();
        }
        List<int> subSteps;
        if (!byStage.TryGetValue(conversation.tutorialStage, out subSteps) || subSteps == null) {
            byStage[conversation.tutorialStage] = subSteps = new List<int>();
        }
        subSteps.Add(conversation.tutorialSubStep);
        PreferenceStore.Instance.completedTutorialConversationDictionary = saved;
        userTutorials.NotifyObservers();
    }

    private static bool IsSaved(TutorialConversation conversation) {
        var saved = PreferenceStore.Instance.completedTutorialConversationDictionary;
        Dictionary<int, List<int>> byStage;
        List<int> subSteps;
        return saved != null
            && saved.TryGetValue(conversation.tutorialTrack, out byStage) && byStage != null
            && byStage.TryGetValue(conversation.tutorialStage, out subSteps) && subSteps != null
            && subSteps.Contains(conversation.tutorialSubStep);
    }
}
