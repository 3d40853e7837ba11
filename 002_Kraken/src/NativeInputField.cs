using TMPro;

/// <summary>
/// Text field typed through the device's own keyboard: a TextMeshPro input field whose text the
/// native keyboard fills; selecting and activating it brings the keyboard up.
/// </summary>
public class NativeInputField : TMP_InputField
{
}
