namespace JALMELIO.Observation
{
    /// <summary>
    /// Batches change notifications. BeginTransaction returns false when a transaction is already
    /// open, and only the caller that got true should commit. A fake commit drops the pending
    /// notification.
    /// </summary>
    public interface ITransactional
    {
        bool BeginTransaction();
        void CommitTransaction(bool fake = false);
    }
}
