/*
 * Dialog for jumping to map coordinates. Setup shows the given x and y as placeholder text and
 * empties both fields. The search button parses each field, using its placeholder when it is
 * empty, then navigates to the realm. In the navigation callback it hides this dialog and centers
 * the realm camera on the point.
 */
using JALMELIO.Utility;
using UnityEngine;
using UnityEngine.UI;

public class CoordinateDialogController : KrakenDialogController
{
    [SerializeField] public InputField xInput;
    [SerializeField] public InputField yInput;

    public override void Setup(params object[] args)
    {
        // With fewer than two arguments it only logs an error; extra arguments are ignored, and
        // the first two must be boxed ints or the casts throw.
        if (args.Length <= 1)
        {
            Logging.LogError("{0}: 2 parameters expected [(int) x, (int) y], got {1}", Logging.GetLogPrefix(this), args.Length);
        }
        else
        {
            var x = (int)args[0];
            var y = (int)args[1];
            SetTextToPlaceholder(xInput, x.ToString());
            SetTextToPlaceholder(yInput, y.ToString());
        }
    }

    void SetTextToPlaceholder(InputField input, string value)
    {
        (input.placeholder as Text).text = value;
        // Clearing the text makes the placeholder visible and lets ParseInput fall back to it.
        input.text = string.Empty;
    }

    public void OnXEndEdit(string val)
    {
    }

    public void OnYEndEdit(string val)
    {
    }

    public void OnSearchButtonClicked()
    {
        var x = ParseInput(xInput);
        var y = ParseInput(yInput);

        // x and y are parsed before navigating and captured by the callback, so later edits to the
        // fields do not change the target.
        SingletonBehaviour<NavigationController>.Instance.NavigateToRealm(null, () => 
            {
                KrakenScreenController.Instance.HideDialog<CoordinateDialogController>();
                SingletonBehaviour<NavigationController>.Instance.realmCameraController.CenterAt(x, y);
            });
    }

    int ParseInput(InputField input)
    {
        var str = input.text;
        if (string.IsNullOrEmpty(str))
        {
            // fallback to placeholder
            str = (input.placeholder as Text).text;
        }

        // int.Parse throws a FormatException on non-numeric text, and the search never starts.
        return int.Parse(str);
    }
}
