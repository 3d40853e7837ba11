namespace JALMELIO.Observation
{
    /// <summary>
    /// Something whose changes can be observed with plain callbacks.
    /// </summary>
    public interface IObservable
    {
        void Observe(ObserverCallback callback);
        void RemoveObservation(ObserverCallback callback);
        void ClearObservation();
        void NotifyObservers();
    }
}
