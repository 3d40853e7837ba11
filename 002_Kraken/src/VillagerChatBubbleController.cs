/*
 * Pooled chat bubble that shows a text label and tells its owning character when it closes or is
 * destroyed.
 */
using UnityEngine;
using TMPro;

public class VillagerChatBubbleController : PoolableObject
{
	public BaseCharacterController character;
	public TMP_Text label;

	[HideInInspector]
	public Animator animator { 
		get {
			return GetComponent<Animator> ();
		}
	}

	[HideInInspector]
	public string text {
		get {
			return label.text;
		}
		set {
			SetText (value);
		}
	}

	public void OnClose()
	{
		character.CloseChatBubble ();
		// Clearing the reference keeps OnDestroy from notifying the character a second time.
		character = null;
	}

	void OnDestroy()
	{
		if (character != null) {
			character.CloseChatBubble ();
			character = null;
		}
	}

	public void SetText(string msg)
	{
		label.text = msg;
	}
}
