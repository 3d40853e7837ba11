/*
 * Holds one speech bubble message: its kind, text, optional dialogue audio and collect-button
 * flag, plus the driver that queued it so the queue can find and remove it by driver.
 */
using System;
using UnityEngine;

public class QuestInfoData
{
    public enum Type
    {
        /// <summary>
        /// StoryQuestDriver passes ALL as a wildcard when removing every queued message it owns.
        /// </summary>
        ALL,
        AVAILABLE_TO_START,
        STARTED,
        PROGRESS_UPDATE,
        REWARD_PENDING,
        ENDING,
    }

    public QuestInfoData.Type infoType;
    /// <summary>
    /// Defaults to -1. Story drivers store the quest level here, so a single level's message can be
    /// targeted for removal.
    /// </summary>
    public int infoId;
    public string msg;
    public bool shouldShowCollectButton;
    public BaseQuestDriver driver;
    public string audioAsset;
    /// <summary>
    /// SpeechBubbleController sets this after playing the audio, so showing the same data object
    /// again does not replay it.
    /// </summary>
    public bool audioAssetPlayed;

    public QuestInfoData(QuestInfoData.Type infoType, string msg, BaseQuestDriver driver, string audioAsset = null, bool shouldShowCollectButton = false, int infoId = -1)
    {
        this.infoType = infoType;
        this.msg = msg;
        this.audioAsset = audioAsset;
        this.shouldShowCollectButton = shouldShowCollectButton;
        this.driver = driver;
        this.infoId = infoId;
    }
}
