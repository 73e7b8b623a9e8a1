/*
 * Shows a UI Toolkit frame-rate overlay: Start schedules the UI to be built a second later, the
 * slash key shows or hides it, and while it is visible each frame Update smooths the frame time,
 * sets the current and average labels and redraws one bar per stored sample. Samples and bars
 * share their order, so bar i shows sample i. A MainMenu refresh event re-attaches the overlay
 * root to the document.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class FPSGraph : MonoBehaviour
    {
        private readonly List<float> _fpsValues = new();
        private readonly List<VisualElement> _bars = new();
        private VisualElement _graphRoot;
        private VisualElement _graphContainer;
        private Label _fpsLabel;
        private Label _avgFpsLabel;
        private UIDocument _uiDocument;

        /// <summary>
        /// Caps both the stored samples and the bar count, so the average covers at most the last
        /// 100 visible frames.
        /// </summary>
        private const int MAX_POINTS = 100;
        /// <summary>
        /// Exponentially smoothed frame time; it only advances while the graph is visible and
        /// starts at zero.
        /// </summary>
        private float _deltaTime = 0.0f;
        private bool _isGraphVisible = false;

        private const int GREEN_FPS_THRESHOLD = 55;
        private const int YELLOW_FPS_THRESHOLD = 30;

        void OnEnable()
        {
            MainMenu.OnRefreshUI += RefreshUI;
        }

        void OnDisable()
        {
            MainMenu.OnRefreshUI -= RefreshUI;
        }

        void Start()
        {
            if (!TryGetComponent(out _uiDocument))
            {
                Debug.LogWarning("UIDocument is missing! Make sure you have a UIDocument component in the scene.");
                return;
            }

            // CreateUI runs 1000 ms later on the document's scheduler; until then _graphRoot is
            // null and ToggleGraph does nothing.
            _uiDocument.rootVisualElement.schedule.Execute(() =>
            {
                CreateUI();
            }).ExecuteLater(1000);
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Slash))
            {
                ToggleGraph();
            }

            // The labels can be touched below because visibility can only turn on after CreateUI
            // has built them.
            if (!_isGraphVisible) return;

            // Moves the average 10% toward the latest frame time: from 0.020 with a 0.016 frame it
            // becomes 0.0196, about 51 FPS.
            _deltaTime += (Time.deltaTime - _deltaTime) * 0.1f;
            float fps = 1.0f / _deltaTime;
            _fpsLabel.text = $"FPS: {Mathf.Round(fps)}";

            _fpsLabel.style.color = GetFPSColor(fps);

            // Drops the oldest sample once full, so the list never exceeds MAX_POINTS and the bars
            // scroll left as new samples arrive.
            if (_fpsValues.Count >= MAX_POINTS)
                _fpsValues.RemoveAt(0);

            _fpsValues.Add(fps);

            float avgFPS = _fpsValues.Average();
            _avgFpsLabel.text = $"Avg FPS: {Mathf.Round(avgFPS)}";
            _avgFpsLabel.style.color = GetFPSColor(avgFPS);

            UpdateGraph();
        }

        void CreateUI()
        {
            _graphRoot = new VisualElement();
            _graphRoot.style.position = Position.Absolute;
            _graphRoot.style.bottom = Length.Percent(5);
            _graphRoot.style.left = 10;
            _graphRoot.style.width = 410;
            _graphRoot.style.height = 140;
            _graphRoot.style.backgroundColor = new Color(0, 0, 0, 0.5f);
            // The root itself ignores picking, and it starts with display None so it stays hidden
            // until toggled.
            _graphRoot.pickingMode = PickingMode.Ignore;
            _graphRoot.style.display = DisplayStyle.None;

            VisualElement labelsContainer = new VisualElement();
            labelsContainer.style.flexDirection = FlexDirection.Row;
            labelsContainer.style.marginLeft = 10;
            labelsContainer.style.marginTop = 5;
            labelsContainer.style.alignItems = Align.Center;

            _fpsLabel = new Label("FPS: 0");
            _fpsLabel.style.fontSize = 16;
            _fpsLabel.style.color = Color.white;
            _fpsLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
            _fpsLabel.style.width = 60;

            _avgFpsLabel = new Label("Avg FPS: 0");
            _avgFpsLabel.style.fontSize = 16;
            _avgFpsLabel.style.color = Color.white;
            _avgFpsLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
            _avgFpsLabel.style.marginLeft = 15;

            labelsContainer.Add(_fpsLabel);
            labelsContainer.Add(_avgFpsLabel);

            _graphContainer = new VisualElement();
            _graphContainer.style.width = 400;
            _graphContainer.style.height = 100;
            _graphContainer.style.marginLeft = 10;
            _graphContainer.style.marginTop = 5;
            _graphContainer.style.backgroundColor = new Color(0.1f, 0.1f, 0.1f, 0);
            _graphContainer.style.flexDirection = FlexDirection.Row;
            _graphContainer.style.alignItems = Align.FlexEnd;

            float barWidth = 4f;
            for (int i = 0; i < MAX_POINTS; i++)
            {
                VisualElement bar = new VisualElement();
                bar.style.width = barWidth;
                bar.style.height = 1;
                bar.style.backgroundColor = Color.green;
                bar.style.marginRight = 2f;
                _bars.Add(bar);
                _graphContainer.Add(bar);
            }

            _graphRoot.Add(labelsContainer);
            _graphRoot.Add(_graphContainer);
            _uiDocument?.rootVisualElement.Add(_graphRoot);
        }

        void ToggleGraph()
        {
            if (_uiDocument == null || _graphRoot == null) return;

            if (_isGraphVisible)
            {
                _graphRoot.style.display = DisplayStyle.None;
                _isGraphVisible = false;
            }
            else
            {
                _graphRoot.style.display = DisplayStyle.Flex;
                _graphRoot.BringToFront();
                _isGraphVisible = true;
            }

            Debug.Log($"Toggling FPS Graph to {_isGraphVisible}");
        }

        void UpdateGraph()
        {
            // Uses the laid-out height of the container, whose style CreateUI sets to 100.
            float containerHeight = _graphContainer.resolvedStyle.height;
            // Samples at or above 70 FPS fill the full height; 35 FPS in a 100-high container
            // gives a 50-high bar.
            float maxFPS = 70f;

            for (int i = 0; i < _bars.Count; i++)
            {
                // Before the list fills, only the first Count bars change and the rest keep their
                // creation height of 1.
                if (i >= _fpsValues.Count)
                    break;

                float barHeight = Mathf.Clamp(_fpsValues[i] / maxFPS, 0, 1) * containerHeight;
                _bars[i].style.height = barHeight;

                _bars[i].style.backgroundColor = GetFPSColor(_fpsValues[i]);
            }
        }

        Color GetFPSColor(float fps)
        {
            // Thresholds are inclusive: 55 and up is green, 30 to just under 55 yellow, below 30
            // red; 42 FPS is yellow.
            if (fps >= GREEN_FPS_THRESHOLD)
                return Color.green;

            if (fps >= YELLOW_FPS_THRESHOLD)
                return Color.yellow;

            return Color.red;
        }

        /// <summary>
        /// Subscribed to MainMenu.OnRefreshUI between OnEnable and OnDisable; adds _graphRoot back
        /// under the document's root element.
        /// </summary>
        public void RefreshUI()
        {
            if (_uiDocument != null)
            {
                _uiDocument?.rootVisualElement.Add(_graphRoot);
            }
            else
            {
                Debug.LogWarning("Couldn't refresh FPS Graph as no UI Document Found!");
            }
        }
    }
}
