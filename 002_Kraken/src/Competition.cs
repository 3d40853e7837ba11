/*
 * Holds a competition definition. Its properties carry type and participantFn strings, and the
 * checks below compare those exactly against the constants in CompetitionProperties to classify
 * the competition. Rewards are looked up per class id. CompetitionAction gives the list of action
 * descriptions a fixed sort order.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class Competition
{
    public int id;
    public string title;
    public string description;
    public List<int> scoreTypes;
    public CompetitionProperties properties;
    /// <summary>
    /// Reward tiers keyed by class id, as read by CompetitionInstance when splitting tiers or
    /// finding a reward by level.
    /// </summary>
    public Dictionary<int, List<CompetitionReward>> rewards;

    /// <summary>
    /// Exact, case-sensitive match of participantFn against the user constant.
    /// </summary>
    public bool isUserCompetition
    {
        get
        {
            return properties.participantFn == CompetitionProperties.COMPETITION_PARTICIPANT_TYPE_USER;
        }
    }

    public bool isGroupCompetition
    {
        get
        {
            return properties.participantFn == CompetitionProperties.COMPETITION_PARTICIPANT_TYPE_GROUP;
        }
    }

    public bool isWorldCompetition
    {
        get
        {
            return properties.participantFn == CompetitionProperties.COMPETITION_PARTICIPANT_TYPE_WORLD;
        }
    }

    public enum ParticipantType
    {
        USER,
        GROUP,
        WORLD,
    }

    /// <summary>
    /// Maps participantFn to the enum. Any value matching none of the three constants, null
    /// included, falls through to USER.
    /// </summary>
    public ParticipantType participantType
    {
        get
        {
            switch (properties.participantFn)
            {
                case CompetitionProperties.COMPETITION_PARTICIPANT_TYPE_USER:
                    return ParticipantType.USER;
                case CompetitionProperties.COMPETITION_PARTICIPANT_TYPE_GROUP:
                    return ParticipantType.GROUP;
                case CompetitionProperties.COMPETITION_PARTICIPANT_TYPE_WORLD:
                    return ParticipantType.WORLD;
            }
            return ParticipantType.USER;
        }
    }

    /// <summary>
    /// Keyed on properties.type rather than participantFn.
    /// </summary>
    public bool isResourceCreationCompetition
    {
        get
        {
            return properties.type == CompetitionProperties.COMPETITION_TYPE_RESOURCE_CREATION;
        }
    }

    public class CompetitionAction : IComparable<CompetitionAction>
    {
        public string description;
        public int sortRank;
        public string points;

        /// <summary>
        /// Orders by sortRank ascending, then by points descending, then by description ascending.
        /// </summary>
        public int CompareTo(CompetitionAction otherAction)
        {
            if (this.sortRank != otherAction.sortRank)
            {
                // A differing sortRank decides alone, smaller first.
                return this.sortRank - otherAction.sortRank;
            }

            if (this.points != otherAction.points)
            {
                // points are strings and are compared as text; passing the other action first
                // makes the order descending.
                return String.Compare(otherAction.points, this.points);
            }

            return this.description.CompareTo(otherAction.description);
        }
    }

    // Must match <kraken>/competition/struct.go : LeaderboardType
    public enum LeaderboardType
    {
        TOP,
    }

    public class LeaderboardTypeInfo
    {
        public LeaderboardType type;
        public string name;
    }

    // Based on <kraken>/competition/struct.go : CompetitionProperties
    public class CompetitionProperties
    {
        /// <summary>
        /// The strings that type and participantFn are compared against by the properties of
        /// Competition.
        /// </summary>
        public const string COMPETITION_TYPE_RESOURCE_CREATION = "resource_creation";
        public const string COMPETITION_PARTICIPANT_TYPE_USER = "user";
        public const string COMPETITION_PARTICIPANT_TYPE_GROUP = "group";
        public const string COMPETITION_PARTICIPANT_TYPE_WORLD = "world";

        public List<Competition.CompetitionAction> actionsDescription;
        public string type;
        public string participantFn;
        public string backgroundAssetName;
        public string taskTypeTitle;
        public string themeAsset;
        public string questGiverAsset;

        public string defaultAudioAsset;

        public string startedMessage;
        public string rewardMessage;
        public string endingMessage;

        public string startedMessageAudioAsset;
        public string rewardMessageAudioAsset;
        public string endingMessageAudioAsset;

        public List<LeaderboardTypeInfo> leaderboards;
    }
}
