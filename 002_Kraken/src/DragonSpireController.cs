/*
 * Building controller that only adds a hero-healing activity state name.
 */
using UnityEngine;

public class DragonSpireController : BuildingController
{
	public const string ACTIVITY_STATE_HERO_HEALING = "hero_healing";

}
