/*
 * Builds a list of toggles from the hero store when shown and rebuilds it whenever the heroes
 * change. A summary line counts the ticked toggles out of all shown. On confirm, the hero types of
 * the ticked toggles go to CityManager.AssignDefence. The dialog hides itself only when that call
 * succeeds; a failure goes to the default failure callback.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks the dragons that defend the city: one toggle per hatched dragon, on for those defending
/// now. Confirming sends the chosen dragons to the server (game/city/assign_defence) and closes the
/// dialog; the hero state that comes back updates the store.
/// </summary>
public class CityDefenceDialogController : KrakenDialogController
{
    public Transform heroListParent;
    public Toggle heroTogglePrefab;
    public TMPro.TMP_Text summaryText;

    /// <summary>
    /// Keyed by hero type, which is also the id sent to the server.
    /// </summary>
    private readonly Dictionary<int, Toggle> heroToggles = new Dictionary<int, Toggle>();

    public override void OnShow()
    {
        base.OnShow();
        Singleton<HeroStore>.Instance.userHeroes.Observe(OnHeroesUpdate);
        // Called once directly, because observing alone would not build the list until the next
        // change.
        OnHeroesUpdate();
    }

    public override void OnHide()
    {
        if (Singleton<HeroStore>.Instance != null)
        {
            Singleton<HeroStore>.Instance.userHeroes.RemoveObservation(OnHeroesUpdate);
        }
        base.OnHide();
    }

    /// <summary>
    /// Rebuilds the toggles, each starting at the dragon's current defending state.
    /// </summary>
    private void OnHeroesUpdate()
    {
        // Each rebuild throws away the old toggles, so ticks not yet confirmed are reset to the
        // stored state whenever the heroes change.
        foreach (Toggle toggle in heroToggles.Values)
        {
            if (toggle != null)
            {
                Destroy(toggle.gameObject);
            }
        }
        heroToggles.Clear();

        foreach (UserHero hero in Singleton<HeroStore>.Instance.userHeroes.Values)
        {
            if (hero == null || !hero.active)
            {
                continue;
            }
            Toggle toggle = Instantiate(heroTogglePrefab, heroListParent != null ? heroListParent : transform, false);
            toggle.name = "Hero_" + hero.heroType;
            // Set before the listener is attached, so building the list triggers no per-toggle
            // summary update; UpdateSummary runs once at the end.
            toggle.isOn = hero.defending || hero.IsDefendingCity();
            toggle.onValueChanged.AddListener(OnToggleChanged);
            TMPro.TMP_Text label = toggle.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (label != null)
            {
                label.text = hero.HeroTier != null ? hero.HeroTier.name : ("Dragon " + hero.heroType);
            }
            toggle.gameObject.SetActive(true);
            heroToggles[hero.heroType] = toggle;
        }
        UpdateSummary();
    }

    private void OnToggleChanged(bool isOn)
    {
        UpdateSummary();
    }

    private List<int> GetSelectedHeroes()
    {
        List<int> selected = new List<int>();
        foreach (KeyValuePair<int, Toggle> pair in heroToggles)
        {
            if (pair.Value != null && pair.Value.isOn)
            {
                selected.Add(pair.Key);
            }
        }
        return selected;
    }

    private void UpdateSummary()
    {
        if (summaryText != null)
        {
            // For example, two of five toggles ticked reads "2 of 5 dragons defending".
            summaryText.text = string.Format("{0} of {1} dragons defending", GetSelectedHeroes().Count, heroToggles.Count);
        }
    }

    public void OnConfirmButtonClicked()
    {
        // Read before the request starts, so later clicks do not change what is sent.
        List<int> heroes = GetSelectedHeroes();
        ActivityIndicatorController.StartActivityIndicator(gameObject, true);
        CityManager.AssignDefence(heroes, delegate(JObject data)
        {
            ActivityIndicatorController.StopActivityIndicator(gameObject);
            KrakenScreenController.Instance.HideDialog<CityDefenceDialogController>();
        }, KrakenUtility.GetDefaultFailureCallback(gameObject));
    }
}
