using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Table row of one march: owner, what it does and its target, with a details part (troops) that
/// the row's toggle expands or collapses. Expansion is kept by the parent when it is an
/// ITableViewExpansionStateDelegate, so it survives cell reuse.
/// </summary>
public class TableViewMarchItemController : TableViewCell
{
    public TMPro.TMP_Text ownerText;
    public TMPro.TMP_Text actionText;
    public TMPro.TMP_Text targetText;
    public GameObject detailedContentContainer;
    public LayoutElement layoutElement;
    public Button speedupButton;

    public March march { get; private set; }
    public int row { get; private set; }
    public bool expanded { get; private set; }

    private TableViewMarchItemControllerParentBaseController parent;
    private bool animating;

    public void Setup(March march, TableViewMarchItemControllerParentBaseController parent, int row, bool expanded)
    {
        this.march = march;
        this.parent = parent;
        this.row = row;
        this.expanded = expanded;

        if (ownerText != null)
        {
            ownerText.text = march.ownerUsername;
        }
        if (actionText != null)
        {
            actionText.text = march.action;
        }
        if (targetText != null)
        {
            targetText.text = march.displayTargetName;
        }
        if (speedupButton != null)
        {
            speedupButton.gameObject.SetActive(march.speedable);
        }
        if (detailedContentContainer != null)
        {
            detailedContentContainer.SetActive(expanded);
        }
    }

    /// <summary>
    /// True while the row is changing its height; the parent waits before reloading the table.
    /// </summary>
    public bool IsAnimating()
    {
        return animating;
    }

    public void OnToggleExpandClicked()
    {
        expanded = !expanded;
        if (detailedContentContainer != null)
        {
            detailedContentContainer.SetActive(expanded);
        }
        ITableViewExpansionStateDelegate expansionDelegate = parent as ITableViewExpansionStateDelegate;
        if (expansionDelegate != null)
        {
            expansionDelegate.SetExpanded(row, expanded);
            TableView tableView = expansionDelegate.GetTableView();
            if (tableView != null)
            {
                tableView.ReloadData();
            }
        }
    }

    public void OnSpeedupClicked()
    {
        if (parent != null && march != null)
        {
            parent.SpeedupMarch(march);
        }
    }

    public override void Clean()
    {
        base.Clean();
        march = null;
        parent = null;
        animating = false;
    }
}
