/*
 * Classifies the screen width and height against a threshold on a UIDocument component and
 * publishes the result through a static subject. The subject is updated when the root element's
 * geometry changes and reset when the component is disabled. WindowPanel instances subscribe to
 * that subject.
 */
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class WindowSizeEmitter : MonoBehaviour
    {
        /// <summary>
        /// The subject is static and starts at (NORMAL, NORMAL). Late subscribers receive the
        /// latest value at once.
        /// </summary>
        public static BehaviorSubject<(WindowSize, WindowSize)> CurrentWindowSize = new((WindowSize.NORMAL, WindowSize.NORMAL));

        [SerializeField]
        private Vector2 _smallWindowThreshold = new(1100, 600);
        private VisualElement _root;

        // This is needed to update `parameter change` through the json, otherwise
        // the threshold won't change until stopping and starting the game over.
        private void OnValidate()
        {
            if (Application.isPlaying)
            {
                return;
            }
            _root = GetComponent<UIDocument>().rootVisualElement;
            _root?.RegisterCallback<GeometryChangedEvent>(OnGeometryChange);
        }

        private void OnEnable()
        {
            _root = GetComponent<UIDocument>().rootVisualElement;

            UpdateWindowSize();
            // Listen for window (game) size changes
            _root.RegisterCallback<GeometryChangedEvent>(OnGeometryChange);
        }

        private void OnGeometryChange(GeometryChangedEvent evt)
        {
            UpdateWindowSize();
        }

        private void UpdateWindowSize()
        {
            var size = QueryScreenSize();
            // The subject only publishes when a value differs from the current one, so subscribers
            // don't rerun for layout changes that keep the same classification.
            if (size.Item1 != CurrentWindowSize.Value.Item1 || size.Item2 != CurrentWindowSize.Value.Item2)
            {
                CurrentWindowSize.OnNext(size);
            }
        }

        private (WindowSize, WindowSize) QueryScreenSize()
        {
            // The comparison is strictly less than, so a width of exactly 1100 counts as NORMAL.
            var width = Screen.width < _smallWindowThreshold.x ? WindowSize.SMALL : WindowSize.NORMAL;
            var height = Screen.height < _smallWindowThreshold.y ? WindowSize.SMALL : WindowSize.NORMAL;

            return (width, height);
        }

        private void OnDisable()
        {
            // The subject is reset to (NORMAL, NORMAL) because it is static and outlives this
            // component. Subscribed panels then switch back to SMALL_WINDOW styling.
            CurrentWindowSize.OnNext((WindowSize.NORMAL, WindowSize.NORMAL));
            _root.UnregisterCallback<GeometryChangedEvent>(OnGeometryChange);
        }
    }
}
