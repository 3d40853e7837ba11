/*
 * Generic title-and-message dialog: Setup needs exactly two arguments and writes their ToString
 * values into the title and body, otherwise it only logs an error.
 */
using UnityEngine.UI;
using JALMELIO.Utility;

public class DialogController : KrakenDialogController
{
	public Text titleText;
	public Text dialogText;

	public override void Setup(params object[] args)
	{
		if (args.Length != 2)
		{
			Logging.LogError("{0}: 2 parameters expected [(string) title, (string) message], got {1}", Logging.GetLogPrefix(this), args.Length);
		}
		else
		{
			titleText.text = args[0].ToString();
			dialogText.text = args[1].ToString();
		}
	}
}
