/// <summary>
/// Receives the data of one response key registered with RemoteClient.AddResponseHook.
/// </summary>
public delegate void ResponseHookCallback<T>(T data);
