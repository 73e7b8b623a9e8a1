/*
 * Builds one hand's profile panel, with a header of a localized title and status icons, and a body
 * that shows either a connection prompt or the pose binding area. The constructor listens to glove
 * updates for its handedness. When a different glove arrives, it rebuilds the pose list,
 * controller output, hand viewport and, for REALITY gloves, an articulation calibration window.
 * For each glove emission, Switch keeps one combined stream of HandEngine, OpenGlove, BLE,
 * connection-mode and studio-flag state, and each value updates the prompt text and which status
 * icons show. Articulation and pose-capture streams drive SetUiMode. All subscriptions share one
 * CompositeDisposable, released by Dispose when the element detaches from its panel.
 */
using R3;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Localize;
using CytaZo.Localization.UI;

namespace CytaZo
{
    public class ProfilePanel : VisualElement, System.IDisposable
    {
        /// <summary>
        /// One shared disconnected state with a fixed message, used for the BLE icon whenever the
        /// Reality glove is not connected over BLE.
        /// </summary>
        public static readonly ConnectionState BLE_DISCONNECTED = ConnectionState.Disconnected("Glove Disconnected.");

        private readonly Label _title;

        private readonly VisualElement _headerContent;
        private readonly VisualElement _bodyContent;

        private readonly VisualElement _bindingAndOutput;

        /// <summary>
        /// Null until glovesObservable emits a glove for this hand. The ArticulationState and
        /// PoseState filters read this field at emission time, so they always test against the
        /// glove that is current when the event arrives, not the one present at subscription.
        /// </summary>
        private ProfileGlove _glove;

        /// <summary>
        /// UNSET shows only the connection prompt, BIND shows the binding area, and CALIBRATE also
        /// opens the articulation window when there is one.
        /// </summary>
        public enum ProfileMode
        {
            UNSET,
            BIND,
            CALIBRATE
        };
        /// <summary>
        /// Starts as UNSET, the enum default, which matches the hidden binding area set up in the
        /// constructor.
        /// </summary>
        private ProfileMode _mode;

        private readonly Label _connectionText;

        private UiButton _articulationCalibrationButton;

        /// <summary>
        /// Added to _bodyContent rather than _bindingAndOutput, so clearing the binding area does
        /// not remove it; each rebuild must remove it explicitly.
        /// </summary>
        private ArticulationProfileWindow _articulationProfileWindow;

        /// <summary>
        /// Holds every subscription made in the constructor so Dispose can end them together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public ProfilePanel(Handedness handedness, Observable<ProfileGlove> glovesObservable)
        {
            AddToClassList("panel");
            AddToClassList("profile-panel");

            // Hand Title
            _headerContent = ElementFactory.Create<VisualElement>("panel-header","profile-panel-header", "space-between");
            _title = ElementFactory.Create<Label>("panel-title");
            // Falls back to an empty title if the localization lookup returns null.
            _title.text = LocalizeText.Get($"{handedness} Glove") ?? "";
            _headerContent.Add(_title);

            // Statuses Container
            VisualElement statusesContainer = ElementFactory.Create("statuses-container");

            // Hand connected - Status icons
            ConnectionDisplay handEngineConnectionDisplay = new ConnectionDisplay(ConnectionState.Disconnected(), "hand-engine-connection-icon");
            statusesContainer.Add(handEngineConnectionDisplay);
            
            BatteryDisplay batteryDisplay = new BatteryDisplay(handedness);
            statusesContainer.Add(batteryDisplay);

            // Section Divider
            VisualElement realityDivider = ElementFactory.Create("vertical-divider", "secondary-divider");
            statusesContainer.Add(realityDivider);

            // BLE Connected - Status Icons
            ConnectionDisplay bleConnectionDisplay = new ConnectionDisplay(ConnectionState.Disconnected(), "ble-connection-icon");
            statusesContainer.Add(bleConnectionDisplay);
            
            VisualElement connectionsDivider = ElementFactory.Create("vertical-divider", "secondary-divider");
            statusesContainer.Add(connectionsDivider);

            // SteamVR connected - Status Icons
            ConnectionDisplay steamVrConnectionDisplay = new ConnectionDisplay(ConnectionState.Disconnected(), "steamvr-connection-icon");
            statusesContainer.Add(steamVrConnectionDisplay);

            // Hand Status Container
            _headerContent.Add(statusesContainer);

            Add(_headerContent);

            // Content
            VisualElement border = ElementFactory.Create<VisualElement>("panel-border");
            _bodyContent = ElementFactory.Create<VisualElement>("panel-body");

            _bindingAndOutput = ElementFactory.Create<VisualElement>("binding-and-output");

            _bodyContent.Add(_bindingAndOutput);

            _connectionText = ElementFactory.Create<Label>("flex-grow", "font-size-medium", "text-middle-center");
            // Initial prompt picked by handedness; the combined connection stream overwrites it
            // after its first emission.
            _connectionText.text = LocalizeText.Get(handedness == Handedness.LEFT ? HandEngineConnectionState.NoLeftGlove.Message : HandEngineConnectionState.NoRightGlove.Message);
            _bodyContent.Add(_connectionText);

            // Hidden until SetUiMode moves out of UNSET.
            _bindingAndOutput.SetDisplay(false);

            border.Add(_bodyContent);

            Add(border);

            // Maps articulation state for the current glove to a mode: if any pose has status
            // CAPTURED the panel goes to BIND, otherwise to CALIBRATE. For example, a glove whose
            // poses are all uncaptured yields CALIBRATE, which opens the articulation window.
            Observable<ProfileMode> currentMode =
                ArticulationState.State.Where(x => x.Item1.HasPoseState(_glove))
                .Select(x => x.Item1.GetPoseState(_glove).Any(p => p.State == PoseCaptureStatus.CAPTURED))
                .Select(areArticulationsTrained =>
                {
                    return areArticulationsTrained ? ProfileMode.BIND : ProfileMode.CALIBRATE;
                });
            currentMode.Subscribe(SetUiMode).AddTo(_subscriptions);

            // When a pose capture starts on the current glove, the panel forces BIND, which also
            // closes the articulation window.
            PoseState.State.Where(x => x.pose.HasPoseState(_glove)
                && x.changes.IsForGlove(_glove)
                && x.changes.IsPoseStartCapturingEvent()
                ).Subscribe(a =>
                {
                    SetUiMode(ProfileMode.BIND);
                }).AddTo(_subscriptions);

            // Capacitance Bar Chart
            CapacitancesBarChart capacitancesBarChart = null;

            // Rebuild the profile panel whenever the glove changes.
            glovesObservable.Where(glove => glove.Handedness == handedness)
                .Do((glove) =>
                {
                    // The rebuild runs only when the incoming glove differs from the current one.
                    // Repeated emissions of the same glove skip it but still pass on to the Select
                    // below, which builds a fresh combined status stream that Switch swaps in.
                    if (_glove != glove)
                    {
                        UnityEngine.Debug.Log($"Regenenerating profile panel for ${glove}");
                        _glove = glove;

                        // Clearing drops the previous glove's pose list, output panel and
                        // viewport; the articulation window has to be removed separately because
                        // it lives in _bodyContent.
                        _bindingAndOutput.Clear();
                        _articulationProfileWindow?.RemoveFromHierarchy();
                        _articulationProfileWindow = null;

                        // This panel presents controller buttons that can be pressed in Unity
                        SelectedPoseList poseList = new SelectedPoseList(_glove);
                        _bindingAndOutput.Add(poseList);

                        // Section Divider
                        VisualElement divider = ElementFactory.Create("horizontal-divider", "primary-divider");
                        _bindingAndOutput.Add(divider);

                        // Column 2 - Visualization

                        VisualElement rightPanel = ElementFactory.Create("pose-list-and-controller");
                        // Only right-hand gloves get the extra style class on the visualization
                        // column.
                        if (glove.Handedness == Handedness.RIGHT)
                        {
                            rightPanel.AddToClassList("right-panel");
                        }

                        _bindingAndOutput.Add(rightPanel);

                        rightPanel.Add(new ControllerOutputPanel(_glove));

                        HandViewport handViewport = new HandViewport(glove.Handedness, ViewportType.USER);
                        rightPanel.Add(handViewport);

                        // Only REALITY gloves get an articulation window and a calibration button;
                        // the button sits inside the hand viewport.
                        if (glove.Revision == GloveRevision.REALITY)
                        {
                            VisualElement calibrateContainer = ElementFactory.Create("calibrate-container");

                            // Articulation Profiling Prompt
                            _articulationProfileWindow = new ArticulationProfileWindow(_glove);
                            // Starts closed; it is opened by the calibration button or by a switch
                            // to CALIBRATE mode.
                            _articulationProfileWindow.SetIsOpen(false);
                            _bodyContent.Add(_articulationProfileWindow);
                            // Making it the last child of _bodyContent draws it above the binding
                            // area and the prompt.
                            _articulationProfileWindow.BringToFront();

                            _articulationCalibrationButton = new UiButton(LocalizeText.Get("Calibration"), () =>
                            {
                                _articulationProfileWindow.SetIsOpen(true);
                            },
                                "icon-calibrate",
                                UiButton.ToggleMode.NO_TOGGLE);

                            _articulationCalibrationButton.AddToClassList("calibrate-button");

                            calibrateContainer.Add(_articulationCalibrationButton);

                            handViewport.Add(calibrateContainer);
                        }

                        // Default Glove we don't display anything.
                        if (_glove == ProfileGlove.LeftDefault || _glove == ProfileGlove.RightDefault)
                        {
                            // Default placeholder gloves return the panel to UNSET, so only the
                            // connection prompt shows.
                            SetUiMode(ProfileMode.UNSET);
                        }
                        else
                        {
                            // Moves to BIND only if the mode is still UNSET; a mode carried over
                            // from the previous glove is kept.
                            SetupUiMode();
                        }

                        // The flag is read once per rebuild. The captured local holds the previous
                        // chart so it can be removed before the new glove's chart is added at the
                        // panel's end.
                        if (FeatureFlagsManager.Flags.Value.Internal)
                        {
                            capacitancesBarChart?.RemoveFromHierarchy();
                            capacitancesBarChart = new CapacitancesBarChart(glove);
                            Add(capacitancesBarChart);
                        }
                    }
                })
                .Select(glove =>
                {
                    // Any Reactive Connections and State handling goes here.
                    static bool CheckReality(GloveState x) => x.IsConnected;

                    // Prepend(false) gives CombineLatest a first value before any BLE state
                    // arrives, so the status row can render with BLE treated as disconnected.
                    Observable<bool> realityObservable = BleManager.GloveState(handedness).Select(CheckReality).Prepend(false);

                    Observable<bool> studioGloveObservable = FeatureFlagsManager.Flags.Select(static (x) => x.StudioGloveMode);
                    // Drops repeated identical connection modes so they do not cause redundant UI
                    // updates.
                    Observable<ConnectionMode> currentConnections = ConnectionManager.CurrentConnectionMode.DistinctUntilChanged();

                    // CombineLatest emits only after all five sources have produced a value, then
                    // again on every change. The HandEngine stream is bound to _glove, which the
                    // Do step has just set.
                    return Observable.CombineLatest(HandEngineConnectionState.ConnectionStatusUpdates(_glove),
                        OpenGloveManager.ConnectionStates.Select(x => x.GetConnectionStatus(handedness)),
                        realityObservable, currentConnections, studioGloveObservable,
                            (handEngineConnectionState, openGloveConnection, isRealityConnected, currentConnectionMode, isStudioGloveMode)
                                => new
                                {
                                    handEngineConnectionState,
                                    openGloveConnection,
                                    isRealityConnected,
                                    currentConnectionMode,
                                    isStudioGloveMode,
                                });
                })
                .Switch()
                .Subscribe(connections =>
                        {
                            // A HandEngine connection only promotes UNSET to BIND. A disconnection
                            // only rewrites the prompt text and never returns the mode to UNSET,
                            // so the new text is visible only while the mode is still UNSET.
                            if (connections.handEngineConnectionState.IsConnected)
                            {
                                SetupUiMode();
                            }
                            else if (connections.isStudioGloveMode)
                            {
                                _connectionText.text = LocalizeText.Get(connections.handEngineConnectionState.Message);
                            }
                            else
                            {
                                // The composed sentence is passed as the lookup key, so each
                                // handedness needs its own localized entry.
                                _connectionText.text = LocalizeText.Get($"Please Connect a {handedness.ToString().ToCapitalized()} Glove");
                            }

                            handEngineConnectionDisplay.ConnectionState = connections.handEngineConnectionState;
                            // The HandEngine icon shows only in studio glove mode, while the
                            // battery, BLE icon and the divider between them show only outside it.
                            handEngineConnectionDisplay.SetDisplay(connections.isStudioGloveMode);

                            // Battery level is shown only when not in studio mode and the glove is
                            // connected over BLE.
                            batteryDisplay.SetDisplay(!connections.isStudioGloveMode && connections.isRealityConnected);
                            realityDivider.SetDisplay(!connections.isStudioGloveMode && connections.isRealityConnected);

                            bleConnectionDisplay.ConnectionState = connections.isRealityConnected ? ConnectionState.Connected() : BLE_DISCONNECTED;
                            bleConnectionDisplay.SetDisplay(!connections.isStudioGloveMode);

                            steamVrConnectionDisplay.ConnectionState = connections.openGloveConnection;

                            // In studio mode, SteamVR connection is via the HandEngine rather than the SteamVR UDP server.
                            bool isSteamVrDisconnected = connections.isStudioGloveMode
                                ? connections.handEngineConnectionState.IsConnected && !connections.openGloveConnection.IsConnected
                                : !connections.openGloveConnection.IsConnected;
                            // In studio mode the label shows only if HandEngine is connected but
                            // OpenGlove is not. For example, HandEngine connected with OpenGlove
                            // disconnected shows it, and HandEngine disconnected hides it. Outside
                            // studio mode it shows whenever OpenGlove is disconnected.
                            steamVrConnectionDisplay.DisplayLabel(isSteamVrDisconnected);

                            // The SteamVR icon and its divider appear only in STEAMVR connection
                            // mode.
                            steamVrConnectionDisplay.SetDisplay(connections.currentConnectionMode == ConnectionMode.STEAMVR);
                            connectionsDivider.SetDisplay(connections.currentConnectionMode == ConnectionMode.STEAMVR);
                        })
                .AddTo(_subscriptions);

            // Detaching the element from its panel disposes the subscriptions.
            this.RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        /// <summary>
        /// Promotes UNSET to BIND and leaves BIND or CALIBRATE untouched, so connection updates
        /// never override a calibration prompt.
        /// </summary>
        private void SetupUiMode()
        {
            // Only Set to Bind mode if not already set.
            if (_mode != ProfileMode.UNSET)
            {
                return;
            }

            SetUiMode(ProfileMode.BIND);
        }

        /// <summary>
        /// Applies a mode by toggling the prompt, the binding area and the articulation window. A
        /// repeated identical mode returns early, so streams that emit the same mode many times
        /// cause no work.
        /// </summary>
        private void SetUiMode(ProfileMode mode)
        {
            // Only set to new mode if it's different
            if (_mode == mode)
            {
                return;
            }
            _mode = mode;

            switch (mode)
            {
                case ProfileMode.UNSET:
                    _connectionText.SetDisplay(true);
                    _bindingAndOutput.SetDisplay(false);

                    // Null when the glove is not a REALITY glove, so there is no window to close.
                    _articulationProfileWindow?.SetIsOpen(false);
                    return;
                case ProfileMode.BIND:
                    // Hide the Connection Text.
                    _connectionText.SetDisplay(false);

                    // Show the Binding and Output.
                    _bindingAndOutput.SetDisplay(true);

                    _articulationProfileWindow?.SetIsOpen(false);
                    return;
                // Same layout as BIND, but it also opens the articulation window. For gloves
                // without a window it behaves exactly like BIND.
                case ProfileMode.CALIBRATE:
                    // Hide the Connection Text.
                    _connectionText.SetDisplay(false);

                    // Show the Binding and Output.
                    _bindingAndOutput.SetDisplay(true);

                    _articulationProfileWindow?.SetIsOpen(true);
                    return;
            }

            // Invalid State.
            throw new System.Exception($"Unexpected profile mode: {mode}");
        }

        protected void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// Ends all constructor subscriptions and removes the detach handler so it cannot fire
        /// again for this element.
        /// </summary>
        public void Dispose()
        {
            _subscriptions?.Dispose();
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            System.GC.SuppressFinalize(this);
        }
    }
}
