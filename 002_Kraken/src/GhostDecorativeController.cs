/*
 * Makes a decorative sprite fire its animator trigger at random intervals and exposes methods that
 * shift the sprite's sorting order by a fixed delta below or above its starting order.
 */
using UnityEngine;


public class GhostDecorativeController : MonoBehaviour
{
    public int sortingOrderDelta = 1;
    public float triggerProbability;

    SpriteRenderer spriteRenderer;
    int lowSortingOrder;
    int highSortingOrder;

    Animator animator;

    void Start()
    {
        animator = GetComponent<Animator>();

        spriteRenderer = GetComponent<SpriteRenderer>();
        // Both orders derive from the starting order; for example, order 5 with delta 1 gives 4
        // and 6.
        lowSortingOrder = spriteRenderer.sortingOrder - sortingOrderDelta;
        highSortingOrder = spriteRenderer.sortingOrder + sortingOrderDelta;
    }

    public void SetLowSortingOrder()
    {
        spriteRenderer.sortingOrder = lowSortingOrder;
    }

    public void SetHighSortingOrder()
    {
        spriteRenderer.sortingOrder = highSortingOrder;
    }

    void Update()
    {
        // Rolls once every 15 frames, so triggerProbability applies per roll; for example, 0.1 at
        // 60 fps gives about 0.4 triggers per second.
        if (Time.frameCount % 15 == 0)
        {
            if (UnityEngine.Random.value <= triggerProbability)
            {
                animator.SetTrigger("trigger");
            }
        }
    }
}
