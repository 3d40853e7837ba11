/*
 * Sorts asset bundle names into persistent, conditional or normal using three serialized name
 * lists, with exact matches checked before prefix matches; the base class only forwards matching
 * to AssetBundleUtility, and every public query works out the class again.
 */
using System;
using UnityEngine;
using JALMELIO.Utility;

[System.Serializable]
public class BundleMatchingContainer : ScriptableObject {
    //----------------------------------------------------------------------
    protected bool IsPrefix(string bundleString){
        return AssetBundleUtility.IsPrefix(bundleString);
    }

    //----------------------------------------------------------------------
    protected string GetPrefix(string bundleString){
        return AssetBundleUtility.GetPrefix(bundleString);
    }

    //----------------------------------------------------------------------
    protected int GetExactMatchingIndex(string[] bundleList, string bundleName){
        // A negative index means no match, so callers test for >= 0.
        return AssetBundleUtility.GetExactMatchingIndex(bundleList, bundleName, null);
    }

    //----------------------------------------------------------------------
    protected int GetPrefixMatchingIndex(string[] bundleList, string bundleName){
        return AssetBundleUtility.GetPrefixMatchingIndex(bundleList, bundleName, null);
    }
}

[System.Serializable]
public class BundlePersistencyContainer : BundleMatchingContainer {
    /// <summary>
    /// Unknown marks a name that neither exact nor prefix matching finds in any list.
    /// </summary>
    enum Persistency {
        Unknown,
        Persistent,
        Conditional,
        Normal
    }

    //----------------------------------------------------------------------
    public string[] persistentBundles;
    public string[] conditionalBundles;
    public string[] normalBundles;
    
    //----------------------------------------------------------------------
    private Persistency GetPersistency(string bundleName){
        if (GetExactMatchingIndex(persistentBundles, bundleName) >= 0){
            return Persistency.Persistent;
        } else if (GetExactMatchingIndex(conditionalBundles, bundleName) >= 0){
            return Persistency.Conditional;
        } else if (GetExactMatchingIndex(normalBundles, bundleName) >= 0){
            return Persistency.Normal;
        } else if (GetPrefixMatchingIndex(persistentBundles, bundleName) >= 0){
            return Persistency.Persistent;
        } else if (GetPrefixMatchingIndex(conditionalBundles, bundleName) >= 0){
            return Persistency.Conditional;
        } else if (GetPrefixMatchingIndex(normalBundles, bundleName) >= 0){
            return Persistency.Normal;
        } else {
            return Persistency.Unknown;
        }
    }

    //----------------------------------------------------------------------
    public bool IsPersistent(string bundleName){
        return GetPersistency(bundleName) == Persistency.Persistent;
    }
    
    //----------------------------------------------------------------------
    public bool IsConditional(string bundleName){
        return GetPersistency(bundleName) == Persistency.Conditional;
    }

    //----------------------------------------------------------------------
    public bool IsNormal(string bundleName){
        // Names found in no list count as normal, so this is true for any name that is neither
        // persistent nor conditional.
        var persistency = GetPersistency(bundleName);
        return persistency == Persistency.Normal || persistency == Persistency.Unknown;
    }
    
    //----------------------------------------------------------------------
    public void LogBundlePersistency(){
        // Each list is printed under its own heading with one entry per line.
        Logging.Log("BundlePersistencyContainer : Persistent Bundles: \n{0}", string.Join("\n", persistentBundles));
        Logging.Log("BundlePersistencyContainer : Conditional Bundles: \n{0}", string.Join("\n", conditionalBundles));
        Logging.Log("BundlePersistencyContainer : Normal Bundles: \n{0}", string.Join("\n", normalBundles));
    }
}
