/*
 * Status widget showing an icon and a localized message for one connection. Assigning
 * ConnectionState reruns Update, which applies danger or enabled styling to the icon and label.
 * Update also adds the collapse class unless the connection is disconnected, and shows the label
 * for any state other than connected. The widget is torn down when it leaves the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class ConnectionDisplay : VisualElement, IDisposable
    {
        ConnectionState _connectionState;
        readonly VisualElement _icon;
        readonly Label _status;
        readonly IDisposable _stateSubscription;

        public ConnectionState ConnectionState
        {
            get => _connectionState;
            set
            {
                _connectionState = value;
                Update();
            }
        }

        public ConnectionDisplay(ConnectionState connectionState, string iconClassName)
        {
            AddToClassList("status-container");

            _icon = ElementFactory.Create<VisualElement>(iconClassName, "connection-icon");
            _icon.usageHints = UsageHints.DynamicColor;
            Add(_icon);

            _status = ElementFactory.Create<Label>("ss-label", "flex-grow", "font-size-small");
            _status.usageHints = UsageHints.DynamicColor;
            Add(_status);

            // Assigned only after the icon and label exist, because the setter immediately calls
            // Update, which styles both.
            ConnectionState = connectionState;

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        void Update()
        {
            bool isDisconnected = ConnectionState.CurrentState == ConnectionStatus.DISCONNECTED;

            EnableInClassList("collapse-connection-label", !isDisconnected);

            _icon.EnableInClassList("danger", isDisconnected);
            _icon.EnableInClassList("enabled", !isDisconnected);

            // Intermediate states, which are neither connected nor disconnected, keep the label
            // visible without danger styling.
            var shouldShowLabel = ConnectionState.CurrentState != ConnectionStatus.CONNECTED;
            DisplayLabel(shouldShowLabel);

            _status.EnableInClassList("danger", isDisconnected);
            _status.EnableInClassList("enabled", !isDisconnected);

            // An empty message leaves the previous text in place, and a null lookup result shows
            // an empty label.
            if (!string.IsNullOrEmpty(ConnectionState.Message))
                _status.text = LocalizeText.Get(ConnectionState.Message) ?? "";
        }

        public void DisplayLabel(bool shouldShowLabel)
        {

            _status.SetDisplay(shouldShowLabel);
        }
        
        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }
        
        public void Dispose()
        {
            _stateSubscription?.Dispose();
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
