/// <summary>
/// Called when a remote call fails: the response (null when there was none) and the error message.
/// </summary>
public delegate void RemoteFailureCallback<T>(T data, string message);
