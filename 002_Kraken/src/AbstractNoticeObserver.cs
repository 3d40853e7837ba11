/*
 * Tracks notices in the shared NoticeStore and hands subclasses only the notices whose id is
 * higher than the highest id seen on the previous pass, plus all transient notices whenever there
 * are any. StartLateObservation registers both callbacks on the store's collections and runs each
 * once, so notices already present are delivered; StopObservation unregisters them. The id
 * watermark is the only state kept between calls.
 */
using JALMELIO.Extension;
using JALMELIO.Observation;
using UnityEngine;

using System;
using System.Collections.Generic;

public class AbstractNoticeObserver : IObserver
{
    /// <summary>
    /// Highest notice id seen on the last pass; starting at -1 makes every notice with id 0 or
    /// above count as new on the first pass.
    /// </summary>
    protected int lastObservedNoticeId { get; private set; }

    public AbstractNoticeObserver()
        : base()
    {
        this.lastObservedNoticeId = -1;
    }

    public void StartObservation()
    {
        // no-op
    }

    public void StartLateObservation()
    {
        NoticeStore noticeStore = Singleton<NoticeStore>.Instance;
        noticeStore.notices.Observe(this.NoticeObservationCallback);
        // Runs once right away so notices already in the store are reported without waiting for a
        // change.
        this.NoticeObservationCallback();

        noticeStore.transientNotices.Observe(this.TransientNoticeObservationCallback);
        this.TransientNoticeObservationCallback();
    }

    public void StopObservation()
    {
        NoticeStore noticeStore = Singleton<NoticeStore>.Instance;
        noticeStore.notices.RemoveObservation(this.NoticeObservationCallback);
        noticeStore.transientNotices.RemoveObservation(this.TransientNoticeObservationCallback);
    }

    private void NoticeObservationCallback()
    {
        // The watermark becomes the maximum id now in the store, not a running maximum, so an
        // empty store resets it to -1. Example: ids {3, 5} with watermark 4 delivers only 5 and
        // sets the watermark to 5.
        int maxId = -1;
        List<Notice> updatedNotices = new List<Notice>();

        foreach (Notice notice in Singleton<NoticeStore>.Instance.notices.Values)
        {
            maxId = Mathf.Max(maxId, notice.id);

            if (notice.id > lastObservedNoticeId)
            {
                updatedNotices.Add(notice);
            }
        }

        if (updatedNotices.Count > 0)
        {
            OnNoticeUpdate(updatedNotices);
        }

        lastObservedNoticeId = maxId;
    }

    protected virtual void OnNoticeUpdate(List<Notice> notices)
    {
        // Child classes should override this method.
    }

    private void TransientNoticeObservationCallback()
    {
        NoticeStore noticeStore = Singleton<NoticeStore>.Instance;
        // Transient notices have no watermark: every call with a non-empty collection passes all
        // of them again.
        if (noticeStore.transientNotices.Count > 0)
        {
            List<Notice> notices = new List<Notice>();
            notices.AddRange(noticeStore.transientNotices.Values);
            OnTransientNoticeUpdate(notices);
        }
    }

    protected virtual void OnTransientNoticeUpdate(List<Notice> notices)
    {
        // Child classes should override this method.
    }
}
