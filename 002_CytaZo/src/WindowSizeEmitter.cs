/*
 * Classifies the screen as below or above a size threshold, separately for width and height, and
 * publishes that pair on a shared static subject. It recalculates on enable and whenever the UI
 * document's root element changes geometry, emitting only when the pair changes.
 */
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    /// <summary>
    /// Emits window size heights and widths using thresholds when the root visual element resizes.
    /// https://forum.unity.com/threads/re-calculate-styling-when-the-window-is-resized.1221211/
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public class WindowSizeEmitter : MonoBehaviour
    {
        [SerializeField] private Vector2 _smallWindowThreshold = new Vector2(1100, 600);

        public static BehaviorSubject<(WindowSize width, WindowSize height)> CurrentWindowSize = new((WindowSize.NORMAL, WindowSize.NORMAL));

        private VisualElement _root;

        private void OnValidate()
        {
            if (Application.isPlaying)
            {
                return;
            }

            // Outside play mode only, registers the resize callback on validation; the root can be
            // null at this point, hence the null check.
            _root = GetComponent<UIDocument>().rootVisualElement;
            _root?.RegisterCallback<GeometryChangedEvent>(OnGeometryChange);
        }

        private void OnEnable()
        {
            _root = GetComponent<UIDocument>().rootVisualElement;
            UpdateWindowSize();
            _root.RegisterCallback<GeometryChangedEvent>(OnGeometryChange);
        }

        private void OnGeometryChange(GeometryChangedEvent evt)
        {
            UpdateWindowSize();
        }

        void UpdateWindowSize()
        {
            var windowSize = QueryScreenSize();
            if (windowSize.width != CurrentWindowSize.Value.width || windowSize.height != CurrentWindowSize.Value.height)
            {
                CurrentWindowSize.OnNext(windowSize);
            }
        }

        private (WindowSize width, WindowSize height) QueryScreenSize()
        {
            // Each axis maps to 0 below its threshold and 1 otherwise; for example, a 1024 by 768
            // screen with the default 1100 by 600 threshold gives (0, 1).
            var width = Screen.width < _smallWindowThreshold.x ? 0 : 1;
            var height = Screen.height < _smallWindowThreshold.y ? 0 : 1;
            return ((WindowSize)width, (WindowSize)height);
        }

        private void OnDisable()
        {
            // Resets the shared value to NORMAL so that subscribers do not keep a stale size after
            // this emitter stops.
            CurrentWindowSize.OnNext((WindowSize.NORMAL, WindowSize.NORMAL));
            _root.UnregisterCallback<GeometryChangedEvent>(OnGeometryChange);
        }
    }
}
