/*
 * Sends one request marking a conversation complete: the id goes under "conversation_id" and is
 * forwarded, with the caller's JObject callbacks and retry flag, to the application's remote
 * client.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JALMELIO;

public class ConversationManager : BaseManager
{
    public static void CompleteConversation(
        int conversationId,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "conversation_id", conversationId }
        };
        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/conversation/complete_conversation/",
                payload,
                success,
                failure,
                retry
            );
    }
}
