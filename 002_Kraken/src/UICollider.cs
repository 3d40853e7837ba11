/*
 * Keeps a BoxCollider2D on a UI object sized to its RectTransform plus four margins. The collider
 * is enabled only while this component's interactable flag is set and no governing CanvasGroup
 * above it blocks interaction. Sizing runs at Start, and also one frame later on enable or on
 * request, through RefreshCollider, which finds or adds the collider first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;

/// <summary>
/// This will add a box collider to a gameobject and anytime given a RectTransform
/// it will size the collider accordingly.
/// </summary>
public class UICollider : UIBehaviour
{
	public float marginLeft;
	public float marginRight;
	public float marginTop;
	public float marginBottom;
	public bool refreshOnEnable;

    public BoxCollider2D collider2D;
    private readonly List<CanvasGroup> canvasGroupCache = new List<CanvasGroup>();
    private bool groupsAllowInteraction = true; // Si el canvasGroup lo permite
    public bool interactable = true;			// Si el script esta desabilitado o no

	// Si la colisión esta habilitado o no
    public bool Interactable {
		get {
			return interactable && groupsAllowInteraction;
		}
		set {
			interactable = value;
			// Setting the flag enables or disables the collider at once when there is one, using
			// the combined check of both flags.
			if (collider2D != null) {
				collider2D.enabled = Interactable;
			}
		}
    }

	protected override void Start ()
	{
		base.Start();
		RefreshCollider();
	}

	protected override void OnEnable() {
		base.OnEnable();
		// With refreshOnEnable set, resizing waits one frame instead of running during OnEnable.
		if (refreshOnEnable) {
			StartCoroutine(Refresh());
		}
	}

	public void DelayedRefresh() {
		StartCoroutine(Refresh());
	}

	private IEnumerator Refresh() {
		yield return null;
		RefreshCollider();
	}

	/// <summary>
	/// Walks from this transform up through its parents, and any non-interactable group blocks
	/// interaction. The walk ends at a transform holding a blocking group or one with
	/// ignoreParentGroups, so groups above such a transform are not checked.
	/// </summary>
	protected override void OnCanvasGroupChanged() {
		bool groupsAllow = true;
		var t = transform;
		while (t != null) {
			t.GetComponents(canvasGroupCache);
			bool shouldBreak = false;
			for (var i = 0; i < canvasGroupCache.Count; i++) {
				if (!canvasGroupCache[i].interactable) {
					groupsAllow = false;
					shouldBreak = true;
				}
				if (canvasGroupCache[i].ignoreParentGroups)
					shouldBreak = true;
			}
			if (shouldBreak)
				break;
			t = t.parent;
		}

		// Refreshes only when the combined answer changes, not on every canvas group event.
		if (groupsAllow != groupsAllowInteraction) {
			groupsAllowInteraction = groupsAllow;
			RefreshCollider();
		}
	}

	public void RefreshCollider() {
		// The cast requires this object to have a RectTransform.
		RectTransform rectTransform = (RectTransform) gameObject.transform;
		// The cached collider is reused, then one already on the object, and only then a new one
		// is added.
		collider2D = collider2D != null ? collider2D : GetComponent<BoxCollider2D>();
		if (collider2D == null) {
			collider2D = gameObject.AddComponent<BoxCollider2D>();
		}
		collider2D.enabled = Interactable;

		Vector3[] corners = new Vector3[4];
		rectTransform.GetLocalCorners(corners);

		//calculate the new BoxCollider spec
		float width = corners[3].x - corners[0].x + marginLeft + marginRight;
		// GetLocalCorners gives bottom-left, top-left, top-right and bottom-right corners, so the
		// width above is bottom-right minus bottom-left and this height is top-left minus
		// bottom-left.
		float height = corners[1].y - corners[0].y + marginTop + marginBottom;
		Vector2 midPoint = (corners[0] + corners[2]) / 2;
		// Offsets move the center toward the larger margin. For corners (-50,-20) to (50,20) with
		// marginLeft 10 and the other margins 0, the size is 110 by 40 and offsetX is -5, so the
		// collider spans -60 to 50.
		float offsetX = midPoint.x + (marginRight - marginLeft) / 2;
		float offsetY = midPoint.y + (marginTop - marginBottom) / 2;

		//Apply the new BoxCollider spec
		collider2D.size = new Vector2(width, height);
		collider2D.offset = new Vector2(offsetX, offsetY);
	}

	/// <summary>
	/// Gives the same one-frame-delayed refresh as DelayedRefresh.
	/// </summary>
	public void RefreshColliderOnNextFrame() {
		StartCoroutine(RefreshColliderOnNextFrameHelper());
	}

	private IEnumerator RefreshColliderOnNextFrameHelper() {
		yield return null;
		RefreshCollider();
	}
}
