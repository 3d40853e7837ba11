/*
 * Tracks the unlocked level of each unfolding step. Saved levels are loaded from preferences at
 * construction, and OnRequirementUpdate recomputes them from tech tree prerequisites. Changed
 * levels are written back to preferences and to the observable dictionary inside one transaction.
 */
using System;
using System.Collections.Generic;
using JALMELIO.Extension;
using JALMELIO.Observation;

public sealed class UnfoldingStore : KrakenBaseStore<UnfoldingStore> {
  public ObservableDictionary<UnfoldingStep, int> userUnfoldings;
  
  public UnfoldingStore() {
    userUnfoldings = new ObservableDictionary<UnfoldingStep, int>();
    
    foreach (UnfoldingStep unfoldingStep in Enum.GetValues(typeof(UnfoldingStep))) {
      userUnfoldings[unfoldingStep] = PreferenceStore.Instance.GetUnfoldingStepState((int) unfoldingStep);
    }
  }

  public void OnRequirementUpdate() {
    // Without a tech tree no levels can be worked out, so the stored levels stay as they are.
    if (Singleton<TechTreeStore>.Instance.techTree == null) {
      return;
    }
    var hasTrx = userUnfoldings.BeginTransaction();
    foreach (UnfoldingStep unfoldingStep in Enum.GetValues(typeof(UnfoldingStep))) {
      var originalUserLevel = userUnfoldings.GetValueOrDefault(unfoldingStep, 0);
      var newUserLevel = DetermineUserUnfoldingLevel(unfoldingStep);
      // Only steps whose level changed are saved and published.
      if (originalUserLevel != newUserLevel) {
        PreferenceStore.Instance.SetUnfoldingStepState((int) unfoldingStep, newUserLevel);
        userUnfoldings[unfoldingStep] = newUserLevel;
      }
    }
    if (hasTrx) {
      userUnfoldings.CommitTransaction();
    }
  }

  public void ResetUnfoldings() {
    userUnfoldings.Clear();
    PreferenceStore.Instance.ResetUnfoldings();
  }

  private int DetermineUserUnfoldingLevel(UnfoldingStep key) {
    int userLevel = 0;

    foreach (var unfolding in Singleton<TechTreeStore>.Instance.GetUnfoldings(key)) {
      // Note, we only care about the unfoldings for the value of the key at this point
      if (!PrerequisiteSet.ArePrerequisitesMet(unfolding.Prerequisites, true)) {
        break;
      }
      userLevel = unfolding.level;
    }

    return userLevel;
  }
}
