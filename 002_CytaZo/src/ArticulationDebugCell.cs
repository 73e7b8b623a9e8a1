/*
 * Debug marker that counts calls to IncrementCount and tints its renderer from _min toward _max.
 * Awake must run first so the renderer and property block exist.
 */
using UnityEngine;

namespace CytaZo
{
    public class ArticulationDebugCell : MonoBehaviour
    {
        int _count;
        [SerializeField] Color _min;
        [SerializeField] Color _max;
        [SerializeField] int _countForMaxColor;

        Renderer _renderer;
        MaterialPropertyBlock _propBlock;

        void Awake()
        {
            _renderer = GetComponent<Renderer>();
            _propBlock = new MaterialPropertyBlock();
        }

        public void IncrementCount()
        {
            _count++;
            UpdateColor();
        }

        void UpdateColor()
        {
            // The fraction clamps to the 0 to 1 range, so the color stops at _max once the count
            // passes _countForMaxColor: with 10 as the maximum, a count of 5 gives 0.5 and a count
            // of 20 stays at 1.
            float lerp = Mathf.InverseLerp(0, _countForMaxColor, _count);
            Color c = Color.Lerp(_min, _max, lerp);
            // The block is read back before _Color is set, so other per-renderer overrides already
            // on it are kept.
            _renderer.GetPropertyBlock(_propBlock);
            _propBlock.SetColor("_Color", c);
            _renderer.SetPropertyBlock(_propBlock);
        }
    }
}
