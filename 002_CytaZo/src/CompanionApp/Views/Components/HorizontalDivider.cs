/*
 * Draws a thin horizontal line across the full width of a UI Toolkit element by registering a
 * vector-drawing callback in the constructor and unregistering it in Dispose.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.CompanionApp.Views.Components
{
    public class HorizontalDivider : VisualElement, IDisposable
    {
        private readonly int _lineWidth;
        private Color _color;
        
        /// <summary>
        /// The default colour channels are byte values divided by 255, giving about (0.16, 0.64,
        /// 0.87) at 5% alpha.
        /// </summary>
        public HorizontalDivider(
            int lineWidth = 2,
            float r = 41f/255f,
            float g = 164f/255f,
            float b = 221f/255f,
            float a = 0.05f)
        {
            _lineWidth = lineWidth;
            _color = new Color(r, g, b, a);
            generateVisualContent += OnGenerateVisualContent;
        }
        
        public void Dispose()
        {
            generateVisualContent -= OnGenerateVisualContent;
        }
        
        public void OnGenerateVisualContent(MeshGenerationContext mgc)
        {
            var painter2D = mgc.painter2D;
            painter2D.lineCap = LineCap.Round;
            painter2D.strokeColor = _color;
            painter2D.lineWidth = _lineWidth;
            
            Vector2 a = new Vector2(0, 1);
            // The stroke runs at y = 1 from x = 0 to the current layout width, so with the default
            // 2-pixel width it covers y 0 to 2.
            Vector2 b = new Vector2(layout.width, 1);
            
            painter2D.BeginPath();
            painter2D.MoveTo(a);
            painter2D.LineTo(b);
            painter2D.Stroke();
        }
    }
}
