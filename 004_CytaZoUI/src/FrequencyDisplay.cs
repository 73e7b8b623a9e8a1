/*
 * Shows a glove's live frequency as a pulsing circle plus a text label. SetGlove replaces one R3
 * subscription that moves samples onto the main context. On every sample it resizes and recolors
 * the inner circle according to how far the value strays from the REALITY revision's baseline
 * frequency. The label gets at most one value per 100 ms window. Both visuals stay hidden until
 * the first throttled value arrives, and detaching from the panel disposes the subscription.
 */
using System;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;
namespace CytaZo.UI {
    public class FrequencyDisplay : VisualElement, IDisposable {
        private IDisposable _subscription;
        private readonly VisualElement _pulsingCircle;
        private readonly Label _frequencyLabel;
        private readonly VisualElement _frequencyCircle;
        private readonly int _labelUpdateRateMs = 100;
        private readonly float _minPulseSize = 0.5f;
        private readonly float _maxPulseSize = 1.1f;
        /// <summary>
        /// Deviation in Hz that maps to the full scale and color range. Larger offsets are clamped
        /// to it.
        /// </summary>
        private readonly float _maxHzDeviation = 10f;
        public FrequencyDisplay() {
            AddToClassList("status-container");
            AddToClassList("frequency-display");
            _frequencyCircle = ElementFactory.Create<VisualElement>("icon-circle", "frequency");
            Add(_frequencyCircle);
            _pulsingCircle = ElementFactory.Create<VisualElement>("icon-circle-filled", "inner-frequency");
            // Tells the renderer the tint changes often, so it can update the color without
            // rebuilding the element's geometry.
            _pulsingCircle.usageHints = UsageHints.DynamicColor;
            _frequencyCircle.Add(_pulsingCircle);
            _frequencyLabel = ElementFactory.Create<Label>("ss-label", "flex-grow", "font-size-small", "frequency-label");
            _frequencyLabel.usageHints = UsageHints.DynamicColor;
            Add(_frequencyLabel);
            _frequencyLabel.SetDisplay(false);
            _frequencyCircle.SetDisplay(false);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }
        public void SetGlove(ProfileGlove glove) {
            // Drops the previous glove's stream so only one glove drives the display at a time.
            _subscription?.Dispose();
            _subscription = GloveManager.GloveFrequency(glove)
                .ObserveOn(Main.MainContext)
                .Do(frequency => {
                    float baselineFrequency = GloveInformation.RevisionInfo[GloveRevision.REALITY].Frequency;
                    // Example: 5 Hz above baseline gives delta 5, a scale of Lerp(1, 1.1, 0.5) =
                    // 1.05 and a color halfway from Secondary to Danger. 20 Hz below baseline
                    // clamps to -10, giving a scale of 0.5 and full Danger.
                    float delta = Mathf.Clamp(frequency - baselineFrequency, -_maxHzDeviation, _maxHzDeviation);
                    float normalizedDelta = Mathf.Abs(delta) / _maxHzDeviation;
                    float pulseScale = delta >= 0 
                        ? Mathf.Lerp(1f, _maxPulseSize, delta / _maxHzDeviation)
                        : Mathf.Lerp(1f, _minPulseSize, -delta / _maxHzDeviation);
                    _pulsingCircle.style.scale = new StyleScale(new Scale(new Vector2(pulseScale, pulseScale)));
                    _pulsingCircle.style.unityBackgroundImageTintColor = new StyleColor(Color.Lerp(Colors.Secondary, Colors.Danger, normalizedDelta));
                })
                .ThrottleLast(TimeSpan.FromMilliseconds(_labelUpdateRateMs))
                .Subscribe(frequency => {
                    _frequencyLabel.text = $"{frequency}Hz";
                    _frequencyLabel.SetDisplay(true);
                    _frequencyCircle.SetDisplay(true);
                });
        }
        private void OnDetachFromPanel(DetachFromPanelEvent evt) {
            Dispose();
        }
        /// <summary>
        /// Also called by the detach handler. It stops the glove stream and removes that handler,
        /// so SetGlove must be called again for the display to update.
        /// </summary>
        public void Dispose() {
            _subscription?.Dispose();
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
