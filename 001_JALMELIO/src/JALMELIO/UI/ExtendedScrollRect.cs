using UnityEngine;
using UnityEngine.UI;

namespace JALMELIO.UI
{
    /// <summary>
    /// Scroll view that scrolls only when its content is larger than its viewport, and that can
    /// bring a child into view at a chosen point of the viewport.
    /// </summary>
    public class ExtendedScrollRect : ScrollRect
    {
        /// <summary>
        /// The child last scrolled to with hiliteOnly, for the view to highlight.
        /// </summary>
        public RectTransform highlighted { get; private set; }

        /// <summary>
        /// Turns scrolling on for each direction only where the content overflows the viewport.
        /// </summary>
        public void UpdateScrollability()
        {
            RectTransform viewport = transform as RectTransform;
            if (content == null || viewport == null)
            {
                return;
            }
            vertical = content.rect.height > viewport.rect.height;
            horizontal = content.rect.width > viewport.rect.width;
        }

        /// <summary>
        /// Scrolls so that the target sits at the given normalised point of the viewport (0,0 the
        /// bottom left, 1,1 the top right). With hiliteOnly the target is only marked, and scrolled
        /// to when it is outside the view.
        /// </summary>
        public void ScrollTo(RectTransform target, Vector2 viewportPoint, bool hiliteOnly = false)
        {
            if (target == null || content == null)
            {
                return;
            }
            highlighted = hiliteOnly ? target : null;

            RectTransform viewport = transform as RectTransform;
            float viewportHeight = viewport != null ? viewport.rect.height : 0f;
            float viewportWidth = viewport != null ? viewport.rect.width : 0f;
            float scrollableHeight = content.rect.height - viewportHeight;
            float scrollableWidth = content.rect.width - viewportWidth;

            Vector3 local = content.InverseTransformPoint(target.position);
            if (vertical && scrollableHeight > 0f)
            {
                // Distance of the target from the content's top edge.
                float fromTop = content.rect.yMax - local.y;
                float offset = fromTop - viewportHeight * (1f - viewportPoint.y);
                verticalNormalizedPosition = Mathf.Clamp01(1f - offset / scrollableHeight);
            }
            if (horizontal && scrollableWidth > 0f)
            {
                float fromLeft = local.x - content.rect.xMin;
                float offset = fromLeft - viewportWidth * viewportPoint.x;
                horizontalNormalizedPosition = Mathf.Clamp01(offset / scrollableWidth);
            }
        }
    }
}
