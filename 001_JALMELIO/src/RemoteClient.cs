/*
 * Gives a program HTTP and WebSocket access to a remote app server and subscription server,
 * leaving the actual transport to subclasses through PostHttp, Connect, Disconnect and
 * SendMessage. PerformRemoteCall picks the transport, and WebSocket requests are wrapped in an
 * envelope with a random id and tracked in webSocketRequestParams until a response, timeout or
 * disconnect. Each incoming WebSocket message is parsed on a worker thread started through Loom,
 * which matches responses to pending requests, feeds JSON fragments to registered response hooks
 * and sends callbacks back to the main thread. Connect(Action, Action) starts the link,
 * OnSubscriptionConnected starts the timeout and retry coroutines, and OnSubscriptionDisconnected
 * stops them and fails every pending request.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.Utility;

using Frankfort.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;

public abstract class RemoteClient
{
    /// <summary>
    /// Resends allowed per request: a retry is set up only while retryAttempts is below 3, and
    /// SetupRetry increments before scheduling, so a request goes out at most four times in total.
    /// </summary>
    public const int FAILURE_RETRY_TIMES = 3;
    
    protected static int WEBSOCKET_HEARTBEAT_INTERVAL = 10;
    /// <summary>
    /// Base of the exponential retry delay: attempt n waits min(2^n, 10) seconds, so attempts 1, 2
    /// and 3 wait 2, 4 and 8 seconds. It also caps how long WebSocketRetryRoutine sleeps between
    /// passes.
    /// </summary>
    protected static readonly double POST_RETRY_BACKOFF_BASE = 2.0;
    /// <summary>
    /// Upper bound on the retry delay in seconds; with three attempts the largest delay is 8, so
    /// the cap is not reached.
    /// </summary>
    protected static readonly double POST_RETRY_BACKOFF_MAX = 10.0;

    /// <summary>
    /// Error text given to failure callbacks when a WebSocket request runs past its timeout and
    /// gets no further retry.
    /// </summary>
    private static readonly string WEBSOCKET_REQUEST_TIMEOUT_ERROR = "Request timed out.";

    protected string _logPrefix;
    /// <summary>
    /// Built on first use by Logging.GetLogPrefix and cached in _logPrefix, so later reads reuse
    /// the same string.
    /// </summary>
    protected string logPrefix
    {
        get
        {
            if (_logPrefix == null)
            {
                _logPrefix = Logging.GetLogPrefix(this);
            }

            return _logPrefix;
        }
    }
    
    /// <summary>
    /// Stored by Connect(Action, Action); OnConnected runs at the end of OnSubscriptionConnected
    /// and OnDisconnected at the end of OnSubscriptionDisconnected.
    /// </summary>
    protected Action OnConnected;
    protected Action OnDisconnected;
    
    /// <summary>
    /// Any non-empty value makes ShouldLogResponse return true for every response.
    /// </summary>
    public string forceResponseLogLocation = null;
    public RemoteClientConfiguration HostConfig { get; set;}
    /// <summary>
    /// Chosen in the constructor from the secure or insecure app server port, depending on the
    /// secure flag.
    /// </summary>
    public int AppPort { get; set; }
    public int SubscriptionPort { get; set; }
    protected bool Secure { get; set; }
    protected bool Async { get; set; }
    
    /// <summary>
    /// Both timeouts are in seconds and start from the constructor's timeout argument.
    /// WebSocketTimeout applies to requests without their own timeout and is reread on every pass
    /// of WebSocketTimeoutRoutine.
    /// </summary>
    public int HttpTimeout { get; set; }
    public int WebSocketTimeout { get; set; }
    /// <summary>
    /// PerformRemoteCall uses the WebSocket only when this flag, the per-call useExistingConnection
    /// flag and IsSubscribing are all true.
    /// </summary>
    public bool AllowUseExistingConnection { get; set; }
    
    public bool Disconnecting { get; protected set; }
    /// <summary>
    /// Returns false here, so the WebSocket branch of PerformRemoteCall and the error-level log in
    /// OnSubscriptionError depend on an override.
    /// </summary>
    public virtual bool IsSubscribing { get { return false; }}
    
    /// <summary>
    /// Receives the request path and a status code when a WebSocket request fails without an
    /// exception payload and without a retry, and receives 408 (HTTP Request Timeout) when it times
    /// out.
    /// </summary>
    public Action<string, int> RequestErrorMetricCallback { get; set; }
    
    public abstract void PostHttp(string path, Dictionary<string, object> data, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure, bool retry = false, int overwriteTimeout = 0);
    protected abstract void Connect();
    public abstract void Disconnect(bool reconnect = false);
    protected abstract void SendMessage(string path, string message);

    /// <summary>
    /// Notified with true before the data callbacks and with false before the post-data callbacks
    /// of each TriggerResponseHooks batch, so observers can tell when a batch starts and ends.
    /// </summary>
    protected readonly SimpleObservable<bool> responseHookTransactionObservable = new SimpleObservable<bool>();
    /// <summary>
    /// Outer key is a JSON path passed to SelectToken, inner key is the registering caller, so each
    /// caller holds at most one hook per path.
    /// </summary>
    protected readonly Dictionary<string, Dictionary<object, IResponseHookMeta>> responseHooks = new Dictionary<string, Dictionary<object, IResponseHookMeta>>();
    /// <summary>
    /// Pending WebSocket requests keyed by the id sent in their envelope. An entry stays while a
    /// retry is scheduled and is removed on a final response, on timeout or when the socket closes.
    /// </summary>
    protected readonly Dictionary<int, WebSocketRequestParams> webSocketRequestParams = new Dictionary<int, WebSocketRequestParams>();
    
    /// <summary>
    /// Source of WebSocket request ids, drawn from 0 up to int.MaxValue - 1.
    /// </summary>
    private Random random = new Random();
    
    /// <summary>
    /// The timeout argument is in seconds and sets both the HTTP and the WebSocket timeout.
    /// </summary>
    public RemoteClient( RemoteClientConfiguration hostConfig, bool secure = true, bool async = true, int timeout = 5, bool allowUseExistingConnection = false )
    {
        HostConfig = hostConfig;
        AppPort = secure ? hostConfig.appServerSecurePort : hostConfig.appServerInsecurePort;
        SubscriptionPort = hostConfig.subscriptionServerPort;
        Secure = secure;
        Async = async;
        HttpTimeout = timeout;
        WebSocketTimeout = timeout;
        AllowUseExistingConnection = allowUseExistingConnection;
        RequestErrorMetricCallback = null;
    }

    public void AddResponseHookTransactionObserver( ObserverCallback<bool> transactionObserver )
    {
        responseHookTransactionObservable.Observe( transactionObserver );
    }

    public void RemoveResponseHookTransactionObserver( ObserverCallback<bool> transactionObserver )
    {
        responseHookTransactionObservable.RemoveObservation( transactionObserver );
    }

    public void ClearResponseHookTransactionObservers()
    {
        responseHookTransactionObservable.ClearObservation();
    }

    /// <summary>
    /// Creates the group for key when it is missing, then stores the hook under caller, replacing
    /// any earlier hook that caller had for the same key. The lock guards against
    /// TriggerResponseHooks reading the dictionary from the parsing thread.
    /// </summary>
    public void AddResponseHook<T>( string key, object caller, ResponseHookCallback<T> dataCallback, JsonConverter typeConverter = null, ResponseHookCallback<T> postDataCallback = null )
    {
        lock ( responseHooks )
        {
            var group = responseHooks.GetValueOrDefault( key );
            if( null == group )
            {
                group = new Dictionary<object, IResponseHookMeta>();
                responseHooks[key] = group;
            }

            var newMeta = new ResponseHookMeta<T>( dataCallback, typeConverter, postDataCallback );
            responseHooks[key][caller] = newMeta;
        }
    }

    /// <summary>
    /// Does nothing when the key or caller is absent. A group emptied here stays in the dictionary.
    /// </summary>
    public void RemoveResponseHook( string key, object caller )
    {
        lock ( responseHooks )
        {
            var group = responseHooks.GetValueOrDefault( key );

            if ( null != group )
            {
                group.Remove( caller );
            }
        }
    }

    /// <summary>
    /// Removes caller from every key at once; groups that become empty stay in the dictionary.
    /// </summary>
    public void ClearResponseHooks( object caller )
    {
        lock ( responseHooks )
        {
            foreach ( var group in responseHooks.Values )
            {
                group.Remove( caller );
            }
        }
    }

    /// <summary>
    /// Works in two phases. On the calling thread it selects the matching token for each key and
    /// converts it through every hook. Then one main-thread dispatch first runs all data callbacks
    /// and afterwards all post-data callbacks, with the transaction observers notified before each
    /// phase.
    /// </summary>
    protected void TriggerResponseHooks( JObject obj )
    {
        // We're doing it in two phases because we can't allow either JSON serialization or unity calls inside the dispatch thread.
        List<Tuple<IResponseHookMeta, object>> hooks = new List<Tuple<IResponseHookMeta, object>>();
        // The hooks are copied under the lock, as the main thread may add or remove hooks meanwhile; the data is
        // converted outside it.
        var groups = new List<KeyValuePair<string, List<IResponseHookMeta>>>();
        lock ( responseHooks )
        {
            foreach ( var pair in responseHooks )
            {
                // Copies each group's hooks into a new list, so later conversion and callbacks run
                // on a snapshot even if hooks are added or removed meanwhile.
                groups.Add( new KeyValuePair<string, List<IResponseHookMeta>>( pair.Key, new List<IResponseHookMeta>( pair.Value.Values ) ) );
            }
        }
        foreach ( var pair in groups )
        {
            // The key is a JSON path, so a key of "user.profile" selects obj["user"]["profile"].
            // When nothing matches, null is returned and that key's hooks are skipped for this
            // message.
            var data = obj.SelectToken( pair.Key );
            if ( data != null )
            {
                foreach ( var hook in pair.Value )
                {
                    object obj1 = null;
                    try
                    {
                        obj1 = hook.GetData( data );
                    }
                    catch ( Exception e )
                    {
                        Logging.LogException( e, "{0}: Error converting JToken on {1}\n{2}\n{3}", logPrefix, hook.GetType(), e.Message, e.StackTrace );
                    }

                    // A hook whose conversion threw is still queued with null data, so its
                    // callbacks run and receive null.
                    hooks.Add( new Tuple<IResponseHookMeta, object>( hook, obj1 ) );
                }
            }
        }

        Loom.DispatchToMainThread( delegate
        {
            // All data to all hooks, then all post data to all hooks
            responseHookTransactionObservable.NotifyObservers( true );

            // Each callback has its own try block, so one throwing hook does not stop the others
            // in either phase.
            foreach ( var hook in hooks )
            {
                try
                {
                    hook.Item1.DoDataCallback( hook.Item2 );
                }
                catch( Exception e )
                {
                    Logging.LogException( e, "{0}: Error triggering DataCallback on {1}\n{2}\n{3}", logPrefix, hook.Item1.GetType(), e.Message, e.StackTrace );
                }
            }

            responseHookTransactionObservable.NotifyObservers( false );

            foreach ( var hook in hooks )
            {
                try
                {
                    hook.Item1.DoPostDataCallback( hook.Item2 );
                }
                catch( Exception e )
                {
                    Logging.LogException( e, "{0}: Error triggering PostDataCallback on {1}\n{2}\n{3}", logPrefix, hook.Item1.GetType(), e.Message, e.StackTrace );
                }
            }
        }, false );
    }

    /// <summary>
    /// A response starting with '&lt;', such as an HTML error page, returns true, while "{}"
    /// returns false unless forceResponseLogLocation is set.
    /// </summary>
    public bool ShouldLogResponse( string response )
    {
        return (!string.IsNullOrEmpty( response ) && response[0] == '<') || !string.IsNullOrEmpty( forceResponseLogLocation );
    }
    
    /// <summary>
    /// Returns null after logging the payload when the JSON cannot be read, so callers must check
    /// for null.
    /// </summary>
    public JObject ParseRemoteResponse(string json)
    {
        JObject jObject = null;
        try
        {
            jObject = JObject.Parse(json);
        }
        catch (JsonReaderException jre)
        {
            Logging.LogError("{0}: Unable to parse remote response. Received payload: {1}\n{2}\n{3}", logPrefix, json, jre.Message, jre.StackTrace);
            jObject = null;
        }
        return jObject;
    }

    /// <summary>
    /// Runs on the thread started by ParseSubscriptionResponse and expects {"type": int, "payload":
    /// {...}}. DATA messages send any server-listed callbacks back as WebSocket POSTs and pass the
    /// rest of the payload to the hooks. RESPONSE messages match id and status_code to a pending
    /// request and choose success, failure or retry.
    /// </summary>
    private void ParseSubscriptionResponseThreaded( object param )
    {
        string json = (string) param;
        JObject jObject = null;
        try
        {
            jObject = JObject.Parse(json);
        }
        catch (JsonReaderException jre)
        {
            Logging.LogError("{0}: WebSocket Error: cannot parse response\n{1}\n{2}\n{3}", logPrefix, json, jre.Message, jre.StackTrace);
            return;
        }

        JToken type = jObject.GetValueOrDefault("type");
        // The as-cast turns a payload that is not a JSON object, such as an array, into null, so
        // it is rejected as empty below.
        JObject payload = jObject.GetValueOrDefault("payload") as JObject;

        if (type == null) 
        {
            Logging.LogError( "{0}: WebSocket Error: cannot parse message type\n{1}", logPrefix, json );
            return;
        }

        if (payload == null) 
        {
            Logging.LogError( "{0}: WebSocket Error: empty payload\n{1}", logPrefix, json );
            return;
        }

        SubscriptionDataType subscriptionDataType = (SubscriptionDataType) (int) type;
        if (subscriptionDataType == SubscriptionDataType.DATA)
        {
            JToken callbacks = payload.GetValueOrDefault("callbacks");
            if (callbacks != null)
            {
                // The callbacks array is removed before TriggerResponseHooks runs, so hooks never
                // see it.
                payload.Remove("callbacks");
                
                // Each entry gives a uri and query that are posted as a new WebSocket POST on the
                // main thread, with no callbacks and no retry.
                var subscriptionCallbacks = callbacks.ToObject<List<SubscriptionCallback>>();
                foreach (var callback in subscriptionCallbacks)
                {
                    Loom.DispatchToMainThread( delegate
                    {
                        PostWebSocket(callback.uri, callback.query);
                    }, false );
                }
            }
            
            TriggerResponseHooks(payload);
        }
        else if (subscriptionDataType == SubscriptionDataType.RESPONSE)
        {
            JObject responseObject = payload.GetValueOrDefault("response") as JObject;
            
            JToken requestIdToken = payload.GetValueOrDefault("id");
            JToken statusCodeToken = payload.GetValueOrDefault("status_code");
            
            int requestId = -1;
            WebSocketRequestParams requestParams = null;
            int statusCode = -1;
            string requestPath = string.Empty;

            // A request is matched only when both id and status_code are present; otherwise only
            // the hooks below run and no request callback fires.
            if (requestIdToken != null && statusCodeToken != null)
            {
                requestId = (int) requestIdToken;
                statusCode = (int) statusCodeToken;
                
                // A miss, for example when the request already timed out and was removed, leaves
                // requestParams null and skips every request callback.
                if( webSocketRequestParams.TryGetValue( requestId, out requestParams ) )
                {
                    requestPath = string.Format( "\nWebsocket Request Uri: {0}", requestParams.path );
                }
                else
                {
                    requestParams = null;
                }
            }

            // Triggers should happen regardless
            if (responseObject != null)
            {
                TriggerResponseHooks(responseObject);
            }

            bool retriedPost = false;
            // For example, status 200 with no "exception" field counts as success, while 200 with
            // an "exception" field or status 500 takes the failure branch.
            if (requestParams != null && statusCode > 0)
            {
                if (statusCode == 200 && (responseObject == null || responseObject.GetValueOrDefault("exception") == null))
                {
                    if (requestParams.success != null)
                    {
                        Loom.DispatchToMainThread( delegate
                        {
                            requestParams.success(responseObject);
                        }, false );
                    }
                }
                else
                {
                    // Load up the error token
                    JToken errorToken = responseObject.GetValueOrDefault( "exception" );

                    if (errorToken != null && requestParams.failure != null)
                    {
                        // Trigger responsehook from the data field, if present
                        JToken data;
                        // A "data" object sent next to the exception is still passed to the
                        // response hooks before the failure callback runs.
                        responseObject.TryGetValue("data", out data);
                        if (data != null && data.Type == JTokenType.Object)
                        {
                            JObject dataObject = (JObject) data;
                            TriggerResponseHooks(dataObject);
                        }

                        Loom.DispatchToMainThread( delegate
                        {
                            try
                            {
                                requestParams.failure(responseObject, errorToken.ToString());
                            }
                            catch (Exception e)
                            {
                                Logging.LogException(e, "{0}: Error triggering failure callback for {1}\n{2}\n{3}", logPrefix, requestParams.path, e.Message, e.StackTrace);
                            }
                        }, false );
                    }
                    else if (requestParams.retry && requestParams.retryAttempts < FAILURE_RETRY_TIMES)
                    {
                        retriedPost = true;
                        // SetupRetry resets the timestamp and sets retryDelay;
                        // WebSocketRetryRoutine resends the stored message once that delay has
                        // passed, and retriedPost keeps the entry from being removed below.
                        requestParams.SetupRetry();
                    }
                    else
                    {
                        if (RequestErrorMetricCallback != null && requestParams != null)
                        {
                            // We point to a local copy incase the parent class nullifies the requestParams while this threaded method is executing
                            string failedRequestPath = requestParams.path;
                            Loom.DispatchToMainThread(delegate
                            {
                                if (RequestErrorMetricCallback != null)
                                {
                                    RequestErrorMetricCallback(failedRequestPath, statusCode);
                                }
                            }, false);
                        }
                        
                        if (requestParams.failure != null)
                        {
                            Loom.DispatchToMainThread( delegate
                            {
                                try
                                {
                                    requestParams.failure(responseObject, "Unknown Error");
                                }
                                catch (Exception e)
                                {
                                    Logging.LogException(e, "{0}: Error triggering failure callback for {1}\n{2}\n{3}", logPrefix, requestParams.path, e.Message, e.StackTrace);
                                }
                            }, false );
                        }
                    }
                }
            }

            // Removal is dispatched to the main thread, where the coroutines also enumerate and
            // change this dictionary.
            if( !retriedPost && requestId > 0 )
            {
                Loom.DispatchToMainThread( delegate
                {
                    webSocketRequestParams.Remove(requestId);
                }, false );
            }
        }
        else
        {
            Logging.LogWarning( "{0}: WebSocket Error: unhandled message type [{1}]\n{2}", logPrefix, subscriptionDataType, json );
        }
    }

    /// <summary>
    /// Each incoming message is parsed on its own thread started through Loom, so callers return
    /// right away and results arrive later through main-thread dispatches.
    /// </summary>
    public void ParseSubscriptionResponse(string json)
    {
        Loom.StartSingleThread( new System.Threading.ParameterizedThreadStart(ParseSubscriptionResponseThreaded), json, System.Threading.ThreadPriority.Normal, true );
    }

    protected virtual string AssembleCompleteUrl( string path )
    {
        var protocol = (Secure) ? "https" : "http";
        var host = HostConfig.AppServerUrl;

        path = (path != null) ? string.Format( "/{0}", path ) : "/";

        return string.Format( "{0}://{1}:{2}{3}", protocol, host, AppPort, path );
    }

    protected virtual string AssembleSubscriptionUrl()
    {
        var protocol = "ws";
        var host = string.Empty;
        if (string.IsNullOrEmpty(host))
        {
            host = string.Format("{0}:{1}", HostConfig.SubscriptionServerUrl, SubscriptionPort);
        }

        return string.Format("{0}://{1}", protocol, host);
    }

    public void PerformRemoteCall( string path, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure, bool retry = false, bool useExistingConnection = false, int overwriteTimeout = 0 )
    {
        PerformRemoteCall( path, null, success, failure, retry, useExistingConnection, overwriteTimeout );
    }

    /// <summary>
    /// Uses the WebSocket only when the client allows it, the caller asks for it and IsSubscribing
    /// reports an open subscription; otherwise the subclass's PostHttp handles the call.
    /// </summary>
    public void PerformRemoteCall( string path, Dictionary<string, object> data, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure, bool retry = false, bool useExistingConnection = false, int overwriteTimeout = 0 )
    {
        if ( AllowUseExistingConnection && useExistingConnection && IsSubscribing )
        {
            PostWebSocket( path, data, success, failure, retry, overwriteTimeout );
        }
        else
        {
            PostHttp( path, data, success, failure, retry, overwriteTimeout );
        }
    }

    /// <summary>
    /// Builds the envelope {"id", "uri", "method", and "query" when data is given}, records the
    /// request's callbacks and timeout under the id, and sends the serialized envelope through the
    /// subclass. The path is given a leading "/" when it lacks one.
    /// </summary>
    private void WebSocketRequest(string method, string path, Dictionary<string, object> data, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure, bool retry, int overwriteTimeout)
    {
        if (!path.StartsWith("/")) 
        {
            path = string.Format("/{0}", path);
        }

        int id = random.Next(0,int.MaxValue);

        Dictionary<string, object> uriData = new Dictionary<string, object>()
        {
            { "id", id },
            { "uri", path },
            { "method", method }
        };

        if (data != null)
        {
            uriData["query"] = data;
        }

        // A positive overwriteTimeout wins, so 0 or the -1 passed by Subscribe falls back to
        // WebSocketTimeout; with WebSocketTimeout 5 that gives 5 seconds.
        TimeSpan? timeout = (overwriteTimeout > 0) ? TimeSpan.FromSeconds(overwriteTimeout) : TimeSpan.FromSeconds(WebSocketTimeout);
        WebSocketRequestParams requestParams = new WebSocketRequestParams()
        {
            timeout = timeout,
            path = path,
            success = success,
            failure = failure,
            retry = retry,
            timestamp = DateTime.Now
        };
        // Registered before SendMessage, so a response arriving on another thread right after
        // sending can find its entry.
        webSocketRequestParams[id] = requestParams;

        // The Replace calls turn doubled backslashes into single ones and "\/" into "/" in the
        // serialized envelope before it is sent.
        var requestString = JsonConvert.SerializeObject(uriData).Replace( "\\\\", "\\" ).Replace("\\/", "/");
        SendMessage(path, requestString);

        // The exact sent string is kept only for retrying requests, because WebSocketRetryRoutine
        // resends message rather than rebuilding the envelope.
        if (retry)
        {
            requestParams.message = requestString;
        }
    }

    /// <summary>
    /// Wraps the success callback so the raw JObject response is converted to SubscriptionResponse,
    /// and sends a SUBSCRIBE envelope that is never retried and uses the default timeout.
    /// </summary>
    public void Subscribe( string path, Dictionary<string, object> data = null, RemoteSuccessCallback<SubscriptionResponse> success = null, RemoteFailureCallback<JObject> failure = null)
    {
        RemoteSuccessCallback<JObject> successCallback = null;
        if (success != null)
        {
            successCallback = delegate (JObject response)
            {
                success(response.ToObject<SubscriptionResponse>());
            };
        }
        WebSocketRequest("SUBSCRIBE", path, data, successCallback, failure, false, -1);
    }

    /// <summary>
    /// Same as Subscribe but sends UNSUBSCRIBE; the response is converted the same way.
    /// </summary>
    public void Unsubscribe( string path, Dictionary<string, object> data = null, RemoteSuccessCallback<SubscriptionResponse> success = null, RemoteFailureCallback<JObject> failure = null)
    {
        RemoteSuccessCallback<JObject> successCallback = null;
        if (success != null)
        {
            successCallback = delegate (JObject response)
            {
                success(response.ToObject<SubscriptionResponse>());
            };
        }
        WebSocketRequest("UNSUBSCRIBE", path, data, successCallback, failure, false, -1);
    }

    /// <summary>
    /// Sends a POST envelope over the WebSocket; DATA messages that list callbacks also use it,
    /// with no callbacks of their own.
    /// </summary>
    public void PostWebSocket( string path, Dictionary<string, object> data = null, RemoteSuccessCallback<JObject> success = null, RemoteFailureCallback<JObject> failure = null, bool retry = false, int overwriteTimeout = 0)
    {
        WebSocketRequest("POST", path, data, success, failure, retry, overwriteTimeout);
    }

    /// <summary>
    /// Clears Disconnecting and stores both handlers before the subclass Connect runs, so the
    /// handlers are in place when the open or close events fire.
    /// </summary>
    public virtual void Connect( Action OnConnected, Action OnDisconnected )
    {
        Disconnecting = false;

        this.OnConnected = OnConnected;
        this.OnDisconnected = OnDisconnected;

        Connect();
    }

    /// <summary>
    /// Starts the timeout and retry coroutines only when a CoroutineRunner instance exists; without
    /// it pending WebSocket requests never time out or get resent. OnConnected runs last.
    /// </summary>
    public virtual void OnSubscriptionConnected()
    {
        Logging.Log( "{0}: WebSocket Opened", logPrefix);
        
        if( CoroutineRunner.Instance != null )
        {
            CoroutineRunner.Instance.StartCoroutine( (CoroutineFunction) WebSocketTimeoutRoutine );
            CoroutineRunner.Instance.StartCoroutine( (CoroutineFunction) WebSocketRetryRoutine );
        }
        else
        {
            Logging.LogWarning( "{0}: CoroutineRunning instance is null; timing out will not be available for WebSocket.");
        }

        if (OnConnected != null)
        {
            OnConnected();
        }
    }
    
    /// <summary>
    /// Stops both coroutines, calls every pending failure callback with a null response and the
    /// close message, clears all pending requests, then runs OnDisconnected.
    /// </summary>
    public virtual void OnSubscriptionDisconnected( string message )
    {
        Logging.Log( "{0}: WebSocket Closed: {1}", logPrefix, message );
        
        if( CoroutineRunner.Instance != null )
        {
            CoroutineRunner.Instance.StopCoroutine( (CoroutineFunction) WebSocketTimeoutRoutine );
            CoroutineRunner.Instance.StopCoroutine( (CoroutineFunction) WebSocketRetryRoutine );
        }

        foreach( var requestParams in webSocketRequestParams.Values )
        {
            if (requestParams.failure != null)
            {
                try
                {
                    requestParams.failure(null, message);
                }
                catch (Exception e)
                {
                    Logging.LogException(e, "{0}: Error triggering failure callback for {1}\n{2}\n{3}", logPrefix, requestParams.path, e.Message, e.StackTrace);
                }
            }
        }
        
        webSocketRequestParams.Clear();
        
        if (OnDisconnected != null)
        {
            OnDisconnected();
        }
    }
    
    public virtual void OnSubscriptionMessaged( string message )
    {
        ParseSubscriptionResponse(message);
    }
    
    /// <summary>
    /// Logged as an error while IsSubscribing is true, otherwise as a warning that the connection
    /// will be re-established.
    /// </summary>
    public virtual void OnSubscriptionError( string error )
    {
        if( IsSubscribing )
        {
            Logging.LogError( "{0}: WebSocket {1}", logPrefix, error );
        }
        else
        {
            Logging.LogWarning( "{0}: WebSocket {1}\nWill try re-establishing the connection...", logPrefix, error );
        }
    }

    /// <summary>
    /// Each pass collects requests whose retryDelay has elapsed since SetupRetry reset their
    /// timestamp, clears retryDelay so each is resent once, and sends the stored message again. For
    /// example, attempt 2 scheduled at t=10 s has a 4 s delay and goes out on the first pass at or
    /// after t=14 s.
    /// </summary>
    public IEnumerator WebSocketRetryRoutine()
    {
        List<int> retriedRequests = new List<int>();
        while (true)
        {
            DateTime timestamp = DateTime.Now;

            foreach (var kvp in webSocketRequestParams)
            {
                if (kvp.Value != null && kvp.Value.retry && kvp.Value.retryDelay.HasValue)
                {
                    var shouldRetryAt = kvp.Value.timestamp + kvp.Value.retryDelay.Value;
                    if (shouldRetryAt <= timestamp)
                    {
                        retriedRequests.Add(kvp.Key);
                    }
                }
            }
            
            foreach (var key in retriedRequests)
            {
                var requestParam = webSocketRequestParams.GetValueOrDefault(key);
                if (requestParam == null) continue;
                
                requestParam.retryDelay = null;
                
                Debug.LogErrorFormat("Retrying {0} attempt #{1}", requestParam.path, requestParam.retryAttempts);
                SendMessage(requestParam.path, requestParam.message);
            }
            retriedRequests.Clear();

            // find the NEXT one to retry, then yield until then
            DateTime nextRetryTimestamp = DateTime.Now + TimeSpan.FromSeconds(POST_RETRY_BACKOFF_BASE);
            foreach (var kvp in webSocketRequestParams)
            {
                if (kvp.Value != null && kvp.Value.retry && kvp.Value.retryDelay.HasValue)
                {
                    var shouldRetryAt = kvp.Value.timestamp + kvp.Value.retryDelay.Value;
                    if (shouldRetryAt < nextRetryTimestamp)
                    {
                        nextRetryTimestamp = kvp.Value.timestamp + kvp.Value.retryDelay.Value;
                    }
                }
            }

            float waitSeconds = (float) (nextRetryTimestamp - DateTime.Now).TotalSeconds;
            yield return new WaitForSeconds(Mathf.Min(waitSeconds, (float) POST_RETRY_BACKOFF_BASE));
        }
    }

    /// <summary>
    /// Each pass finds entries whose timestamp is at least their timeout old, then schedules a
    /// retry or fails and removes them. SetupRetry resets the timestamp, so with a 5 s timeout a
    /// request sent at t=0 times out at t=5, is resent near t=7 and times out again at t=10 unless
    /// answered.
    /// </summary>
    public IEnumerator WebSocketTimeoutRoutine()
    {
        List<int> timedOutRequests = new List<int>();
        while (true)
        {
            DateTime timestamp = DateTime.Now;
            TimeSpan timeoutTimespan = TimeSpan.FromSeconds(WebSocketTimeout);

            foreach (var kvp in webSocketRequestParams)
            {
                // Null entries are collected too, so they are removed below without a callback.
                if (kvp.Value == null)
                {
                    timedOutRequests.Add(kvp.Key);
                }
                else
                {
                    var timeout = (kvp.Value.timeout.HasValue) ? kvp.Value.timeout.Value : timeoutTimespan;
                    if (kvp.Value.timestamp <= timestamp - timeout)
                    {
                        timedOutRequests.Add(kvp.Key);
                    }
                }
            }

            foreach (var key in timedOutRequests)
            {
                var retryParamsEntry = webSocketRequestParams.GetValueOrDefault(key);

                bool shouldRetry = false;
                if (retryParamsEntry != null)
                {
                    if (retryParamsEntry.retry && retryParamsEntry.retryAttempts < FAILURE_RETRY_TIMES)
                    {
                        shouldRetry = true;
                        retryParamsEntry.SetupRetry();
                    }
                    else
                    {
                        if (RequestErrorMetricCallback != null)
                        {
                            // Runs directly inside the coroutine, which Unity drives on the main
                            // thread, so no dispatch is needed here.
                            RequestErrorMetricCallback(retryParamsEntry.path, 408);
                        }

                        if (retryParamsEntry.failure != null)
                        {
                            try
                            {
                                retryParamsEntry.failure(null, WEBSOCKET_REQUEST_TIMEOUT_ERROR);
                            }
                            catch (Exception e)
                            {
                                Logging.LogException(e, "{0}: Error triggering failure callback for {1}\n{2}\n{3}", logPrefix, retryParamsEntry.path, e.Message, e.StackTrace);
                            }
                        }
                    }
                }

                // Entries that got a retry stay so their resend and later response can still find
                // them.
                if (!shouldRetry)
                {
                    webSocketRequestParams.Remove(key);
                }
            }
            timedOutRequests.Clear();

            // find the NEXT one to time out, then yield until then
            DateTime nextTimeoutTimestamp = DateTime.Now;
            foreach (var kvp in webSocketRequestParams)
            {
                if (kvp.Value == null) continue;
                
                var requestTimeout = (kvp.Value.timeout.HasValue) ? kvp.Value.timeout.Value : timeoutTimespan;
                var calculatedTimestamp = kvp.Value.timestamp + requestTimeout;
                
                if (calculatedTimestamp < nextTimeoutTimestamp)
                {
                    nextTimeoutTimestamp = calculatedTimestamp;
                }
            }

            float waitSeconds = (float) (nextTimeoutTimestamp - DateTime.Now).TotalSeconds;
            yield return new WaitForSeconds(Mathf.Max(1.0f, waitSeconds));
        }
    }

    /// <summary>
    /// Per-request state shared by the timeout and retry coroutines. A null timeout falls back to
    /// WebSocketTimeout, and retryDelay is set only by SetupRetry and cleared when the request is
    /// resent.
    /// </summary>
    protected class RemoteRequestParams
    {
        public TimeSpan? timeout;
        public RemoteSuccessCallback<JObject> success;
        public RemoteFailureCallback<JObject> failure;
        public bool retry;
        public DateTime timestamp;
        public TimeSpan? retryDelay;
        public int retryAttempts;

        /// <summary>
        /// Does nothing for requests without retry. Otherwise it counts the attempt, restarts the
        /// timeout window from now and sets the delay: attempts 1, 2 and 3 give 2, 4 and 8 seconds.
        /// </summary>
        public virtual void SetupRetry()
        {
            if (!retry)
            {
                return;
            }
            
            retryAttempts++;
            timestamp = DateTime.Now;
            retryDelay = TimeSpan.FromSeconds(Math.Min(Math.Pow(POST_RETRY_BACKOFF_BASE, retryAttempts), POST_RETRY_BACKOFF_MAX));
        }
    }
    /// <summary>
    /// Adds the request path, used in logs, metrics and resends, and message, the serialized
    /// envelope that is stored only for retrying requests.
    /// </summary>
    protected class WebSocketRequestParams : RemoteRequestParams
    {
        public string path;
        public string message;
    }
}
