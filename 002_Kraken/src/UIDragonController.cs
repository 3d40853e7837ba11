/*
 * Holds references to a UI dragon's animation controller and skinned mesh renderer.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDragonController : MonoBehaviour {
	[Header ("Controllers")]
	public UIDragonAnimationController animationController;
    public SkinnedMeshRenderer skinnedMeshRenderer;
}
