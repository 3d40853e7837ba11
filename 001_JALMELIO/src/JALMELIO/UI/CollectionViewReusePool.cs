using UnityEngine;

namespace JALMELIO.UI
{
    /// <summary>
    /// A pool of collection view items under a reuse name.
    /// </summary>
    public class CollectionViewReusePool : MonoBehaviour
    {
        public string reuseName;
        public ObjectPool objectPool;
    }
}
