/*
 * Scrolls one material texture's offset at a constant per-second rate, continuing from the offset
 * found at Awake.
 */
using UnityEngine;

namespace CytaZo.CompanionApp.Views.Components
{
    public class ScrollingUVs : MonoBehaviour
    {
        [SerializeField] private int _materialIndex;
        [SerializeField] private Vector2 _uvAnimationRate = new Vector2(0.0f, 0.1f);
        [SerializeField] private string _textureName = "_MainTex"; 
        private Vector2 _uvOffset = Vector2.zero;
        
        private Renderer _renderer;
        private Material _material;
        
        void Awake ()
        {
            _renderer = GetComponent<Renderer>();
            // Renderer.materials returns per-renderer instances, so other objects sharing the
            // asset don't scroll.
            _material = _renderer.materials[_materialIndex];
            _uvOffset = _material.GetTextureOffset (_textureName);
        }
        
        void LateUpdate ()
        {
            _uvOffset += ( _uvAnimationRate * Time.deltaTime);

            // The offset still advances while hidden, so re-enabling resumes at the current
            // position.
            if (_renderer.enabled) 
            {
                _material.SetTextureOffset(_textureName, _uvOffset);
            }
        }
    }
}
