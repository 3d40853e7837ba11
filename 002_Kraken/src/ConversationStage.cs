using System;

/// <summary>
/// Contains the data of one stage inside a conversation. Characters appear and talk respectively and currently we allow two characters in one stage. A conversation may include multiple stages.
/// </summary>
[Serializable]
public class ConversationStage
{
    /// <summary>
    /// Define the sequence of this stage inside a conversation.
    /// </summary>
    public int conversationStage;
    
    /// <summary>
    /// Specify the character asset in this stage.
    /// </summary>
    public string characterAsset;
    
    /// <summary>
    /// Specify the name of the character in this stage.
    /// </summary>
    public string characterName;
    
    /// <summary>
    /// Defines the dialogue of the character in this stage.
    /// </summary>
    public string stageMessage;
    
    /// <summary>
    /// If this is set as TRUE, then this stage enters the conversationRightCharacter slot, otherwise conversationLeftCharacter slot.
    /// </summary>
    public bool onRight;

    /// <summary>
    /// Specify the audio asset in this stage.
    /// </summary>
    public string audioAsset;
}
