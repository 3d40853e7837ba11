/*
 * Clears the asset store queries owned by this component when the component is destroyed.
 */
using UnityEngine;

public class ActorReferenceHolder : MonoBehaviour
{
	void OnDestroy () 
    {
        AssetStore.Instance.ClearQueriedAssets(this);
	}
}
