using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lines a villager says in its chat bubble, by mood: the plain lines, the angry ones and those
/// said while the city is under attack. A line is picked at random from the mood's list, falling
/// back to the plain lines.
/// </summary>
[Serializable]
public class VillagerChatBubbleContainer : ScriptableObject
{
    public enum MessageType
    {
        DEFAULT,
        ANGRY,
        UNDER_ATTACK,
    }

    public List<string> defaultMessages = new List<string> { "What a fine day!", "Back to work!", "Long live the king!" };
    public List<string> angryMessages = new List<string> { "Hmph!", "Leave me be!" };
    public List<string> underAttackMessages = new List<string> { "We're under attack!", "To arms!" };

    public string getChatMessage(MessageType type)
    {
        List<string> messages = MessagesFor(type);
        if (messages == null || messages.Count == 0)
        {
            messages = defaultMessages;
        }
        if (messages == null || messages.Count == 0)
        {
            return string.Empty;
        }
        return messages[UnityEngine.Random.Range(0, messages.Count)];
    }

    private List<string> MessagesFor(MessageType type)
    {
        switch (type)
        {
            case MessageType.ANGRY:
                return angryMessages;
            case MessageType.UNDER_ATTACK:
                return underAttackMessages;
            default:
                return defaultMessages;
        }
    }
}
