using UnityEngine;

/// <summary>
/// Small inline spinner (a search field, a "load more" row) started and stopped by its owner.
/// </summary>
public class MiniActivityIndicatorController : MonoBehaviour
{
    /// <summary>
    /// The spinning graphic, shown only while animating.
    /// </summary>
    public GameObject spinner;
    public float degreesPerSecond = 360f;

    public bool animating { get; private set; }

    public void StartAnimation()
    {
        animating = true;
        gameObject.SetActive(true);
        if (spinner != null)
        {
            spinner.SetActive(true);
        }
    }

    public void StopAnimation()
    {
        animating = false;
        if (spinner != null)
        {
            spinner.SetActive(false);
        }
    }

    private void Update()
    {
        if (animating && spinner != null)
        {
            spinner.transform.Rotate(0f, 0f, -degreesPerSecond * Time.deltaTime);
        }
    }
}
