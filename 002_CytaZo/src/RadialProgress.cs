/*
 * Draws a circular progress arc whose color comes from the --progress-color USS custom property.
 * Setting Progress, a value on a 0–100 scale, stores it and requests a repaint.
 * GenerateVisualContent then strokes a 3-pixel arc that starts at the top.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class RadialProgress : VisualElement
    {
        private Color _progressColor;

        private float _progress;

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

        private static void OnCustomStylesResolved(CustomStyleResolvedEvent evt)
        {
            ((RadialProgress)evt.currentTarget).UpdateCustomStyles();
        }

        private void UpdateCustomStyles()
        {
            bool styleHasChanged = false;
            // No repaint is requested when the resolved style does not define the property.
            if (customStyle.TryGetValue(s_progressColor, out _progressColor))
            {
                styleHasChanged = true;
            }

            if (styleHasChanged)
            {
                MarkDirtyRepaint();
            }
        }

        private void GenerateVisualContent(MeshGenerationContext context)
        {
            float width = contentRect.width;
            float height = contentRect.height;

            Painter2D painter = context.painter2D;

            painter.lineWidth = 3;

            painter.lineCap = LineCap.Butt;
            painter.strokeColor = _progressColor;

            painter.BeginPath();
            // The end angle is 360 × Progress / 100 − 90 degrees. A Progress of 25 gives 0
            // degrees, a quarter circle clockwise from the top to the right, and 100 closes the
            // circle. The radius is half the content width.
            painter.Arc(new Vector2(width * 0.5f, height * 0.5f),
                width * 0.5f,
                Angle.Degrees(-90),
                Angle.Degrees(360 * (Progress / 100) - 90)
            );
            painter.Stroke();
        }

        private static CustomStyleProperty<Color> s_progressColor =
            new CustomStyleProperty<Color>("--progress-color");
    }
}
