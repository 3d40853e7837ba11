/*
 * Turns a loading stage and its AsyncOperation into one 0–1 progress value, with bundle loading
 * filling the first half and asset loading the second.
 */
using UnityEngine;

public class LoadingStatus
{
    public AsyncOperation request;
    public LoadingState state = LoadingState.None;
    
    public float GetNormalizedProgress()
    {
        switch (state)
        {
            case LoadingState.None:
            case LoadingState.Downloading:
                {
                    return 0;
                }
            // At progress 0.6, bundle loading reports 0.3 and asset loading 0.8; a null request
            // counts as zero.
            case LoadingState.LoadingBundle:
                {
                    return request != null ? request.progress * 0.5f : 0;
                }
            case LoadingState.LoadingAsset:
                {
                    return 0.5f + ((request != null) ? request.progress * 0.5f : 0);
                }
            case LoadingState.Done:
            // break intentionally omitted.
            default:
                {
                    return 1;
                }
        }
    }
}
