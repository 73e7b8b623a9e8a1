/*
 * Shows a connection's status as an icon and a localized message label, restyled on every
 * assignment to ConnectionState. A DISCONNECTED state switches both elements to the warning style
 * and removes the class that collapses the label; the label is displayed for any state other than
 * CONNECTED.
 */
using System;
using R3;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

#nullable enable
namespace CytaZo.UI
{
  public class ConnectionDisplay : VisualElement, IDisposable
  {
    readonly VisualElement _icon;
    readonly Label _status;
    readonly IDisposable? _stateSubscription;

    ConnectionState _connectionState;
    public ConnectionState ConnectionState
    {
      get => _connectionState;
      set
      {
        // The value is stored before Update runs, because Update reads it back through the
        // property.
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

      // This assignment comes after the icon and label exist, since the setter's Update writes to
      // both.
      ConnectionState = connectionState;

      RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
    }

    void Update()
    {
      var isError = ConnectionState.CurrentState == ConnectionStatus.DISCONNECTED;

      // The label is collapsed unless the state is DISCONNECTED.
      EnableInClassList("collapse-connection-label", !isError);
      _icon.EnableInClassList("danger", isError);
      _icon.EnableInClassList("enabled", !isError);

      DisplayLabel(ConnectionState.CurrentState != ConnectionStatus.CONNECTED);
      _status.EnableInClassList("danger", isError);
      _status.EnableInClassList("enabled", !isError);
      // An empty or null message leaves the previous text in place; a null localization result
      // clears the label.
      if (!string.IsNullOrEmpty(ConnectionState.Message))
        _status.text = LocalizeText.Get(ConnectionState.Message, null) ?? "";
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
#nullable restore
