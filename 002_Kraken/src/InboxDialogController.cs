/*
 * Shows the user's mailbox as a table sorted newest first, with an empty-state view when there is
 * no mail and a trash toggle that switches every row into delete mode. The dialog acts as the
 * table's data source. It rebuilds its row list from the mail store when shown, and again whenever
 * the store reports a change until the dialog is hidden. The table has one row more than the mail
 * count, and that last row is a blank spacer of fixed height.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using JALMELIO.Extension;
using JALMELIO.Observation;
using JALMELIO.Utility;
using Tacticsoft;

public class InboxDialogController : KrakenDialogController, ITableViewDataSource
{
    #region Exposed to Inspector

    #pragma warning disable 0649 // warning CS0649: Field `*' is never assigned to, and will always have its default value `*'

    public InboxDialogItemController itemController;
    public TableView tableView;
    public GameObject emptyView;

    public Toggle trashToggle;
    public Image trashIcon;

    #pragma warning restore 0649

    #endregion Exposed to Inspector

    #region Fields

    /// <summary>
    /// Static, so all instances share one list; OnMailsUpdate clears and refills it each time.
    /// </summary>
    static List<Mail> mails = new List<Mail>();

    /// <summary>
    /// Height of the blank spacer row after the last mail.
    /// </summary>
    static float TABLE_FOOTER_HEIGHT = 76;

    #endregion Fields

    #region BaseBehaviour

    protected override void Awake()
    {
        base.Awake();

        // The table asks this dialog for its row count, row heights and cells.
        tableView.dataSource = this;
    }

    #endregion BaseBehaviour

    #region BaseDialogController

    public override void Setup(params object[] args)
    {
        tableView.scrollY = 0;
    }

    public override void OnShow()
    {
        // Every show starts out of delete mode.
        trashToggle.isOn = false;

        // Fills the list once before subscribing, so the table is correct even if the store never
        // changes while shown.
        OnMailsUpdate();

        Singleton<MailStore>.Instance.mails.Observe(OnMailsUpdate);

        base.OnShow();
    }

    public override void OnHide()
    {
        Singleton<MailStore>.Instance.mails.RemoveObservation(OnMailsUpdate);

        base.OnHide();
    }

    #endregion BaseDialogController

    #region Observers

    public void OnMailsUpdate()
    {
        mails.Clear();
        mails.AddRange(Singleton<MailStore>.Instance.mails.Values);

        // simple sort by desc timestamp
        mails.Sort((m1, m2) => { return m2.timestamp.CompareTo(m1.timestamp); });
        
        // With no mail the table is hidden and not reloaded, and the empty view shows instead.
        if (mails.Count > 0)
        {
            tableView.ReloadData();
            tableView.gameObject.SetActive(true);
            emptyView.SetActive(false);
        }
        else
        {
            tableView.gameObject.SetActive(false);
            emptyView.SetActive(true);
        }
    }

    #endregion Observers

    #region ITableViewDataSource

    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        // The extra row is the footer spacer.
        return mails.Count + 1;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        if (row < mails.Count)
        {
            // Every mail row uses the template's height.
            return (itemController.transform as RectTransform).rect.height;
        }

        return TABLE_FOOTER_HEIGHT;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        if (row < mails.Count)
        {
            InboxDialogItemController cell = tableView.GetReusableCell(itemController.reuseIdentifier) as InboxDialogItemController;

            if (cell == null)
            {
                cell = GameObject.Instantiate<InboxDialogItemController>(itemController);
                cell.name = "InboxDialogItem";
            }

            cell.Setup(this, mails[row]);

            return cell;
        }
        else
        {
            // Footer rows use a bare TableViewCell that is made on first need and reused under the
            // "EmptyItem" id.
            TableViewCell cell = tableView.GetReusableCell("EmptyItem");

            if (cell == null)
            {
                GameObject emptyObject = new GameObject("EmptyItem");
                cell = emptyObject.AddComponent<TableViewCell>();
                cell.cellReuseIdentifier = "EmptyItem";
            }

            return cell;
        }
    }

    #endregion ITableViewDataSource

    #region Callbacks

    public void OnTrashButtonClicked(bool enabled)
    {
        UIAssetContainer uiAssetContainer = AssetContainerController.Instance.uiAsset;

        trashIcon.sprite = enabled ? uiAssetContainer.misc.trashIconOn : uiAssetContainer.misc.trashIconOff;

        // Reloading makes each row run Setup again, which reads the toggle to switch between view
        // and delete controls.
        tableView.ReloadData();
    }

    public void OnComposeButtonClicked()
    {
        KrakenScreenController.Instance.ShowModal<InboxComposeModalController>();
    }

    #endregion Callbacks
}
