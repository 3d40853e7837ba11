using System.Collections.Generic;
using UnityEngine;

namespace JALMELIO.UI
{
    /// <summary>
    /// Turns raw input into the screen's gestures: a press, a tap, a swipe and its release, and the
    /// back key. Input goes through a list of handlers each frame (the subclass runs them from its
    /// Update); a handler reports whether it used the input, and later handlers see that. While
    /// inputBlocked is set the gestures are not acted on, though the back key still reaches OnBack
    /// with the flag.
    /// </summary>
    public abstract class BaseInputController : MonoBehaviour
    {
        public interface IInputHandler
        {
            /// <summary>
            /// Handles this frame's input; returns true when the input was used.
            /// </summary>
            bool ProcessInput(BaseInputController controller, bool alreadyConsumed, bool inputBlocked);
        }

        /// <summary>
        /// Screen distance, in pixels, past which a press becomes a swipe.
        /// </summary>
        public float swipeThreshold = 10f;

        public bool inputBlocked;

        protected readonly List<IInputHandler> inputHandlers = new List<IInputHandler>();

        /// <summary>
        /// The camera that draws the UI, used to tell UI presses from world presses.
        /// </summary>
        public virtual Camera UICamera
        {
            get { return Camera.main; }
        }

        protected virtual void Awake()
        {
            inputHandlers.Add(new BackKeyHandler());
            inputHandlers.Add(new PointerHandler());
        }

        #region Gestures

        protected virtual void OnTouchDown(Vector3 downPosition)
        {
        }

        protected virtual void OnTap(Vector3 downPosition)
        {
        }

        protected virtual void OnSwipe(Vector3 fromPosition, Vector3 toPosition)
        {
        }

        protected virtual void OnSwipeRelease(Vector3 finalPosition)
        {
        }

        /// <summary>
        /// The back key was pressed; a blocked screen only reports whether it would go back.
        /// </summary>
        protected virtual void OnBack(bool inputBlocked)
        {
        }

        #endregion

        #region Handlers

        /// <summary>
        /// The back key (Escape, Android's back button).
        /// </summary>
        private class BackKeyHandler : IInputHandler
        {
            private bool wasDown;

            public bool ProcessInput(BaseInputController controller, bool alreadyConsumed, bool inputBlocked)
            {
                bool down = Input.GetKey(KeyCode.Escape);
                bool pressed = down && !wasDown;
                wasDown = down;
                if (!pressed || alreadyConsumed)
                {
                    return false;
                }
                controller.OnBack(inputBlocked);
                return true;
            }
        }

        /// <summary>
        /// The first mouse button or touch: press, then a tap on release, or a swipe once the
        /// pointer has moved past the threshold.
        /// </summary>
        private class PointerHandler : IInputHandler
        {
            private bool pressing;
            private bool swiping;
            private Vector3 downPosition;
            private Vector3 lastPosition;

            public bool ProcessInput(BaseInputController controller, bool alreadyConsumed, bool inputBlocked)
            {
                Vector3 position = Input.mousePosition;
                if (Input.GetMouseButtonDown(0))
                {
                    if (alreadyConsumed || inputBlocked)
                    {
                        pressing = false;
                        return false;
                    }
                    pressing = true;
                    swiping = false;
                    downPosition = position;
                    lastPosition = position;
                    controller.OnTouchDown(position);
                    return true;
                }
                if (!pressing)
                {
                    return false;
                }
                if (inputBlocked)
                {
                    pressing = false;
                    swiping = false;
                    return false;
                }

                if (Input.GetMouseButton(0))
                {
                    if (!swiping && (position - downPosition).magnitude > controller.swipeThreshold)
                    {
                        swiping = true;
                    }
                    if (swiping && position != lastPosition)
                    {
                        controller.OnSwipe(lastPosition, position);
                    }
                    lastPosition = position;
                    return true;
                }

                // Released.
                pressing = false;
                if (swiping)
                {
                    swiping = false;
                    controller.OnSwipeRelease(position);
                }
                else
                {
                    controller.OnTap(downPosition);
                }
                return true;
            }
        }

        #endregion
    }
}
