/*
 * Swaps the character mask image between two assignable sprites and a transition sprite. It
 * records which one is showing, so replacing mask01 or mask02 through its property changes the
 * image only when that mask is displayed. ExecuteInEditMode makes the component run in the editor
 * too.
 */
using JALMELIO.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

#pragma warning disable 0649

[ExecuteInEditMode]
public class TaskDisplayCharacterMaskController : MonoBehaviour
{
    [Header("Components")]
    public Image maskImage;

    [Header("Masks")]
    public Sprite transitionMask;
    [SerializeField] private Sprite _mask01;
    [SerializeField] private Sprite _mask02;

    /// <summary>
    /// Starts as MASK01, so the mask01 setter changes the image even before any Activate call.
    /// </summary>
    private ActiveMaskType activeMask = ActiveMaskType.MASK01;

    public Sprite mask01
    {
        get
        {
            return _mask01;
        }
        set
        {
            _mask01 = value;
            if (activeMask == ActiveMaskType.MASK01)
            {
                maskImage.sprite = mask01;
            }
        }
    }

    public Sprite mask02
    {
        get
        {
            return _mask02;
        }
        set
        {
            _mask02 = value;
            if (activeMask == ActiveMaskType.MASK02)
            {
                maskImage.sprite = _mask02;
            }
        }
    }

    public void ActivateTransitionMask()
    {
        maskImage.sprite = transitionMask;
        // While the transition is active, setting either mask stores the sprite without changing
        // the image.
        activeMask = ActiveMaskType.TRANSITION;
    }

    public void ActivateMask01()
    {
        maskImage.sprite = mask01;
        activeMask = ActiveMaskType.MASK01;
    }

    public void ActivateMask02()
    {
        maskImage.sprite = mask02;
        activeMask = ActiveMaskType.MASK02;
    }

    private enum ActiveMaskType
    {
        TRANSITION,
        MASK01,
        MASK02,
    }
}
