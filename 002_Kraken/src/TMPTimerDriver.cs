/*
 * Lets the shared text timer driver write to a TextMeshPro label by forwarding text and color to
 * it; font reads as null and ignores writes.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TMP_Text))]
public class TMPTimerDriver : BaseTextTimerDriver {
	public TMP_Text textView { get; private set; }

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
		set {}
		get {
			return null;
		}
	}

	protected override void OnAwake() {
		// The label is fetched before base.OnAwake runs, so it is already set if that base code
		// reads text or color.
		textView = GetComponent<TMP_Text>();
		base.OnAwake();
	}
}
