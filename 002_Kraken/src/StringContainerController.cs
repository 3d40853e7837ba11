/*
 * Singleton component that holds references to the item, resource, villager chat bubble, task,
 * login and emoji string containers assigned on its object.
 */
using JALMELIO.Utility;
using UnityEngine;

public class StringContainerController : SingletonBehaviour<StringContainerController>
{
    public ItemStringContainer itemStringContainer;
    public ResourceStringContainer resourceStringContainer;
    public VillagerChatBubbleContainer villagerChatBubbleStringContainer;
    public TaskStringContainer taskStringContainer;
    public LoginStringContainer loginStringContainer;
    public EmojiStringContainer emojiStringContainer;
}
