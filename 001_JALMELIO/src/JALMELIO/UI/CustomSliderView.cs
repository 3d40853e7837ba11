/*
 * Wraps a Unity Slider as a whole-number amount picker that also has minus and plus buttons.
 * SetActionSource must be called before the view reacts to value changes, because it is what
 * forces whole numbers and subscribes OnValueChanged to the slider. From then on, any value
 * change, whether from a drag, a button or currentValue, goes through OnValueChanged.
 * OnValueChanged refreshes the buttons and text and then reports the value. The min, max and
 * interactable setters call Refresh directly, since they do not change the value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALMELIO.UI
{
    /// <summary>
    /// Amount picker: a whole-number slider between minValue and maxValue with minus and plus
    /// buttons (the plus button stops at increaseButtonCap) and an optional text of the value.
    /// Every change is reported to the action source.
    /// </summary>
    public class CustomSliderView : MonoBehaviour
    {
        public Slider slider;
        public Button decreaseButton;
        public Button increaseButton;
        public TMPro.TMP_Text valueText;

        /// <summary>
        /// The plus button does not go above this; below zero means no cap but maxValue.
        /// </summary>
        public float increaseButtonCap = -1f;

        private ISliderMenuActionSource actionSource;
        private bool interactable = true;
        /// <summary>
        /// Ensures the value listener is added only once, however often SetActionSource is called.
        /// </summary>
        private bool listening;

        public float minValue
        {
            get { return slider.minValue; }
            set
            {
                slider.minValue = value;
                Refresh();
            }
        }

        public float maxValue
        {
            get { return slider.maxValue; }
            set
            {
                slider.maxValue = value;
                Refresh();
            }
        }

        public float currentValue
        {
            get { return slider.value; }
            // The slider clamps the value to its range and fires onValueChanged only when the
            // value actually changes, so the buttons, text and action source update through that
            // callback.
            set { slider.value = value; }
        }

        public bool sliderInteractable
        {
            get { return interactable; }
            set
            {
                interactable = value;
                Refresh();
            }
        }

        public void SetActionSource(ISliderMenuActionSource actionSource)
        {
            this.actionSource = actionSource;
            if (!listening)
            {
                // Rounding the slider to whole numbers keeps drag values in step with the button
                // steps of 1.
                slider.wholeNumbers = true;
                slider.onValueChanged.AddListener(OnValueChanged);
                listening = true;
            }
            Refresh();
        }

        public void OnDecreaseClicked()
        {
            if (interactable && currentValue > minValue)
            {
                currentValue = currentValue - 1f;
            }
        }

        public void OnIncreaseClicked()
        {
            // Example: a cap of 5 and a max of 10 give 5, so at a value of 5 the plus button does
            // nothing. A cap of -1 and a max of 10 give 10.
            float cap = increaseButtonCap >= 0f ? Mathf.Min(increaseButtonCap, maxValue) : maxValue;
            if (interactable && currentValue < cap)
            {
                currentValue = currentValue + 1f;
            }
        }

        private void OnValueChanged(float value)
        {
            // Refresh runs first, so the buttons and text already match the new value when the
            // action source is called.
            Refresh();
            if (actionSource != null)
            {
                actionSource.OnSliderValueChanged(value);
            }
        }

        private void Refresh()
        {
            if (slider == null)
            {
                return;
            }
            slider.interactable = interactable;
            if (decreaseButton != null)
            {
                decreaseButton.interactable = interactable && slider.value > slider.minValue;
            }
            if (increaseButton != null)
            {
                float cap = increaseButtonCap >= 0f ? Mathf.Min(increaseButtonCap, slider.maxValue) : slider.maxValue;
                increaseButton.interactable = interactable && slider.value < cap;
            }
            if (valueText != null)
            {
                // The cast to long drops any fraction, so 7.6 would show as 7.
                valueText.text = ((long)slider.value).ToString();
            }
        }
    }
}
