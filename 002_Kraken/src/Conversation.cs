using System;

using UnityEngine;

/// <summary>
/// Defines data for the normal conversation handling.
/// </summary>
public class Conversation : BaseConversation
{
    public enum TriggerMode
    {
        AUTOMATIC,
        MANUAL,
    }
    
    public enum TriggerCategory
    {
        NONE,
        STORE,
    }
    
    /// <summary>
    /// The ID of the conversation in the game interface.
    /// </summary>
    public int id;
    
    /// <summary>
    /// Defines the mechanism of showing the conversation, which can be either "automatically" happening every time a condition is met, or user "manually" calling this conversation.
    /// </summary>
    public TriggerMode triggerMode;

    /// <summary>
    /// Optional, a category hint for triggering the conversation. 
    /// </summary>
    public TriggerCategory? triggerCategory;

    public override void Complete(GameObject caller) 
    {
        // The final true argument is passed through to ConversationManager.CompleteConversation.
        ConversationManager.CompleteConversation(this.id, KrakenUtility.GetDefaultSuccessCallback(caller), KrakenUtility.GetDefaultFailureCallback(caller), true);

        // Intro conversation isn't completed stage by stage custom actions won't be hit, so run it here
        if (this.id == 1000)
        {
            CityLayoutController layoutController = SingletonBehaviour<CityLayoutController>.Instance;
            layoutController.OnLandClicked(2, true);
        }
    }

    /// <summary>
    /// Equality and hashing use only id, so two conversations with the same id are treated as
    /// equal, for example in sets and dictionaries.
    /// </summary>
    public override int GetHashCode() {
        unchecked {
            int hash = 17;
            hash = (hash * 23) + this.id.GetHashCode();
            return hash;
        }
    }

    public override bool Equals (object obj)
    {
        if (obj == null)
        {
            return false;
        }
        Conversation p = obj as Conversation;
        if (p == null)
        {
            return false;
        }

        return this.id.Equals(p.id);
    }
}
