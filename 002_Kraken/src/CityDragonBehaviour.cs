/*
 * Base for PlayMaker actions on a dragon: it looks up the owner's CityDragonController and
 * transform on first access and caches them for subclasses to use in OnEnter.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public abstract class CityDragonBehaviour : FsmStateAction
{
    private CityDragonController controller;
    public CityDragonController Controller
    {
        get
        {
            if (controller == null)
            {
                controller = Owner.GetComponent<CityDragonController>();
            }
            return controller;
        }
    }

    private Transform goTransform;
    public Transform GOTransform
    {
        get
        {
            if (goTransform == null)
            {
                goTransform = Owner.transform;
            }
            return goTransform;
        }
    }
}
