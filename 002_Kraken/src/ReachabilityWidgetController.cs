/*
 * Every updateInterval seconds, starting at once, reads the device's network reachability and
 * sends a ping to the app server, keeping the latest result of each in two strings that
 * UpdateStatusText joins into the status label. Error states are wrapped in rich-text colour tags
 * built from errorColor. Some failures, namely 502 and 403 responses, socket exceptions and
 * timeouts, also pass the server host to the server configuration's connection error handler.
 */
#pragma warning disable 0219 // variable assigned but never used.
#pragma warning disable 0414 // private field assigned but not used.

using System;
using System.Collections;
using UnityEngine;
using BestHTTP;

/// <summary>
/// This class is used to check the reachability of the server.
/// This lets you know if you are connected to the internet, 
/// if it's connected via wifi or cell connection, or if you can
/// reach our servers.
/// </summary>
public class ReachabilityWidgetController : MonoBehaviour
{
  [Tooltip("Optional - will only output to console if not set.  Should be rich-text enabled.")]
  public TMPro.TMP_Text status;

  public Color errorColor;

  /// <summary>
  /// Latest results; each stays null until its first check completes.
  /// </summary>
  string lastReachabilityStatus;
  string lastPingStatus;

  [Tooltip("Time between checks in seconds")]
  public float updateInterval = 30f;

  void Start()
  {
    UpdateStatusText();
    // The method is named by string, so renaming UpdateStatus would stop the checks without a
    // compile error.
    InvokeRepeating("UpdateStatus", 0, updateInterval);
  }

  void OnDestroy()
  {
    // Stops the repeating checks and any ping coroutine still waiting.
    CancelInvoke();
    StopAllCoroutines();
  }

  void UpdateStatus()
  {
    UpdateReachability();
    UpdatePing();
  }

  void UpdateReachability()
  {
    switch (Application.internetReachability)
    {
      case NetworkReachability.ReachableViaCarrierDataNetwork:
        lastReachabilityStatus = "Cell";
        break;

      case NetworkReachability.ReachableViaLocalAreaNetwork:
        lastReachabilityStatus = "Wi-Fi";
        break;

      case NetworkReachability.NotReachable:
        lastReachabilityStatus = string.Format("<color=#{0}>No Internet</color>", ColorUtility.ToHtmlStringRGBA(errorColor));
        break;
    }

    UpdateStatusText();
  }

  void UpdatePing()
  {
    StartCoroutine(SendPing());
  }

  IEnumerator SendPing()
  {
    // Address and secure port come from the server configuration; the Host header is added
    // separately below.
    string pingUrl = string.Format("https://{0}:{1}/game/ping/",
                                      KrakenConfig.Instance.serverConfiguration.AppServerUrl,
                                      KrakenConfig.Instance.serverConfiguration.appServerSecurePort);
    var request = new HTTPRequest(new Uri(pingUrl), false, true, (innerRequest, response) =>
    {
      switch (innerRequest.State)
      {
        // The request finished without any problem.
        case HTTPRequestStates.Finished:
          if (response.IsSuccess)
          {
            // Success counts as OK only when the body is exactly an empty JSON object; any other
            // body is shown as unexpected and logged.
            if (response.DataAsText != "{}")
            {
              lastPingStatus = string.Format("<color=#{0}>Unexpected response</color>", ColorUtility.ToHtmlStringRGBA(errorColor));
              Debug.LogError("Reachability Ping Response: " + response.DataAsText);
            }
            else
            {
              lastPingStatus = "OK";
            }
          }
          else
          {
            // The HTTP status code itself is shown in the error colour.
            lastPingStatus = string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGBA(errorColor), response.StatusCode);

            // Debug Information
            Debug.LogError("Reachability Ping Response Code: " + response.StatusCode + " Error: " + response.Message + " Body: " + response.DataAsText);

            // Among failed status codes only 502 and 403 are passed on as connection errors.
            if (response.StatusCode == 502 || response.StatusCode == 403)
            {
              KrakenConfig.Instance.serverConfiguration.OnAppServerConnectionError(innerRequest.Uri.Host);
            }
          }

          break;

        // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
        case HTTPRequestStates.Error:
          lastPingStatus = string.Format("<color=#{0}>Unreachable</color>", ColorUtility.ToHtmlStringRGBA(errorColor));
          Debug.LogException(innerRequest.Exception);

          // Only socket exceptions are passed on; other errors just change the text.
          if (innerRequest.Exception != null && innerRequest.Exception is System.Net.Sockets.SocketException)
          {
            KrakenConfig.Instance.serverConfiguration.OnAppServerConnectionError(innerRequest.Uri.Host);
          }
          break;

        // The request aborted, initiated by the user.
        case HTTPRequestStates.Aborted:
          // Aborts change the text but are not passed on as connection errors.
          lastPingStatus = string.Format("<color=#{0}>Aborted</color>", ColorUtility.ToHtmlStringRGBA(errorColor));
          break;

        // Connecting to the server is timed out.
        case HTTPRequestStates.ConnectionTimedOut:
          lastPingStatus = string.Format("<color=#{0}>Connection timeout</color>", ColorUtility.ToHtmlStringRGBA(errorColor));
          KrakenConfig.Instance.serverConfiguration.OnAppServerConnectionError(innerRequest.Uri.Host);
          break;

        // The request didn't finished in the given time.
        case HTTPRequestStates.TimedOut:
          lastPingStatus = string.Format("<color=#{0}>Response timeout</color>", ColorUtility.ToHtmlStringRGBA(errorColor));
          KrakenConfig.Instance.serverConfiguration.OnAppServerConnectionError(innerRequest.Uri.Host);
          break;
      }

      // Runs whatever the state, so the label always shows the newest ping result.
      UpdateStatusText();
    });

    // Certificate checking uses the shared default verifier of the remote client.
    request.CustomCertificateVerifyer = BestHttpRemoteClient.DEFAULT_CERT_VERIFYER;
    request.UseAlternateSSL = true;
    request.AddHeader("Host", SingletonBehaviour<BaseApplication>.Instance.serverConfiguration.appServerHostHeader);

    // Start processing the request
    request.Send();

    // Keeps the coroutine waiting on the request; the result itself is handled in the callback
    // above.
    yield return request;
  }

  void UpdateStatusText()
  {
    if (status != null)
    {
      // Before any check both strings are empty and the label is cleared instead of showing a lone
      // separator; once one is set, the other may show blank, as in "Wi-Fi - ".
      if (string.IsNullOrEmpty(lastReachabilityStatus) && string.IsNullOrEmpty(lastPingStatus))
      {
        status.text = string.Empty;
      }
      else
      {
        status.text = string.Format("{0} - {1}", lastReachabilityStatus, lastPingStatus);
      }
    }
  }
}
