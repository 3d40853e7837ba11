namespace JALMELIO.Observation
{
    /// <summary>
    /// An observation context run by ObserverController: started with the application, late-started
    /// after a successful login, stopped on clean-up.
    /// </summary>
    public interface IObserver
    {
        void StartObservation();
        void StartLateObservation();
        void StopObservation();
    }
}
