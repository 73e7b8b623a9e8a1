/*
 * Scrolls a texture's offset on one of the renderer's materials each frame, starting from the
 * material's existing offset and adding rate times frame time.
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour
{
    [SerializeField] private int _materialIndex;
    [SerializeField] private Vector2 _uvAnimationRate = new(0f, 0.1f);
    [SerializeField] private string _textureName = "_MainTex";
    private Vector2 _uvOffset = Vector2.zero;
    private Renderer _renderer;
    private Material _material;

    private void Awake()
    {
        _renderer = GetComponent<Renderer>();
        _material = _renderer.materials[_materialIndex];
        _uvOffset = _material.GetTextureOffset(_textureName);
    }
    private void LateUpdate()
    {
        _uvOffset += _uvAnimationRate * Time.deltaTime;
        // The offset keeps accumulating while hidden; only writing it to the material is skipped.
        if (_renderer.enabled)
        {
            _material.SetTextureOffset(_textureName, _uvOffset);
        }
    }
}
