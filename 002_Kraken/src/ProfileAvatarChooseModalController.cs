/*
 * Lets the player pick an avatar from the free or owned avatar items. OnShow copies the current
 * avatar id and starts observing the user's items. Each items update rebuilds and sorts the local
 * list and refreshes the collection view, which pulls cells through the data-source methods.
 * Selecting a cell only changes the local id. The server is called only on Done, and only if the
 * id differs from the current one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;
using JALMELIO.UI;
using JALMELIO.Utility;
using JALMELIO.Observation;
using Newtonsoft.Json.Linq;


public class ProfileAvatarChooseModalController : KrakenModalController, ICollectionViewDataSource {
	public CollectionView avatarCollectionView;

	/// <summary>
	/// This local id starts from the user's current avatar on each show and is sent only when it
	/// has changed.
	/// </summary>
	int selectedAvatarId;

	List<AvatarCounterUnit> avatarItems = new List<AvatarCounterUnit>(); // local version of avatar units from itemstore

	ItemStore itemStore {
		get {
			return Singleton<ItemStore>.Instance;
		}
	}

	protected override void Awake () {
		base.Awake ();
		// The data source is set once in Awake, so the collection view can query this controller
		// before the first show.
		avatarCollectionView.SetDataSource(this);
	}

	public override void OnShow () {
		base.OnShow();
		selectedAvatarId = UserStore.Instance.gameUser.avatarId;
		Singleton<ItemStore>.Instance.userItems.Observe(OnUserItemsUpdate);
		OnUserItemsUpdate();
	}

	public override void OnHide () {
		base.OnHide ();
		Singleton<ItemStore>.Instance.userItems.RemoveObservation(OnUserItemsUpdate);
	}

	private void OnUserItemsUpdate() {
		avatarItems.Clear();
		avatarItems.AddRange(		//because Itemstore's GetItemsOfType return IEnum. not list
			itemStore.GetItemsOfType<AvatarCounterUnit>(CounterUnitType.Avatar, 
				unit => unit.free || itemStore.GetOwnedCount(unit.id) > 0));
		// Avatars are sorted ascending by sortType so that the grid order is stable across
		// updates.
		avatarItems.Sort((x, y) => x.sortType.CompareTo(y.sortType));
		avatarCollectionView.OnDataSetChanged();
	}
		
	public void OnDoneButtonClick() {
		
		if (selectedAvatarId != UserStore.Instance.gameUser.avatarId) {
			ActivityIndicatorController.StartActivityIndicator(gameObject);
			// An activity indicator covers the modal until the server confirms. The modal closes
			// only on success, and the default failure callback handles errors.
			UserManager.SelectAvatar(1, selectedAvatarId, (JObject data) => {
				ActivityIndicatorController.StopActivityIndicator(gameObject);
				OnBack();
			}, KrakenUtility.GetDefaultFailureCallback(gameObject));
		} else {
			OnBack();
		}
	}
		
#region collection view methods
	public int GetItemCount() {
		return avatarItems.Count;
	}

	public string GetReuseIdentifier(int index) {
		return "ProfileAvatarItem";   
	}

	/// <summary>
	/// Every cell uses one reuse identifier. Each cell is re-set up with its selection state, so
	/// refreshing the data set moves the highlight.
	/// </summary>
	public BasePoolableObject GetItemAt(int index) {
		var reuseIdentifier = GetReuseIdentifier(index);
		ProfileAvatarItemController uic = avatarCollectionView.GetItemInstance(index, reuseIdentifier).GetComponent<ProfileAvatarItemController>();
		if (uic != null) {
			AvatarCounterUnit item = avatarItems[index];
			bool selected = selectedAvatarId == item.id;
			uic.Setup(item, selected);
		} else {
			Logging.LogError("{0}: grid view returned null item for reuseIdentifier {1}", Logging.GetLogPrefix(this), reuseIdentifier);
		}
		return uic.poolableComponent;
	}

	/// <summary>
	/// The whole data set is refreshed so that the old cell loses its highlight and the new one
	/// gains it.
	/// </summary>
	public void OnItemSelected (int index) {
		selectedAvatarId = avatarItems[index].id;
		avatarCollectionView.OnDataSetChanged ();
	}
#endregion
}
