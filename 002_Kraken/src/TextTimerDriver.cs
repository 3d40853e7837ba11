/*
 * Lets the shared text timer driver write to a legacy UI Text by forwarding its text, color and
 * font to that component.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextTimerDriver : BaseTextTimerDriver {
	protected Text textView;

	public override string text {
		get {
			return textView.text;
		}
		set {
			textView.text = value;
		}
	}

	public override Color color {
		set {
			textView.color = value;
		}
		get {
			return textView.color;
		}
	}

	public override Font font {
		set {
			textView.font = value;
		}
		get {
			return textView.font;
		}
	}

	protected override void OnAwake() {
		// The Text is fetched before base.OnAwake runs, so it is already set if that base code
		// uses the properties above.
		textView = GetComponent<Text>();
		base.OnAwake();
	}
}
