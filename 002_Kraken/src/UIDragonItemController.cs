/*
 * Shows the dragon assigned to a UI slot. Setting userHero loads the dragon's UI asset when its
 * displayed asset changes, slides it from transitionOffset into place, and slides it back and
 * destroys it when it is removed or replaced. An away hero shows a sign instead when one is
 * configured. A new entrance stays paused until the old exit finishes, and the shadow follows the
 * present dragon.
 */
using DG.Tweening;
using UnityEngine;

public class UIDragonItemController : MonoBehaviour
{
	public SpriteRenderer shadow;

	public ShadowSpriteController shadowController;

	public MeshRenderer signMeshRenderer;

	public GameObject signFxPrefab;

	public float transitionSpeed = 2.5f;

	public Vector3 transitionOffset = new Vector3(0f, 1.5f, 0f);

	private UIDragonController controller;

	private Tween exitTween;

	private Tween entranceTween;

	private UserHero _userHero;

	public bool available => userHero == null;

	public UserHero userHero
	{
		get
		{
			return _userHero;
		}
		set
		{
			UserHero fromUserHero = _userHero;
			_userHero = value;
			// Every assignment, even of the same hero, runs the update.
			OnDragonUpdated(fromUserHero, value);
		}
	}

	private bool hasSign => signFxPrefab != null && signMeshRenderer != null;

	private void OnDragonUpdated(UserHero fromUserHero, UserHero toUserHero)
	{
		if (toUserHero == null)
		{
			AnimateExit();
		}
		else if (fromUserHero == null || fromUserHero.HeroRank.displayedAsset.CompareTo(toUserHero.HeroRank.displayedAsset) != 0)
		{
			// A different displayed asset means the old dragon leaves and a new one is loaded; its
			// entrance starts once loading completes.
			AnimateExit();
			AssetStore.Instance.GetManagedAssetAsync<UIDragonController>(AssetStore.GetAssetName(AssetChannel.Dragon, toUserHero.HeroRank.displayedAsset, "UI"), OnDragonAssetLoaded);
		}
		else if (controller != null)
		{
			// The same asset is already loaded, so only the away state is re-evaluated, choosing
			// between dragon and sign.
			AnimateEntrance(toUserHero.IsAway());
		}
		else
		{
			AssetStore.Instance.GetManagedAssetAsync<UIDragonController>(AssetStore.GetAssetName(AssetChannel.Dragon, toUserHero.HeroRank.displayedAsset, "UI"), OnDragonAssetLoaded);
		}
	}

	private void AnimateEntrance(bool isAway)
	{
		if (isAway && hasSign)
		{
			AnimateDragonExit();
			SetSignVisibility(visible: true);
		}
		else
		{
			AnimateDragonEntrance();
			SetSignVisibility(visible: false);
		}
	}

	private void AnimateExit()
	{
		AnimateDragonExit();
		SetSignVisibility(visible: false);
	}

	private void AnimateDragonEntrance()
	{
		if (controller != null)
		{
			// Duration is distance over speed: with offset height 1.5 and speed 2.5 the move takes
			// 0.6 seconds.
			Tween tween = controller.transform.DOLocalMove(Vector3.zero, transitionOffset.y / transitionSpeed).SetEase(Ease.OutSine);
			if (hasSign && signMeshRenderer.enabled)
			{
				// This check runs before SetSignVisibility hides the sign, so a dragon that
				// replaces a visible sign starts 0.5 seconds later.
				tween.SetDelay(0.5f);
			}
			tween.OnKill(delegate
			{
				if (tween == entranceTween)
				{
					entranceTween = null;
				}
			});
			entranceTween = tween;
			if (exitTween != null)
			{
				// The exit's kill callback resumes this paused entrance.
				tween.Pause();
			}
			ShowShadow();
		}
	}

	private void AnimateDragonExit()
	{
		// Killing a pending entrance clears entranceTween, so this exit's kill callback then hides
		// the shadow instead of resuming it.
		if (entranceTween != null)
		{
			entranceTween.Kill();
		}
		if (controller != null)
		{
			Tween tween = controller.transform.DOLocalMove(transitionOffset, transitionOffset.y / transitionSpeed).SetEase(Ease.InSine);
			// Captured now because controller may point to a newly loaded dragon before this tween
			// ends.
			GameObject dragon = controller.gameObject;
			tween.OnKill(delegate
			{
				if (tween == exitTween)
				{
					exitTween = null;
				}
				if (entranceTween != null)
				{
					entranceTween.Play();
				}
				else
				{
					HideShadow();
				}
				Object.Destroy(dragon);
			});
			exitTween = tween;
		}
	}

	public void OnDragonAssetLoaded(UIDragonController dragon)
	{
		if (dragon != null)
		{
			// The hero was cleared while the asset loaded, so the loaded dragon is discarded.
			if (_userHero == null)
			{
				Object.Destroy(dragon.gameObject);
				return;
			}
			controller = dragon;
			Transform transform = dragon.transform;
			transform.SetParent(base.transform);
			transform.localScale = Vector3.one;
			transform.localRotation = Quaternion.Euler(0f, Random.Range(-15f, 15f), 0f);
			transform.localPosition = transitionOffset;
			AnimateEntrance(_userHero.IsAway());
		}
	}

	private void ShowShadow()
	{
		if (shadow != null)
		{
			shadow.enabled = true;
		}
		MeshRenderer componentInChildren = controller.GetComponentInChildren<MeshRenderer>();
		Transform alignmentTarget = ((componentInChildren != null) ? componentInChildren.transform : null);
		if (shadowController != null)
		{
			shadowController.TrackTargetMesh(controller.transform, alignmentTarget);
		}
	}

	private void HideShadow()
	{
		if (shadow != null)
		{
			shadow.enabled = false;
		}
		if (shadowController != null)
		{
			shadowController.StopTracking();
		}
	}

	private void SetSignVisibility(bool visible)
	{
		if (!hasSign)
		{
			return;
		}
		if (signMeshRenderer.enabled != visible)
		{
			// Stops any scale tween still running on the sign before switching it.
			signMeshRenderer.transform.DOKill();
			if (visible)
			{
				signMeshRenderer.enabled = true;
				signMeshRenderer.transform.localScale = Vector3.zero;
				// The sign pops in from zero scale after a one second delay.
				signMeshRenderer.transform.DOScale(new Vector3(0.175f, 0.175f, 0.175f), 0.5f).SetEase(Ease.OutElastic).SetDelay(1f);
			}
			else
			{
				signMeshRenderer.enabled = false;
				ParticleSystemWrapper.SpawnAndPlay(signFxPrefab, base.transform, signMeshRenderer, 0.5f);
			}
		}
	}

	private void HandleTweenCallback()
	{
		signMeshRenderer.enabled = false;
		ParticleSystemWrapper.SpawnAndPlay(signFxPrefab, base.transform, signMeshRenderer, 0f);
	}
}
