/*
 * Draws a circular progress ring whose stroke color comes from the custom style property
 * --progress-color and whose sweep follows Progress, read as a percentage from 0 to 100. Setting
 * Progress, or resolving the color, marks the element for repaint, which in turn runs
 * GenerateVisualContent.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class RadialProgress : VisualElement
    {
        static CustomStyleProperty<Color> s_progressColor = new("--progress-color");

        Color _progressColor;
        float _progress;

        public float Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                MarkDirtyRepaint();
            }
        }

        public RadialProgress()
        {
            AddToClassList("radial-progress");

            RegisterCallback<CustomStyleResolvedEvent>(OnCustomStylesResolved);
            generateVisualContent += GenerateVisualContent;
            Progress = 0;
        }

        /// <summary>
        /// Because this handler is static, it recovers the element from currentTarget before
        /// reading the styles.
        /// </summary>
        static void OnCustomStylesResolved(CustomStyleResolvedEvent evt)
        {
            ((RadialProgress)evt.currentTarget).UpdateCustomStyles();
        }

        void UpdateCustomStyles()
        {
            bool repaint = false;

            if (customStyle.TryGetValue(s_progressColor, out _progressColor))
            {
                repaint = true;
            }

            if (repaint)
                MarkDirtyRepaint();
        }

        void GenerateVisualContent(MeshGenerationContext context)
        {
            float width = contentRect.width;
            float height = contentRect.height;

            Painter2D painter = context.painter2D;
            painter.lineWidth = 3f;
            painter.lineCap = LineCap.Butt;
            painter.strokeColor = _progressColor;
            painter.BeginPath();
            // The arc starts at -90 degrees, the top of the element, and sweeps clockwise. For
            // Progress 25, the end angle is 360 × 0.25 − 90 = 0, which draws a quarter ring. The
            // radius uses the width only.
            painter.Arc(new Vector2(width * 0.5f, height * 0.5f),
                width * 0.5f, -90.0f, 360 * (Progress / 100.0f) - 90.0f);
            painter.Stroke();
        }
    }
}
