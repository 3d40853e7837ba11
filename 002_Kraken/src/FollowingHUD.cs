/*
 * Keeps UI elements pinned over world-space targets. FollowTarget moves a client's RectTransform
 * under hudMount and records it both in a linked list and in a client-to-node map. Each
 * UpdateFollowers call repositions and rescales every element through the current camera,
 * force-removes those whose target is gone, then sorts by depth and rewrites sibling order. While
 * camera is null nothing happens, including pruning of dead targets. StopFollowing and forced
 * removal keep the list and the map in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALMELIO.Utility;


/// <summary>
/// Pairs one client with the world Transform it tracks and caches the depth computed on its last
/// Update.
/// </summary>
public class FollowingHUDElement
{

    IFollowingHUDClient client;
    Transform targetTransform;
    float depth;

    public FollowingHUDElement(IFollowingHUDClient client, Transform targetTransform)
    {
        this.client = client;
        this.targetTransform = targetTransform;
    }

    public float Depth
    {
        get
        {
            return this.depth;
        }
    }

    public IFollowingHUDClient Client
    {
        get
        {
            return this.client;
        }
    }

    public Transform TargetTransform
    {
        get
        {
            return this.targetTransform;
        }
    }

    public void Update(Camera camera, Canvas canvas, float hudScale)
    {
        Vector3 screenSpace;
        Vector2 sizedBounds;


        // Fills in screen position, size and depth; depth feeds the sort in
        // FollowingHUDController.
        KrakenTransformExtensions.CalculateScreenSpaceCameraCanvasValues(this.targetTransform, camera, canvas, out screenSpace, out sizedBounds, out this.depth);

        RectTransform rt = this.client.FollowTransform;
        rt.anchoredPosition = Vector2.zero;
        // Anchors both corners at the normalized screen point and zeroes the offset, so the pivot
        // sits exactly on the target: screen x 540 on a 1080-wide canvas gives anchor x 0.5.
        rt.anchorMax = rt.anchorMin = new Vector2(screenSpace.x / canvas.pixelRect.width, screenSpace.y / canvas.pixelRect.height);

        // Rescales the bounds by the element's own width relative to the screen width.
        sizedBounds *= (rt.rect.width / Screen.width);

        if (this.client.ScalesWithDepth)
        {
            // Each axis is clamped to MinimumScale before hudScale is applied, so depth scaling
            // never goes below that floor.
            float width = Mathf.Max(sizedBounds.x, this.client.MinimumScale);
            float height = Mathf.Max(sizedBounds.y, this.client.MinimumScale);
            rt.localScale = new Vector3(width * hudScale, height * hudScale, 1f);
        }
        else
        {
            rt.localScale = new Vector3(hudScale, hudScale, 1f);
        }
    }

    public void OrderInHierarchy(int index)
    {
        RectTransform rt = this.client.FollowTransform;
        rt.SetSiblingIndex(index);
    }
}

class FollowingHUDElementComparer : IComparer<FollowingHUDElement>
{
    public int Compare(FollowingHUDElement x, FollowingHUDElement y)
    {
        // Reversed arguments give descending Depth, so larger depths get lower sibling indices and
        // are drawn beneath smaller ones.
        return y.Depth.CompareTo(x.Depth);
    }
}

public class FollowingHUDController : MonoBehaviour
{
    private const int initialSize = 32;

    public Camera camera;
    public Canvas canvas;
    public Transform hudMount;
    public float globalHUDScale = 1.0f;

    FollowingHUDElementComparer comparer = new FollowingHUDElementComparer();
    /// <summary>
    /// The linked list allows removal during iteration; the map gives each client's node for
    /// constant-time removal.
    /// </summary>
    LinkedList<FollowingHUDElement> followElements = new LinkedList<FollowingHUDElement>();
    /// <summary>
    /// Reused across updates instead of building a new list each time.
    /// </summary>
    List<FollowingHUDElement> sortList = new List<FollowingHUDElement>(initialSize);
    Dictionary<IFollowingHUDClient, LinkedListNode<FollowingHUDElement>> clientToElementMap = new Dictionary<IFollowingHUDClient, LinkedListNode<FollowingHUDElement>>(initialSize);


    public bool FollowTarget(IFollowingHUDClient client, Transform target)
    {
        LinkedListNode<FollowingHUDElement> node;
        if (this.clientToElementMap.TryGetValue(client, out node))
        {
            // The client is already being followed
            // We should reset this anyway just in case
            this.ForceRemoveClient(client, node);
        }

        RectTransform rt = client.FollowTransform;
        // worldPositionStays false keeps local layout values instead of preserving world position
        // under the new parent.
        rt.SetParent(this.hudMount, false);

        FollowingHUDElement element = new FollowingHUDElement(client, target);

        node = new LinkedListNode<FollowingHUDElement>(element);
        this.followElements.AddLast(node);
        this.clientToElementMap[client] = node;

        // Always returns true, even when an existing entry was replaced.
        return true;
    }

    public bool StopFollowing(IFollowingHUDClient client)
    {
        LinkedListNode<FollowingHUDElement> node;
        if (!this.clientToElementMap.TryGetValue(client, out node))
        {
            // problem
            return false;
        }

        this.RemoveClient(client, node);

        return true;
    }

    void RemoveClient(IFollowingHUDClient client, LinkedListNode<FollowingHUDElement> node)
    {
        this.followElements.Remove(node);
        this.clientToElementMap.Remove(client);
    }

    /// <summary>
    /// Unlike StopFollowing, this also notifies the client that its follow was dropped.
    /// </summary>
    void ForceRemoveClient(IFollowingHUDClient client, LinkedListNode<FollowingHUDElement> node)
    {
        // This should hardly ever happen. It is more of a fail safe than another way
        Logging.LogError("Forcefully removing client from KrakenHUDController");
        this.RemoveClient(client, node);
        client.ForceStopFollowing();
    }

    public void UpdateFollowers()
    {
        if (this.camera != null)
        {
            // Iterate over elements
            // Update/Unload as needed
            {
                LinkedListNode<FollowingHUDElement> node = this.followElements.First;
                LinkedListNode<FollowingHUDElement> next;

                while (node != null)
                {
                    // Next is read first because ForceRemoveClient may unlink the current node.
                    next = node.Next;
                    FollowingHUDElement element = node.Value;
                    // A destroyed Unity target compares equal to null, so its element is dropped
                    // and its client notified.
                    if (element.TargetTransform != null)
                    {
                        element.Update(this.camera, this.canvas, this.globalHUDScale);
                    }
                    else
                    {
                        IFollowingHUDClient client = element.Client;
                        this.ForceRemoveClient(client, node);
                    }
                    node = next;
                }
            }

            // copy to reusable collection
            int count = this.followElements.Count;
            // The count was taken after pruning, so removed elements are not ordered.
            this.sortList.Clear();
            this.sortList.AddRange(this.followElements);

            // sort list based on depth
            this.sortList.Sort(this.comparer);
            // Set the hierarchy ordering of the hud elements
            for (int i = 0; i < count; i += 1)
            {
                FollowingHUDElement element = this.sortList[i];
                element.OrderInHierarchy(i);
            }
        }
    }
}
