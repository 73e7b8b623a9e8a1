/*
 * Debug marker whose size grows with a counter. Each count adds the volume of one small sphere,
 * and the transform is scaled to the radius of a sphere holding that total. OnValidate keeps the
 * scale current while editing, and SetColor tints the renderer through a property block fetched on
 * first use.
 */
using System;
using UnityEngine;

namespace CytaZo
{
    [RequireComponent(typeof(Renderer))]
    public class CapacitanceDebugCell : MonoBehaviour
    {
        static readonly float SphereVolume = (4f / 3f) * Mathf.PI * Mathf.Pow(0.0007f, 3f);
        
        [SerializeField] int _count;

        Renderer _renderer;
        MaterialPropertyBlock _propBlock;

        void Awake()
        {
            UpdateScale();
        }

        void OnValidate()
        {
            if (!Application.isPlaying) UpdateScale();
        }

        public void IncrementCount()
        {
            _count++;
            UpdateScale();
        }

        void UpdateScale()
        {
            // sphere volume = (4/3)πr^3
            // sphere volume formula solved for r:
            // r = ∛(3 * sphereVolume / (4 * π))

            float cubeVolume = SphereVolume * _count;
            // The radius grows with the cube root of the count and never drops below 0.0007: a
            // count of 0 or 1 gives 0.0007, and a count of 8 gives 0.0014.
            float r = Mathf.Max(0.0007f, (float)Math.Pow(3d * cubeVolume / (4 * Math.PI), 1d / 3d));
            transform.localScale = r * Vector3.one;
        }

        public void SetColor(Color c)
        {
            // Awake does not fetch the renderer, so it is looked up here the first time a color is
            // set.
            if (_renderer == null)
            {
                _renderer = GetComponent<Renderer>();
                _propBlock = new MaterialPropertyBlock();
            }
            _renderer.GetPropertyBlock(_propBlock);
            _propBlock.SetColor("_Color", c);
            _renderer.SetPropertyBlock(_propBlock);
        }
    }
}
