/// <summary>
/// Bank account numbers as plain ints, for reading BankStore.bankAccountAmounts directly.
/// </summary>
public static class BanksType {
    /// <summary>
    /// The jewel (points) account, the same account as BankStore.BankType.Points.
    /// </summary>
    public const int CURRENT_JEWELS = (int)BankStore.BankType.Points;
}
