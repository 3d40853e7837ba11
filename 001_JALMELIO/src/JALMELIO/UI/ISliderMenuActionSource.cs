namespace JALMELIO.UI
{
    /// <summary>
    /// Told by a CustomSliderView each time its value changes.
    /// </summary>
    public interface ISliderMenuActionSource
    {
        void OnSliderValueChanged(float value);
    }
}
