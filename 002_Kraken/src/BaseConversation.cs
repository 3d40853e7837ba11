using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Defines a base conversation model object that the latter levels will extend on to have a different behaviour on parsing and completing the conversation .
/// </summary>
[Serializable]
public abstract class BaseConversation
{
    /// <summary>
    /// The conversation name specified in leveling.
    /// </summary>
    public string conversationName;
    
    /// <summary>
    /// Sorted rank of conversations this reaches to.
    /// </summary>
    public int sortRank;

    /// <summary>
    /// A list of conversation stage which are displayed in sequence.
    /// </summary>
    public List<ConversationStage> stages;

    /// <summary>
    /// Exposed method to highlight the conversation being parsed and completed.
    /// </summary>
    public abstract void Complete(GameObject caller);
}
