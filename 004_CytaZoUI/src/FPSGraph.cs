/*
 * Draws a toggleable on-screen frame-rate overlay whose enabled state follows the Internal feature
 * flag. Start builds the UI one second later on the UIDocument's scheduler. While the overlay is
 * shown, Update smooths the frame time and pushes the resulting FPS into a rolling list of at most
 * 100 samples. It then redraws the labels and a bar chart from that list. The Slash key flips
 * visibility, and the MainMenu refresh event re-attaches the overlay root to the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class FPSGraph : MonoBehaviour
    {
        /// <summary>
        /// One bar per sample slot, created once in CreateUI; bar i shows _fpsValues[i], so the
        /// oldest sample is leftmost.
        /// </summary>
        readonly List<VisualElement> _bars = new List<VisualElement>();
        /// <summary>
        /// Rolling window of smoothed FPS samples, oldest first, capped at MAX_POINTS.
        /// </summary>
        readonly List<float> _fpsValues = new List<float>();
        VisualElement _graphRoot;
        VisualElement _graphContainer;
        Label _fpsLabel;
        Label _avgFpsLabel;
        UIDocument _uiDocument;

        const int MAX_POINTS = 100;

        /// <summary>
        /// Exponentially smoothed frame time in seconds; it only advances while the graph is
        /// visible.
        /// </summary>
        float _deltaTime;
        bool _isGraphVisible;

        const int GREEN_FPS_THRESHOLD = 55;
        const int YELLOW_FPS_THRESHOLD = 30;

        IDisposable _subscription;

        void Awake()
        {
            // OnEnable and OnDisable attach and detach the refresh handler, and Update only runs
            // while enabled, so clearing the flag also stops the key toggle and sampling.
            _subscription = FeatureFlagsManager.Flags
                .Select(flags => flags.Internal)
                .Subscribe(isInternal => { enabled = isInternal; });
        }

        void OnEnable()
        {
            MainMenu.OnRefreshUI += RefreshUI;
        }

        void OnDisable()
        {
            MainMenu.OnRefreshUI -= RefreshUI;
        }

        void OnDestroy()
        {
            _subscription.Dispose();
        }
        void Start()
        {
            if (!TryGetComponent(out _uiDocument))
            {
                Debug.LogWarning("UIDocument is missing! Make sure you have a UIDocument component in the scene.");
                return;
            }

            // CreateUI runs after a 1000 ms delay through the root element's scheduler, so until
            // then the graph fields are unset.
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

            if (!_isGraphVisible)
            {
                return;
            }

            // Moves the average 10% of the way toward the new frame time. Example: starting from 0
            // with a 16 ms frame, the average becomes 1.6 ms and the first reading is 625 FPS,
            // settling toward about 62 over later frames.
            _deltaTime += (Time.deltaTime - _deltaTime) * 0.1f;
            var fps = 1.0f / _deltaTime;
            _fpsLabel.text = "FPS: " + Mathf.Round(fps);
            _fpsLabel.style.color = GetFPSColor(fps);

            // Drops the oldest sample before adding, keeping the window at 100 entries.
            if (_fpsValues.Count >= MAX_POINTS)
            {
                _fpsValues.RemoveAt(0);
            }
            _fpsValues.Add(fps);

            // Mean of the window, so it covers fewer than 100 frames until the window fills.
            var avgFPS = _fpsValues.Average();
            _avgFpsLabel.text = "Avg FPS: " + Mathf.Round(avgFPS);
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
            _graphRoot.pickingMode = PickingMode.Ignore;
            // Starts hidden; ToggleGraph switches display between None and Flex.
            _graphRoot.style.display = DisplayStyle.None;

            // FPS Labels Container (Now in a Row Layout)
            var labelContainer = new VisualElement();
            labelContainer.style.flexDirection = FlexDirection.Row;
            labelContainer.style.marginLeft = 10;
            labelContainer.style.marginTop = 5;
            labelContainer.style.alignItems = Align.Center;

            _fpsLabel = new Label("FPS: 0");
            _fpsLabel.style.fontSize = 16;
            _fpsLabel.style.color = Color.white;
            _fpsLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
            _fpsLabel.style.width = 60; // Fixed width to prevent shifting

            _avgFpsLabel = new Label("Avg FPS: 0");
            _avgFpsLabel.style.fontSize = 16;
            _avgFpsLabel.style.color = Color.white;
            _avgFpsLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
            _avgFpsLabel.style.marginLeft = 15; // Adds spacing between labels

            labelContainer.Add(_fpsLabel);
            labelContainer.Add(_avgFpsLabel);

            // Graph Container
            _graphContainer = new VisualElement();
            _graphContainer.style.width = 400;
            _graphContainer.style.height = 100;
            _graphContainer.style.marginLeft = 10;
            _graphContainer.style.marginTop = 5;
            _graphContainer.style.backgroundColor = new Color(0.1f, 0.1f, 0.1f, 0);
            _graphContainer.style.flexDirection = FlexDirection.Row;
            // A row layout with items aligned to the end makes bars grow upward from a common
            // baseline.
            _graphContainer.style.alignItems = Align.FlexEnd;

            var barWidth = 4f;

            // Bars start 1 px tall and green; UpdateGraph then sets height and color per sample.
            for (var i = 0; i < MAX_POINTS; i++)
            {
                var bar = new VisualElement();
                bar.style.width = barWidth;
                bar.style.height = 1;
                bar.style.backgroundColor = Color.green;
                bar.style.marginRight = 2;
                _bars.Add(bar);
                _graphContainer.Add(bar);
            }

            // Adding Elements to the Root
            _graphRoot.Add(labelContainer);
            _graphRoot.Add(_graphContainer);
            _uiDocument?.rootVisualElement.Add(_graphRoot);
        }

        void ToggleGraph()
        {
            if (_uiDocument == null)
            {
                return;
            }

            if (_isGraphVisible)
            {
                _graphRoot.style.display = DisplayStyle.None;
                _isGraphVisible = false;
            }
            else
            {
                _graphRoot.style.display = DisplayStyle.Flex;
                // BringToFront draws the overlay above sibling elements under the same root.
                _graphRoot.BringToFront();
                _isGraphVisible = true;
            }

            Debug.Log($"Toggling FPS Graph to {_isGraphVisible}");
        }

        void UpdateGraph()
        {
            var graphHeight = _graphContainer.resolvedStyle.height;
            const float maxFPS = 70;

            for (var i = 0; i < _bars.Count; i++)
            {
                // Stops at the last sample, so bars past it keep their previous height until the
                // window fills.
                if (i >= _fpsValues.Count)
                {
                    break;
                }

                // Scales against 70 FPS and clamps to the container. Example: 35 FPS gives 35/70 =
                // 0.5, a 50 px bar in the 100 px container; 90 FPS clamps to 1 and fills it.
                var barHeight = Mathf.Clamp(_fpsValues[i] / maxFPS, 0, 1f) * graphHeight;
                _bars[i].style.height = barHeight;
                _bars[i].style.backgroundColor = GetFPSColor(_fpsValues[i]);
            }
        }

        Color GetFPSColor(float fps)
        {
            // 55 and above is green, 30 up to 55 is yellow, below 30 is red; the same bands color
            // the labels and the bars.
            return fps >= GREEN_FPS_THRESHOLD ? Color.green : fps >= YELLOW_FPS_THRESHOLD ? Color.yellow : Color.red;
        }

        public void RefreshUI()
        {
            if (_uiDocument != null)
            {
                // Adds the existing overlay root back under the document's root element, reusing
                // the same bars and labels rather than building new ones.
                _uiDocument?.rootVisualElement.Add(_graphRoot);
            }
            else
            {
                Debug.LogWarning("Couldn't refresh FPS Graph as no UI Document Found!");
            }
        }
    }
}
