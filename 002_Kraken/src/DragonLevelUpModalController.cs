/*
 * Shows a modal listing level-up cards for several dragons at once. Setup clears any old cards and
 * builds one DragonLevelUpItemController per before/after hero pair. It then sizes the scroll area
 * to the number of rows and starts every card's animation without a completion callback. The toast
 * overlay is paused while the modal is shown and resumed when it hides.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DragonLevelUpModalController : KrakenModalController {

    public LayoutElement heroScrollViewLayoutElement;
    public GridLayoutGroup heroItemContainer;
    public Button continueButton;
    public DragonLevelUpItemController itemPrefab;

    public int contentHeightPerRow = 275;
    public int contentBaseHeight = 155;
    public int contentMaxHeight = 725;

    public List<DragonLevelUpItemController> itemControllers = new List<DragonLevelUpItemController>();

    /// <summary>
    /// Pairs a hero's state before and after the experience gain. Setup expects a List of these as
    /// its first argument.
    /// </summary>
    public class UserHeroChange {

        public UserHero originalUserHero;
        public UserHero newUserHero;

        public UserHeroChange(UserHero originalUserHero, UserHero newUserHero) {
            this.originalUserHero = originalUserHero;
            this.newUserHero = newUserHero;
        }
    }

    public override void OnShow() {
        base.OnShow();
        KrakenScreenController.Instance.toastOverlay.SetPaused(true);

        AudioController.Instance.PlayInterfaceDragonLevelUpOpen();
    }

    public override void OnHide() {
        base.OnHide();
        KrakenScreenController.Instance.toastOverlay.SetPaused(false);
    }

    private void Clear() {
        foreach (Transform child in heroItemContainer.transform) {
            Destroy(child.gameObject);
        }
        itemControllers.Clear();
    }

    public override void Setup(params object[] args) {
        Clear();

        // args[0] must be a List<UserHeroChange>; with any other type, the as cast yields null.
        List<UserHeroChange> newUserHeroes = args[0] as List<UserHeroChange>;

        for (int i = 0; i < newUserHeroes.Count; i++) {
            UserHeroChange userHero = newUserHeroes[i];
            var itemController = Instantiate(itemPrefab, heroItemContainer.transform, false);
            itemController.Setup(userHero.originalUserHero, userHero.newUserHero);
            itemControllers.Add(itemController);
        }

        // Height is the base plus one row per constraintCount cards, capped at contentMaxHeight.
        // For example, 5 cards in 3 columns make 2 rows, so 155 + 550 = 705. 7 cards make 3 rows
        // and 980, which is capped to 725.
        heroScrollViewLayoutElement.preferredHeight = Mathf.Min(contentMaxHeight, contentBaseHeight + contentHeightPerRow * Mathf.CeilToInt((float) newUserHeroes.Count / heroItemContainer.constraintCount));

        continueButton.interactable = true;

        for (int i = 0; i < itemControllers.Count; i++) {
            itemControllers[i].StartAnimation(null);
        }
    }
}
