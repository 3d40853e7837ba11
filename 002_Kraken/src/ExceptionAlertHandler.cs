using System;
using JALMELIO;
using Frankfort.Threading;
using Kraken;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ExceptionAlertHandler : MonoBehaviour 
{
	void Start()
	{
		// Fires for logs from any thread, so UI work is dispatched to the main thread below.
		Application.logMessageReceivedThreaded += HandleLogCallback;
	}

	void HandleLogCallback(string condition, string stackTrace, LogType type)
	{
		// If the exception policies are wrong or no error handler is properly setup, the error will be propagated to Unity3D.
		if (type == LogType.Exception) 
		{
			// This will trigger the error popup if an Unhandled Exception escapes into this Exception Handler
			Loom.DispatchToMainThread(()=>
			{
				KrakenScreenController.Instance.ShowAlertModal("APP EXCEPTION", condition);
	
				// Analytics and feedback reports are sent only from device builds.
				if (!Application.isEditor)
				{
					try{
						SharedAnalyticsManager.LogError("ClientException");
						KrakenApplication.Instance.feedbackManager.SendDebugInfo(
							"Client Exception: " + condition + "\n\nStack Trace:" + stackTrace);
					} catch(Exception) {}	
				}
			});
		}
	}
}
