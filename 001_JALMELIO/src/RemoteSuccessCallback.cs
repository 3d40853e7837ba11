/// <summary>
/// Called with the parsed response of a successful remote call.
/// </summary>
public delegate void RemoteSuccessCallback<T>(T data);
