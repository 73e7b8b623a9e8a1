using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    /// <summary>
    /// A container that keeps the space for its children at the width:height Ratio: each time its
    /// size changes it pads the longer side equally on both ends.
    /// </summary>
    public class AspectRatioElement : VisualElement
    {
        public Vector2Int Ratio { get; set; } = new Vector2Int(1, 1);

        public AspectRatioElement()
        {
            RegisterCallback<GeometryChangedEvent>(_ => UpdatePadding());
        }

        private void UpdatePadding()
        {
            // The resolved size is the whole box, padding included.
            float width = resolvedStyle.width;
            float height = resolvedStyle.height;
            if (Ratio.x <= 0 || Ratio.y <= 0 || width <= 0 || height <= 0)
            {
                return;
            }

            float ratio = (float)Ratio.x / Ratio.y;
            // Too wide: pad left and right; too tall: pad top and bottom.
            float horizontal = Mathf.Max(0f, (width - height * ratio) / 2f);
            float vertical = Mathf.Max(0f, (height - width / ratio) / 2f);
            style.paddingLeft = horizontal;
            style.paddingRight = horizontal;
            style.paddingTop = vertical;
            style.paddingBottom = vertical;
        }
    }
}
