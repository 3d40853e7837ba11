using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Defines the user conversation object with a link to conversation and stages to render.
/// </summary>
[JsonConverter(typeof(UserConversationConverter))]
public class UserConversation : IEquatable<UserConversation>
{
    /// <summary>
    /// Holds the reference ID to conversation.
    /// </summary>
    public int id;
    
    /// <summary>
    /// Defines whether this conversation is already read or not.
    /// </summary>
    public bool complete;
    
    /// <summary>
    /// Stages inside this conversation for rendering and pagination.
    /// For game level conversation this is from CMS
    /// For competition there is no CMS involved this is populated before requesting
    /// </summary>
    public BaseConversation conversation;

    /// <summary>
    /// Hashing and equality delegate to the conversation, not to id; both throw if conversation is
    /// null.
    /// </summary>
    public override int GetHashCode() {
        return this.conversation.GetHashCode();
    }

    public override bool Equals (object obj)
    {
        if (obj == null)
        {
            return false;
        }
        UserConversation p = obj as UserConversation;
        if (p == null)
        {
            return false;
        }
        return this.conversation.Equals(p.conversation);
    }

    public bool Equals (UserConversation p)
    {
        if (p == null)
        {
            return false;
        }

        return this.conversation.Equals(p.conversation);
    }

    public Conversation ConcreteConversation
    {
        get
        {
            return this.conversation as Conversation;
        }
    }
}
