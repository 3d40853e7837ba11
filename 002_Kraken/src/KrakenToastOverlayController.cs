/*
 * Shows queued toast notifications whose text, icon and style come from per-type definitions in
 * the notification strings asset. Toasts of a disabled type are dropped when enqueued. When the
 * base controller asks for an update, UpdateUI merges a group of toasts into one message by
 * summing integer arguments, picks stack, plural or singular wording, formats it, and applies a
 * style. Styles live in a static dictionary that every Awake rebuilds, adding the prefab's own
 * look as the Default style. Queried assets are released on each update, on dismissal and on
 * disable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Utilities;

public class KrakenToastOverlayController : ToastOverlayController<ToastType> {
#region Public Fields

	[Header("Operational Elements")]
	public UICollider uiCollider;

	[Header("UI Elements")]
	public TMP_Text toastTitle;
	public TMP_Text toastSubtitle;
	public Image toastIcon;
	public Image toastBackground;

	[Header("Toast Styles - Title Outline + Colour, Subtitle Outline + Colour, Background Tint")]
	public Sprite defaultIcon;
	public ToastStyleDefinition[] toastStyleDefinitions;

#endregion

#region Dictionaries

	/// <summary>
	/// Static, so all instances share it; each instance's Awake clears and refills it, and the last
	/// one awakened wins.
	/// </summary>
	public static Dictionary<ToastStyle, ToastStyleDefinition> toastStyleDefinitionsByType = new Dictionary<ToastStyle, ToastStyleDefinition>();

#endregion

#region Private Fields

	private NotificationStringContainer _notificationStrings;

#endregion

#region Getters

	/// <summary>
	/// Queried lazily with this controller as owner. OnDisable clears it, so the next access
	/// queries again after the assets are released.
	/// </summary>
	private NotificationStringContainer notificationStrings {
		get {
			if (_notificationStrings == null) {
				_notificationStrings = AssetStore.Instance.GetNotificationStrings(this);
			}
			return _notificationStrings;
		}
	}

#endregion

#region Lifecycle

	protected override void Awake() {
		// The array is rebuilt first, then the Default entry is written. This overwrites any
		// Default from the inspector with the prefab's current text colours, materials and
		// background.
		ReconstructLookupDictionaries();
		ToastStyleDefinition defaultStyle = new ToastStyleDefinition(ToastStyle.Default);
		defaultStyle.titleTint = toastTitle.color;
		defaultStyle.titleMaterial = toastTitle.fontSharedMaterial;
		defaultStyle.subtitleTint = toastSubtitle.color;
		defaultStyle.subtitleMaterial = toastSubtitle.fontSharedMaterial;
		defaultStyle.backgroundImage = toastBackground.sprite;
		toastStyleDefinitionsByType[ToastStyle.Default] = defaultStyle;
		
		base.Awake();
	}

	protected override void OnDisable() {
		base.OnDisable();
		_notificationStrings = null;
		AssetStore.Instance.ClearQueriedAssets(this);
	}

#endregion

#region Reveal Events

	protected override void OnReveal() {
		uiCollider.Interactable = true;

		AudioController.Instance.PlayNotificationToast();

		base.OnReveal();
	}

	protected override void OnHidden() {
		uiCollider.Interactable = false;

		base.OnHidden();
	}

#endregion

#region Public

	public void EnqueueToast(ToastType category, Action<ToastNotification> callback = null) {
		EnqueueToast(new ToastNotification(category, callback));
	}

	public override void EnqueueToast(ToastNotification toast) {
		ToastNotificationDefinition def = notificationStrings.GetToastDefinition(toast.type);
		// Toasts whose type definition is disabled are dropped silently and never reach the base
		// queue.
		if (def.enabled) {
			base.EnqueueToast(toast);
		}
	}

#endregion

#region Content Updates

	protected override void UpdateUI(ToastType type, List<ToastOverlayController<ToastType>.ToastNotification> toasts) {
		// Releases icons requested by the previous update before new ones are queried.
		AssetStore.Instance.ClearQueriedAssets(this);
		ToastNotificationDefinition def = notificationStrings.GetToastDefinition(type);

		string title;
		string body;
		// Slot 0 holds the toast count and slots 1 onward mirror the first toast's arguments, so
		// every format string can use {0} for the count.
		object[] arguments = new object[toasts[0].arguments.Length + 1];
		arguments[0] = toasts.Count;

		// Running integer sum for each argument slot; null marks a slot whose latest value was not
		// an integer.
		long?[] added = new long?[toasts[0].arguments.Length + 1];

		if (arguments.Length > 1) {
			// We'll stack toasts by adding the values together.
			// Otherwise we use the raw argument values.
			foreach (var toast in toasts) {
				for (int i = 0; i < toast.arguments.Length; i++) {
					object val = toast.arguments[i];
					// Only stack integers
					if (ConvertUtils.IsInteger(val)) {
						long arg = Convert.ToInt64(val);
						added[i + 1] = (added[i + 1].HasValue ? added[i + 1].Value : 0L) + arg;
					}
					else {
						arguments[i + 1] = val;
						added[i + 1] = null;
					}
				}
			}
		}

		// Icon priority runs from a single toast's override, to the definition's sprite, to an
		// asset loaded from the definition's channel. With neither a sprite nor a channel, the
		// default icon is used.
		if (toasts.Count == 1 && toasts[0].iconOverride != null) {
			toastIcon.sprite = toasts[0].iconOverride;
		}
		else if (def.icon == null && def.assetChannel == AssetStore.AssetChannel.None) {
			toastIcon.sprite = defaultIcon;
		}
		else if (def.icon != null) {
			toastIcon.sprite = def.icon;
		}
		else {
			// The default icon shows while the asset loads; OnBundledSpriteLoaded replaces it only
			// with a non-null sprite.
			toastIcon.sprite = defaultIcon;
			AssetStore.Instance.GetAssetAsync<Sprite>(this, AssetStore.GetAssetName(def.assetChannel, def.assetName), OnBundledSpriteLoaded, defaultIcon);
		}

		bool stack = toasts.Count > 1;
		// Plural depends only on the first argument's summed integer; a sum of 1, a non-integer
		// value or no arguments keep singular wording.
		bool plural = added.Length > 1 && added[1].HasValue && added[1].Value != 1;

		// Each text falls back from stack to plural to singular when the preferred string is
		// empty. For example, three toasts with an empty stack title use the plural title if the
		// summed first argument is not 1.
		if (stack && !string.IsNullOrEmpty(def.stack.title)) {
			title = def.stack.title;
		}
		else if (plural && !string.IsNullOrEmpty(def.plural.title)) {
			title = def.plural.title;
		}
		else {
			title = def.singular.title;
		}

		if (stack && !string.IsNullOrEmpty(def.stack.body)) {
			body = def.stack.body;
		}
		else if (plural && !string.IsNullOrEmpty(def.plural.body)) {
			body = def.plural.body;
		}
		else {
			body = def.singular.body;
		}

		// Summed integers replace their slots as formatted text; slots left null keep the
		// non-integer value written above.
		for (int i = 1; i < added.Length; i++) {
			if (added[i].HasValue) {
				arguments[i] = KrakenUtility.FormatDecimal(added[i].Value);
			}
		}

		toastTitle.text = string.Format(title, arguments);
		toastSubtitle.text = string.Format(body, arguments);

		ApplyStyle(def.style);
	}

	public void OnBundledSpriteLoaded(Sprite sprite) {
		if (sprite != null) {
			toastIcon.sprite = sprite;
		}
	}

	public override void OnDismiss(ToastNotification toast) {
		// Releases assets queried with the toast itself as owner.
		AssetStore.Instance.ClearQueriedAssets(toast);
		
		base.OnDismiss(toast);
	}

	/// <summary>
	/// Unknown styles use Default. The background sprite is replaced only when the definition has
	/// one, so a style without one keeps whichever background is showing.
	/// </summary>
	private void ApplyStyle(ToastStyle style) {
		ToastStyleDefinition def;
		if (HasDefinition(style)) {
			def = GetDefinition(style);
		}
		else {
			def = GetDefinition(ToastStyle.Default);
		}

		toastTitle.fontSharedMaterial = def.titleMaterial;
		toastSubtitle.fontSharedMaterial = def.subtitleMaterial;

		toastTitle.color = def.titleTint;
		toastSubtitle.color = def.subtitleTint;

		if (def.backgroundImage != null) {
			toastBackground.sprite = def.backgroundImage;
		}
	}

	public virtual void ReconstructLookupDictionaries() {
		toastStyleDefinitionsByType.Clear();
		if (toastStyleDefinitions != null) {
			for (int i = 0; i < toastStyleDefinitions.Length; i++) {
				// Dictionary.Add throws on a duplicate style in the array.
				toastStyleDefinitionsByType.Add(toastStyleDefinitions[i].style, toastStyleDefinitions[i]);
			}
		}
	}

	public bool HasDefinition(ToastStyle style) {
		return toastStyleDefinitionsByType.ContainsKey(style);
	}

	public ToastStyleDefinition GetDefinition(ToastStyle style) {
		return toastStyleDefinitionsByType[style];
	}

#endregion

}

/// <summary>
/// Serializable so the array can be edited in the inspector. The constructor starts with black
/// tints and no materials or background; Awake fills these in for Default.
/// </summary>
[System.Serializable]
public struct ToastStyleDefinition {
	public ToastStyle style;
	public Color titleTint;
	public Material titleMaterial;
	public Color subtitleTint;
	public Material subtitleMaterial;
	public Sprite backgroundImage;

	public ToastStyleDefinition(ToastStyle style) {
		this.style = style;
		titleTint = Color.black;
		titleMaterial = null;
		subtitleTint = Color.black;
		subtitleMaterial = null;
		backgroundImage = null;
	}
}
