/*
 * Modal for changing one clan member's rank. Setup takes the member, their group info and their
 * power, reads the viewer's own role from GroupStore and the sorted roles from TechTreeStore, and
 * makes this modal the data source of the rank list. Tapping an unlocked rank updates selectedRole
 * and redraws the list. Save compares the selection with the member's current role and then either
 * asks to transfer ownership, sets the new role through GroupManager, shows an alert, or just
 * closes. Setup must run before the list is drawn, since GetItemCount reads roles.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Utility;
using JALMELIO.UI;

public class ClanMemberModalController : KrakenModalController, ICollectionViewDataSource {
    #region Inspector Variables
    public Image rankIcon;
    public TextMeshProUGUI username;
    public TextMeshProUGUI userPower;
    public CollectionView rankCollectionView;
    #endregion

    #region Controller Variables
    User user;
    GroupInfo groupInfo;
    ulong power;
    RoleStringContainer roleStrings;
    List<Role> roles;
    Role ownRole;
    Role selectedRole;

    List<ClanRankModalItemController> rankModalItems = new List<ClanRankModalItemController>();
    #endregion

    public override void Setup(params object[] args)
    {
        // A wrong argument count logs and returns, leaving every field as the previous Setup left
        // it.
        if(args.Length != 3)
        {
            Logging.LogError("{0}: 3 parameters expected [(User) user, (GroupInfo) groupInfo, (ulong) power], got {1}",
                             Logging.GetLogPrefix(this),
                             args.Length);
            return;
        }

        // The casts need exact types; args[2] must be a boxed ulong, since unboxing a boxed int as
        // ulong throws.
        user = (User) args[0];
        groupInfo = (GroupInfo) args[1];
        power = (ulong) args[2];

        rankCollectionView.SetDataSource(this);
        roleStrings = AssetStore.Instance.GetRolePermissionStrings(this);
        roles = TechTreeStore.Instance.GetSortedRoles();
        // The viewer's role comes from the currently loaded group, not from the member's
        // groupInfo.
        ownRole = GroupStore.Instance.groupInfo.val.role;
        // The selection starts at the member's current role, so saving without a change only
        // closes the modal.
        selectedRole = groupInfo.role;

        username.text = user.username;
        // "n0" gives digit grouping with no decimals, for example 1234567 becomes "1,234,567"
        // under an English culture.
        userPower.text = string.Format("{0:n0}", power);
        RoleInfo info = roleStrings.getRoleInfo((int)groupInfo.role);
        rankIcon.sprite = info.icon;
    }

    #region BaseKrakenModalController Methods Override
    public override void OnShow()
    {
        // The rank list is rebuilt with the current selection before the base show logic runs.
        rankCollectionView.OnDataSetChanged();
        base.OnShow();
    }

    /// <summary>
    /// Cleans the list and releases asset queries made with this modal as owner, such as the role
    /// strings from Setup.
    /// </summary>
    protected override void OnDisable()
    {
        rankCollectionView.Clean();
        AssetStore.Instance.ClearQueriedAssets(this);
    }
    #endregion

    #region Controller Methods
    public void OnSaveButtonClicked()
    {
        if(groupInfo.role != selectedRole) 
        {
            // An ownership transfer needs both an OWNER selection and an OWNER viewer, and goes
            // through a confirmation first. On success the store is updated only if the returned
            // group is the one loaded, and the modal then hides.
            if(selectedRole == Role.OWNER && ownRole == Role.OWNER)
            {
                KrakenScreenController.Instance.ShowConfirmationModal("Transfer clan ownership?", 
                                                                      "Are you sure you want to transfer the ownership of your clan?", 
                                                                      null,
                                                                      () => { 
                    GroupManager.ChangeGroupOwner(
                        groupInfo.groupId,
                        user.userId,
                        (data) =>
                        {
                            if (data.id == GroupStore.Instance.groupId)
                            {
                                GroupStore.Instance.HandleGroupUpdate(data);
                            }
                            KrakenScreenController.Instance.HideModal<ClanMemberModalController>();
                        },
                        KrakenUtility.GetDefaultFailureCallback(),
                        true
                    );
                });
            }
            else if(selectedRole > ownRole)
            {
                // Taken for any selection whose enum value is above the viewer's own role. On
                // success the member entry in GroupStore is updated and the modal hides.
                GroupManager.SetMemberRole(
                    groupInfo.groupId,
                    user.userId,
                    (int)selectedRole,
                    (data) => 
                    {
                        GroupStore.Instance.HandleUpdateMember(data);
                        KrakenScreenController.Instance.HideModal<ClanMemberModalController>();
                    }
                    , KrakenUtility.GetDefaultFailureCallback()
                    , true
                );
            }
            else
            {
                // Any other changed selection is refused with an alert, and the modal stays open.
                KrakenScreenController.Instance.ShowAlertModal("Ooops", "You can't promote this clan member to this rank.");
            }

        }
        else
        {
            KrakenScreenController.Instance.HideModal<ClanMemberModalController>();
        }
    }
    public void OnInfoButtonClicked()
    {
        // This modal is hidden before the permission dialog is shown.
        KrakenScreenController.Instance.HideModal<ClanMemberModalController>();
        KrakenScreenController.Instance.ShowDialog<ClanRankPermissionDialogController>();
    }
    #endregion

    #region ICollectionViewDataSource methods

    public int GetItemCount()
    {
        // One list item per role from TechTreeStore's sorted list.
        return roles.Count;
    }

    public string GetReuseIdentifier(int index)
    {
        return "ClanRankModalItem";
    }

    public BasePoolableObject GetItemAt(int index)
    {
        string identifier = GetReuseIdentifier(index);
        // Items come from the view's pool under a single reuse identifier, so every row uses the
        // same prefab type.
        ClanRankModalItemController rankModalItem = rankCollectionView.GetItemInstance(index, identifier).GetComponent<ClanRankModalItemController>();

        if(rankModalItem != null)
        {
            Role role = roles[index];
            RoleInfo roleInfo = roleStrings.getRoleInfo((int)role);

            bool isCurrentRole = role == groupInfo.role;
            bool isSelectedRole = role == selectedRole;
            // A row is locked when the viewer is not OWNER and its enum value is at or below the
            // viewer's role; OnItemSelected applies the same test.
            bool isLocked = ownRole != Role.OWNER && role <= ownRole;
            rankModalItem.Setup(role, roleInfo, isCurrentRole, isSelectedRole, isLocked);
        }
        else
        {
            Logging.LogError(
                "{0}: grid view returned null item for reuseIdentifier {1}", 
                 Logging.GetLogPrefix(this), 
                 identifier
            );
        }

        return rankModalItem.poolableComponent;
    }

    /// <summary>
    /// Taps on locked rows are ignored. Otherwise the whole list is redrawn so the selection
    /// highlight moves.
    /// </summary>
    public void OnItemSelected(int index)
    {
        if(ownRole != Role.OWNER && roles[index] <= ownRole)
        {
            return;
        }

        selectedRole = roles[index];
        rankCollectionView.OnDataSetChanged();
    }
    #endregion
}
