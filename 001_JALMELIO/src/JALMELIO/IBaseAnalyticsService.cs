/*
 * Declares the calls an analytics back end must handle: setting who the user is and what
 * properties they have, and logging named events, errors, screens and game milestones such as
 * purchases and tutorial steps. Most calls take an optional dictionary of extra parameters.
 */
using System.Collections.Generic;

namespace JALMELIO
{
    /// <summary>
    /// One analytics back end registered with SharedAnalyticsManager.
    /// </summary>
    public interface IBaseAnalyticsService
    {
        void SetUserId(int userId);
        void SetUserProperty(string propertyName, string propertyValue);

        /// <summary>
        /// These null defaults apply to calls made through the interface type; an implementing
        /// class may declare its own defaults, which only take effect when it is called through
        /// that class's type.
        /// </summary>
        void LogEvent(string eventName, Dictionary<string, object> parameters = null);
        void LogError(string errorKey, Dictionary<string, object> additionalParameters = null);
        void LogScreen(string screenName, Dictionary<string, object> additionalParameters = null);
        void LogJoinGroup(string groupId, Dictionary<string, object> additionalParameters = null);
        void LogLevelUp(int newLevel, Dictionary<string, object> additionalParameters = null);
        void LogPresentOffer(string itemId, Dictionary<string, object> additionalParameters = null);
        void LogPurchase(string productId, float amount, string currencyCode, string transactionId = null, Dictionary<string, object> additionalParameters = null);
        void LogTutorialBegin(Dictionary<string, object> additionalParameters = null);
        void LogTutorialStage(int stageId, Dictionary<string, object> additionalParameters = null);
        void LogTutorialComplete(Dictionary<string, object> additionalParameters = null);
        void LogUnlockedAchievement(string achievementId, Dictionary<string, object> additionalParameters = null);
    }
}
