using System.Collections.Generic;
using JALMELIO.Observation;

/// <summary>
/// Holds the amounts of the player's bank accounts (jewels are the Points account), keyed by account
/// number, from "bank_accounts" responses and game-state snapshots.
/// </summary>
public class BankStore : KrakenBaseStore<BankStore> {

    public enum BankType {
        Gold = 1,
        Points = 2,
    }

    public readonly ObservableDictionary<int, int> bankAccountAmounts;

    public BankStore() {
        storeTrx.Add(bankAccountAmounts = new ObservableDictionary<int, int>());
        KrakenApplication.Instance.remoteClient.AddResponseHook<Dictionary<int, int>>("bank_accounts", this, OnBankAccountsUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        OnBankAccountsUpdate(gameState.bankAccounts);
    }

    /// <summary>
    /// Accounts in the payload replace the stored amounts; accounts missing from it are kept.
    /// </summary>
    public void OnBankAccountsUpdate(Dictionary<int, int> accounts) {
        if (accounts == null) {
            return;
        }
        var hasTrx = bankAccountAmounts.BeginTransaction();
        foreach (var kv in accounts) {
            bankAccountAmounts[kv.Key] = kv.Value;
        }
        if (hasTrx) {
            bankAccountAmounts.CommitTransaction();
        }
    }
}
