/*
 * Rotates each given transform about the X axis by a subclass-supplied angle. The rotation is
 * applied on top of the local rotation recorded the first time that array was seen, and it is
 * reapplied whenever the component is enabled.
 */
using UnityEngine;

public abstract class BasePopupBookController : MonoBehaviour
{
    public Transform[] popupBookItems;

    Quaternion[] originalOrientations;

    abstract protected float CameraAngle
    {
        get;
    }

    virtual public void PerformPopup(Transform[] transforms)
    {
        if (transforms != null)
        {
            // Original rotations are captured only for a new array, compared by reference, so
            // repeated calls with the same array don't compound the tilt; for example, a 30° angle
            // stays 30° after every re-enable.
            if (originalOrientations == null || popupBookItems != transforms)
            {
                originalOrientations = new Quaternion[transforms.Length];
                for (int i = 0; i < transforms.Length; i++)
                {
                    if (transforms[i] != null)
                    {
                        originalOrientations[i] = transforms[i].localRotation;
                    }   
                }
            }
        }

        Quaternion cameraRotation = Quaternion.Euler(CameraAngle, 0, 0);
        popupBookItems = transforms;
        if (popupBookItems != null)
        {
            for (int i = 0; i < popupBookItems.Length; i++)
            {
                if (popupBookItems[i] != null)
                {
                    // Right-multiplying applies the tilt in the item's original local frame.
                    popupBookItems[i].localRotation = originalOrientations[i] * cameraRotation;
                }
            }
        }
    }

    void OnEnable()
    {
        PerformPopup(popupBookItems);
    }
}
