using UnityEngine;

/// <summary>
/// The realm map's touch input, as CityInputController is the city's: a tap on a site is the
/// site's own click (its realm menu), a tap on a march the march's, a tap on an empty tile opens
/// that tile's realm menu; back closes the top screen.
/// </summary>
public class RealmInputController : KrakenInputController
{
	public RealmCameraController realmCamera;

	protected override void OnTap(Vector3 downPosition)
	{
		RealmCoordinate tapped = RealmCameraController.PositionToCoordinate(realmCamera.ScreenToRealmPosition(downPosition));
		RealmController realm = SingletonBehaviour<RealmController>.Instance;
		Site site = Singleton<RealmStore>.Instance.GetSiteAt(tapped.x, tapped.y);
		SiteController siteController = site != null ? realm.GetSiteController(site.key) : null;
		if (siteController != null && siteController.OnClick())
		{
			return;
		}
		foreach (MarchController marchController in realm.marchControllers.Values)
		{
			if (marchController != null && marchController.march != null && marchController.march.CurrentCoordinate == tapped && marchController.OnClick())
			{
				return;
			}
		}
		RealmLayoutTileController tile = realm.layoutController.GetTileController(tapped.x, tapped.y);
		if (tile != null)
		{
			KrakenScreenController.Instance.ShowRealmMenu(tile);
		}
	}
}
