/*
 * Draws one horizontal line across the element's width with round caps, in a color and width fixed
 * at construction; the constructor hooks the drawing callback and Dispose unhooks it.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class HorizontalDivider : VisualElement, System.IDisposable
{
    private readonly int _lineWidth;
    private Color _color;

    public HorizontalDivider(int lineWidth = 2, float r = 41/255f, float g = 164/255f, float b = 221/255f, float a = 0.05f)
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
        Painter2D g = mgc.painter2D;
        g.lineCap = LineCap.Round;

        g.strokeColor = this._color;
        g.lineWidth = _lineWidth;

        Vector2 startPos = new Vector2(0, 1);
        // Uses the current layout width on each repaint, so the line follows resizes.
        Vector2 endPos = new Vector2(layout.width, 1);
        g.BeginPath();
        g.MoveTo(startPos);
        g.LineTo(endPos);
        g.Stroke();
    }
}
