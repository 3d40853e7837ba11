/// <summary>
/// Implemented by components on a pooled object that want to hear about its life in the pool.
/// </summary>
public interface IPoolableLifecycleListener
{
	/// <summary>Called once, when the pool creates the object.</summary>
	void OnInitialized();
	/// <summary>Called each time the object is handed out.</summary>
	void OnGrantedFromPool();
	/// <summary>Called each time the object goes back into the pool.</summary>
	void OnReturnToPool();
}
