// Stand-in for Unity's UI Toolkit vector drawing (MeshGenerationContext, Painter2D): nothing is drawn.
namespace UnityEngine.UIElements
{
    public enum LineCap { Butt, Round }

    public class MeshGenerationContext
    {
        public Painter2D painter2D { get; } = new();
    }

    public class Painter2D
    {
        public float lineWidth { get; set; }
        public LineCap lineCap { get; set; }
        public Color strokeColor { get; set; }
        public void BeginPath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle) { }
        public void Stroke() { }
    }
}
