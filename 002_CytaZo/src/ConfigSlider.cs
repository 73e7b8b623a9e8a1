/*
 * Base layout for a labelled configuration slider tied to one hand. It builds a container holding
 * a label and a Slider and exposes them as protected fields, so subclasses can fill them in and
 * wire them up.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class ConfigSlider : VisualElement, IDisposable
    {
        protected readonly Handedness _handedness;
        
        protected readonly Label _label;
        protected readonly Slider _slider;
        
        public ConfigSlider(Handedness handedness)
        {
            AddToClassList("config-slider-container");

            _handedness = handedness;

            var labelSliderContainer = new VisualElement();
            labelSliderContainer.AddToClassList("config-slider");
            
            _label = ElementFactory.Create<Label>("ss-label", "config-label");
            labelSliderContainer.Add(_label);
            
            // With focusable set to false, the slider cannot take focus.
            _slider = new Slider {focusable = false};
            labelSliderContainer.Add(_slider);
            Add(labelSliderContainer);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }
        
        /// <summary>
        /// Virtual so subclasses can release their own resources; an override should call this base
        /// method so the detach handler is still removed.
        /// </summary>
        public virtual void Dispose()
        {
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
