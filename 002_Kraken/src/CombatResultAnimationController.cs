/*
 * Destroys the root object at the animation's end only while the current base-layer state has
 * positive speed; at zero or negative speed the object is kept.
 */
using UnityEngine;

public class CombatResultAnimationController : MonoBehaviour
{
    public GameObject root;
    public Animator animator;

    public void OnAnimationEnd()
    {
        if (animator.GetCurrentAnimatorStateInfo(0).speed > 0)
        {
            Destroy(root);
        }
    }
}
