/*
 * Builds the VMC Streaming section: a heading, an enable toggle and a port field. The toggle and
 * the field are each given the VmcStreaming state to show and the UiEvents method to call when the
 * user changes them.
 */
using System;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class VmcStreamingSettings : VisualElement, IDisposable
    {
        public VmcStreamingSettings()
        {
            
            var streamingHeader = new Label
            {
                text = LocalizeText.Get("VMC Streaming")
            };
            streamingHeader.AddToClassList("heading-text");
            Add(streamingHeader);

            var enableToggle = new SettingsToggle("Enable",
                VmcStreaming.IsEnabled,
                UiEvents.RaiseIsVmcStreamingEnabled);
            Add(enableToggle);
            
            var portField = new NumberField("Port",
                VmcStreaming.PortState,
                UiEvents.RaiseVmcStreamingPort);
            Add(portField);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// Dispose only drops the detach callback; the toggle and port field are children of this
        /// element and are not disposed here.
        /// </summary>
        public void Dispose()
        {
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
