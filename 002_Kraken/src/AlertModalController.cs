using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using JALMELIO.Extension;

/// <summary>
/// Alert dialog. It takes args in this order: title, message, image source, button label, continue
/// callback.
/// </summary>
public class AlertModalController : KrakenModalController
{
    public TMP_Text title;
    public TMP_Text message;
    public TMP_Text buttonLabel;
    public Image icon;
    public Transform buildingSpawnPoint;
    public GameObject buildingContainer;

    private Action continueCallback;
    private BuildingController buildingController;

    #region KrakenModalController implementation

    public override void Setup(params object[] args)
    {
        title.text = args[0].ToString();
        message.text = args[1].ToString();

        // Load either an image (sprite) or a 3D building.
        if (args[2] as Sprite != null)
        {
            OnSpriteLoaded(args[2] as Sprite);
        }
        else if (args[2] is Action<object, Action<Sprite>>) // Avoid terrible casting: when passing in a lambda as a parameter, it does not know whether the lambda is a Func<Sprite, bool> or Action<Sprite>
        {
            Action<object, Action<Sprite>> spriteCallback = args[2] as Action<object, Action<Sprite>>;
            spriteCallback(this, OnSpriteLoaded);
        }
        else if (args[2] is Action<object, Action<GameObject>>) // Avoid terrible casting: when passing in a lambda as a parameter, it does not know whether the lambda is a Func<GameObject, bool> or Action<GameObject>
        {
            Action<object, Action<GameObject>> gameObjectCallback = args[2] as Action<object, Action<GameObject>>;
            gameObjectCallback(this, OnPrefabLoaded);
        }
        else
        {
            OnSpriteLoaded(null);
        }
        
        buttonLabel.text = args[3].ToString();
        // A missing or non-Action fifth argument leaves the callback null, so hiding the dialog
        // then does nothing extra.
        continueCallback = args[4] as Action;
    }

    #endregion

    private void OnSpriteLoaded(Sprite sprite)
    {
        icon.sprite = sprite;
        icon.gameObject.SetActive(icon.sprite != null);

        // Disable building container
        this.buildingContainer.SetActive(false);
    }

    /// <summary>
    /// The icon is hidden as soon as a prefab callback arrives, even when the prefab is null.
    /// </summary>
    private void OnPrefabLoaded(GameObject prefab)
    {
        icon.sprite = null;
        icon.gameObject.SetActive(false);

        // Enable building container
        this.buildingContainer.SetActive(true);
        
        // Disable previous building
        if (prefab != null)
        {
            // A building from an earlier load is destroyed before its replacement is created, so
            // only one building is ever shown.
            if (this.buildingController != null)
            {
                GameObject.Destroy(this.buildingController.gameObject);
                this.buildingController = null;
            }

            // Instantiate new building
            this.buildingController = GameObject.Instantiate(prefab).GetComponent<BuildingController>();
            this.buildingController.SetupForUI(this.buildingContainer.transform.position, Color.white);
            Transform buildingTransform = this.buildingController.transform;
            buildingTransform.SetParent(this.buildingSpawnPoint, false);
            buildingTransform.SetToIndentity();
        }
    }

    /// <summary>
    /// The continue callback runs on every hide, not only on the button press.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        if (this.continueCallback != null)
        {
            this.continueCallback();
        }
    }

    public void OnContinueButtonClicked()
    {
        this.assetStore.ClearQueriedAssets(this);
        this.parentScreenController.HideModal<AlertModalController>();
    }
}
