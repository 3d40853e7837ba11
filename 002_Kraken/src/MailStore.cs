using System.Collections.Generic;
using JALMELIO.Observation;
using Newtonsoft.Json.Linq;

/// <summary>
/// Holds the player's mails by id (from "mails" responses and game-state snapshots), the last mail
/// id seen (sent with mail polls) and the ids of users the player blocked; marks mails read and
/// removes them through the server.
/// </summary>
public class MailStore : KrakenBaseStore<MailStore> {

    public readonly ObservableDictionary<int, Mail> mails;
    public readonly ObservableList<int> blockedUserIdList;
    public int lastId { get; private set; }

    public MailStore() {
        storeTrx.Add(mails = new ObservableDictionary<int, Mail>());
        storeTrx.Add(blockedUserIdList = new ObservableList<int>());

        RemoteClient remote = KrakenApplication.Instance.remoteClient;
        remote.AddResponseHook<List<Mail>>("mails", this, OnMailsUpdate);
        remote.AddResponseHook<List<int>>("blocked_user_ids", this, OnBlockedUsersUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        OnMailsUpdate(gameState.mails);
        OnBlockedUsersUpdate(gameState.blockedUserIds);
    }

    /// <summary>
    /// New and changed mails replace the stored ones with the same id.
    /// </summary>
    public void OnMailsUpdate(List<Mail> newMails) {
        if (newMails == null) {
            return;
        }
        var hasTrx = mails.BeginTransaction();
        foreach (var mail in newMails) {
            if (mail == null) {
                continue;
            }
            mails[mail.id] = mail;
            if (mail.id > lastId) {
                lastId = mail.id;
            }
        }
        if (hasTrx) {
            mails.CommitTransaction();
        }
    }

    public void OnBlockedUsersUpdate(List<int> userIds) {
        if (userIds == null) {
            return;
        }
        var hasTrx = blockedUserIdList.BeginTransaction();
        blockedUserIdList.Clear();
        blockedUserIdList.AddRange(userIds);
        if (hasTrx) {
            blockedUserIdList.CommitTransaction();
        }
    }

    /// <summary>
    /// Tells the server the mail was read; once it agrees the stored mail shows as read.
    /// </summary>
    public void MarkMailRead(Mail mail, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null) {
        if (mail == null || (mail.data != null && mail.data.read)) {
            return;
        }
        MessageManager.MarkMailRead(mail.id, delegate (JObject data) {
            if (mail.data != null) {
                mail.data.read = true;
            }
            if (mails.ContainsKey(mail.id)) {
                mails[mail.id] = mail;
            }
            if (success != null) {
                success(data);
            }
        }, failure);
    }

    /// <summary>
    /// Deletes the mail on the server, then from the store.
    /// </summary>
    public void RemoveMail(Mail mail, RemoteSuccessCallback<JObject> success, RemoteFailureCallback<JObject> failure = null) {
        if (mail == null) {
            return;
        }
        MessageManager.RemoveMail(mail.id, delegate (JObject data) {
            mails.Remove(mail.id);
            if (success != null) {
                success(data);
            }
        }, failure);
    }
}
