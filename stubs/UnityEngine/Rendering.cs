// Stand-in for Unity's rendering and audio types (Renderer, Camera, RenderTexture, Material, Shader,
// Gizmos, Graphics, AudioClip, AudioSource...): nothing is rendered or played, so these hold plain
// data and drawing and playing calls do nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Bilinear = 1 }
    public enum FontStyle { Normal, Bold }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Renderer : Component
    {
        private MaterialPropertyBlock _block = new();
        public bool enabled { get; set; } = true;
        public Material[] materials { get; set; } = Array.Empty<Material>();
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(_block);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block.CopyFrom(properties);
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Color> _colors = new();
        public void SetColor(string name, Color value) => _colors[name] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            _colors.Clear();
            foreach (var pair in other._colors) _colors[pair.Key] = pair.Value;
        }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new();
        private readonly Dictionary<string, Vector2> _offsets = new();
        /// <summary>
        /// The shader argument is dropped and there is no shader property, whereas a Unity Material
        /// keeps the shader it was built with.
        /// </summary>
        public Material(Shader shader) { }
        public void SetFloat(string name, float value) => _floats[name] = value;
        public Vector2 GetTextureOffset(string name) => _offsets.TryGetValue(name, out var v) ? v : Vector2.zero;
        public void SetTextureOffset(string name, Vector2 value) => _offsets[name] = value;
    }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
        public RenderTextureFormat format { get; set; }
        public FilterMode filterMode { get; set; }
        public int antiAliasing { get; set; } = 1;
        public void Release() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new(width, height, depthBuffer) { format = format };
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// This is a fixed 16:9 that follows neither the screen size nor targetTexture, while Unity
        /// computes a camera's aspect from its viewport until it is set.
        /// </summary>
        public float aspect { get; set; } = 16f / 9f;
    }

    public class Sprite : Object { }
    public class AudioClip : Object { }

    // There is no audio output: a clip played is dropped.
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
