/*
 * Holds a RewardDisplayOrder reference on a scene object for other code.
 */
using UnityEngine;

public class ScriptableObjectContainer : MonoBehaviour
{
    public RewardDisplayOrder rewardDisplayOrder;
}
