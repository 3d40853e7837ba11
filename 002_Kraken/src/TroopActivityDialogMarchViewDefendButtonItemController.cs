/*
 * Table cell with a defend button whose click is forwarded to the dialog given to Setup, so Setup
 * has to run before any click.
 */
using UnityEngine;
using UnityEngine.UI;

public class TroopActivityDialogMarchViewDefendButtonItemController : Tacticsoft.TableViewCell
{
    public ButtonStyleController defendButton;
    private TroopActivityRallyInfoDialogController parent;

    public void Setup(TroopActivityRallyInfoDialogController parent) {
        this.parent = parent;
    }

    public void OnDefendButtonClicked() {
        parent.OnDefendClicked();
    }
}
