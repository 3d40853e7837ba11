/*
 * Reports onboarding progress to the server: whether the first download has finished, and the
 * current stage reached on a numbered tutorial track. Both methods send their values unchanged
 * with the caller's callbacks and keep no local record of progress.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using JALMELIO;

public class TutorialManager : BaseManager
{
    public static void ReportDownloadStep(bool downloadFinished, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object>{ { "finished", downloadFinished } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/tutorial/set_first_download/", args, success, failure, retry);
    }

    public static void ReportTutorialStage(int tutorialTrack, int tutorialStage, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> args = new Dictionary<string, object>{ { "tutorial_track", tutorialTrack}, { "tutorial_stage", tutorialStage } };
        KrakenApplication.Instance.remoteClient.PerformRemoteCall("game/tutorial/set_tutorial_stage/", args, success, failure, retry);
    }
}
