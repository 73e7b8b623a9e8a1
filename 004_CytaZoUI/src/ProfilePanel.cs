/*
 * Builds the UI Toolkit panel for one hand's glove profile. It shows a header with the title and
 * status icons, and a body that switches between a "connect a glove" message and the pose binding
 * and output views. The constructor builds the header and body, then subscribes to three streams,
 * each delivered on Main.MainContext. Glove emissions for this handedness rebuild the body and
 * feed connection states to the header icons. Articulation and pose-capture events call SetUiMode,
 * which picks the visible content. All subscriptions live in one CompositeDisposable that is
 * disposed when the panel detaches.
 */
using System;
using System.Linq;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

using Handedness = CytaZo.Handedness;
using ProfileGlove = CytaZo.Pipeline.ProfileGlove;
using ConnectionMode = CytaZo.ConnectionMode;
using GloveRevision = CytaZo.GloveRevision;
using PoseState = CytaZo.Pipeline.PoseState;
using ConnectionManager = CytaZo.Pipeline.ConnectionManager;
using ArticulationState = CytaZo.Pipeline.ArticulationState;
using PoseCaptureStatus = CytaZo.PoseCaptureStatus;
using FeatureFlagsManager = CytaZo.Pipeline.FeatureFlagsManager;
using AnimationKey = CytaZo.Pipeline.AnimationKey;
using CapturableState = CytaZo.Pipeline.CapturableState<CytaZo.Pipeline.AnimationKey>;
using CapturableStateChange = CytaZo.Pipeline.CapturableStateChange<CytaZo.Pipeline.AnimationKey>;
using ControllerButton = CytaZo.ControllerButton;

namespace CytaZo.UI
{
    /// <summary>
    /// Owns every element it creates and every subscription it makes, and releases the
    /// subscriptions through Dispose.
    /// </summary>
    public class ProfilePanel : VisualElement, IDisposable
    {
        /// <summary>
        /// UNSET shows only the connection text. BIND and CALIBRATE both show the binding view, and
        /// CALIBRATE also opens the articulation window when one exists.
        /// </summary>
        public enum ProfileMode
        {
            UNSET,
            BIND,
            CALIBRATE
        }

        /// <summary>
        /// A single shared state instance that the header's BLE icon uses whenever the glove
        /// reports it is not connected.
        /// </summary>
        public static readonly ConnectionState BLE_DISCONNECTED = ConnectionState.Disconnected("Glove Disconnected.");

        private readonly Label _title;

        private readonly VisualElement _headerContent;
        private readonly VisualElement _bodyContent;

        private readonly VisualElement _bindingAndOutput;

        /// <summary>
        /// Null until the first glove with matching handedness arrives. The Do step assigns it
        /// before any child view is built, so button callbacks created there can read it.
        /// </summary>
        private ProfileGlove _glove;
        /// <summary>
        /// Starts as UNSET, which matches the initial layout: the connection text is visible and
        /// the binding view is hidden.
        /// </summary>
        private ProfileMode _mode = ProfileMode.UNSET;

        /// <summary>
        /// Collects the three pipelines built in the constructor so that Dispose can end all of
        /// them at once.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new();

        private readonly Label _connectionText;

        private UiButton _articulationCalibrationButton;

        private ArticulationProfileWindow _articulationProfileWindow;

        public ProfilePanel(Handedness handedness, Observable<ProfileGlove> glovesObservable)
        {
            AddToClassList("panel");
            AddToClassList("profile-panel");

            _headerContent = ElementFactory.Create<VisualElement>("panel-header", "profile-panel-header", "space-between");
            _title = ElementFactory.Create<Label>("panel-title");
            _title.text = LocalizeText.Get($"{handedness} Glove") ?? "";
            _headerContent.Add(_title);
            // Status row order is battery, divider, BLE, divider, frequency, divider, SteamVR.
            // Each divider is shown and hidden together with the display that it sits beside.
            var connectionVisuals = ElementFactory.Create("statuses-container");
            BatteryDisplay batteryDisplay = new(handedness);
            connectionVisuals.Add(batteryDisplay);
            var realityDivider = ElementFactory.Create("vertical-divider", "secondary-divider");
            connectionVisuals.Add(realityDivider);
            ConnectionDisplay bleConnectionDisplay = new(ConnectionState.Disconnected(), "ble-connection-icon");
            connectionVisuals.Add(bleConnectionDisplay);
            var frequencyDivider = ElementFactory.Create("vertical-divider", "secondary-divider");
            connectionVisuals.Add(frequencyDivider);
            FrequencyDisplay frequencyDisplay = new();
            connectionVisuals.Add(frequencyDisplay);
            var connectionsDivider = ElementFactory.Create("vertical-divider", "secondary-divider");
            connectionVisuals.Add(connectionsDivider);
            ConnectionDisplay steamVrConnectionDisplay = new(ConnectionState.Disconnected(), "steamvr-connection-icon");
            connectionVisuals.Add(steamVrConnectionDisplay);
            _headerContent.Add(connectionVisuals);
            Add(_headerContent);

            VisualElement borderedPanel = ElementFactory.Create<VisualElement>("panel-border");
            _bodyContent = ElementFactory.Create<VisualElement>("panel-body");

            _bindingAndOutput = ElementFactory.Create<VisualElement>("binding-and-output");
            _bodyContent.Add(_bindingAndOutput);

            _connectionText = ElementFactory.Create<Label>("flex-grow", "font-size-medium", "text-middle-center");
            _bodyContent.Add(_connectionText);
            // The binding view starts hidden so the initial layout matches the UNSET mode in
            // _mode.
            _bindingAndOutput.SetDisplay(false);

            borderedPanel.Add(_bodyContent);
            Add(borderedPanel);

            // If any pose of the current glove is CAPTURED, the panel goes to BIND; otherwise it
            // goes to CALIBRATE. For example, a glove whose poses are all uncaptured opens the
            // articulation window, if the glove has one.
            ArticulationState.State
                .ObserveOn(Main.MainContext)
                .Where(x => x.Item1.HasPoseState(_glove))
                .Select(x => x.Item1.GetPoseState(_glove).Any(p => p.Status == PoseCaptureStatus.CAPTURED))
                .Select(areArticulationsTrained => areArticulationsTrained ? ProfileMode.BIND : ProfileMode.CALIBRATE)
                .Subscribe(SetUiMode)
                .AddTo(_subscriptions);

            // When a capture starts for the current glove, the panel is forced back to BIND, which
            // closes the articulation window.
            PoseState.State
                .ObserveOn(Main.MainContext)
                .Where(x => x.Item1.HasPoseState(_glove) && x.Item2.IsForGlove(_glove) && x.Item2.IsPoseStartCapturingEvent())
                .Subscribe(_ => SetUiMode(ProfileMode.BIND))
                .AddTo(_subscriptions);

            // Captured by the lambda below so that each rebuild can remove the chart the previous
            // rebuild added.
            CapacitancesBarChart capacitancesBarChart = null;

            // The Do step rebuilds the body. Its early return only leaves that lambda, so a
            // repeated glove still reaches Select, and Switch drops the earlier combined stream
            // for the new one. Prepend(false) lets CombineLatest emit before the BLE state has
            // reported anything, because CombineLatest waits for every source to emit once.
            glovesObservable
                .ObserveOn(Main.MainContext)
                .Where(glove => glove.Handedness == handedness)
                .Do(glove =>
                {
                    // we set the glove here so we can assume that it's set if we're calling through a button
                    // we don't want to redo the ui if we're setting to the same glove
                    if (_glove == glove) return;
                    Debug.Log($"Regenenerating profile panel for ${glove}");
                    _glove = glove;

                    // clear and readd everything
                    _bindingAndOutput.Clear();
                    // The articulation window is a child of _bodyContent, not of
                    // _bindingAndOutput, so the Clear above leaves it in place and it must be
                    // removed here.
                    _articulationProfileWindow?.RemoveFromHierarchy();
                    _articulationProfileWindow = null;
                    SelectedPoseList posesPanel = new(_glove);
                    _bindingAndOutput.Add(posesPanel);

                    var verticalDivider = ElementFactory.Create("horizontal-divider", "primary-divider");
                    _bindingAndOutput.Add(verticalDivider);

                    // post-processing/controller output panel and profile control panel
                    var postProcessingControllerOutputColumn = ElementFactory.Create("pose-list-and-controller");
                    // Only the right hand adds the extra class to this column.
                    if (glove.Handedness == Handedness.RIGHT)
                    {
                        postProcessingControllerOutputColumn.AddToClassList("right-panel");
                    }

                    _bindingAndOutput.Add(postProcessingControllerOutputColumn);

                    ControllerOutputPanel controllerOutput = new(_glove);
                    postProcessingControllerOutputColumn.Add(controllerOutput);

                    HandViewport viewport = new(glove.Handedness, ViewportType.USER);
                    postProcessingControllerOutputColumn.Add(viewport);

                    // Only REALITY gloves get the calibration window and button. For other
                    // revisions the window stays null and the button keeps any earlier value, or
                    // stays null, which is why SetUiMode uses '?.'.
                    if (glove.Revision == GloveRevision.REALITY)
                    {
                        VisualElement calibrateContainer = ElementFactory.Create("calibrate-container");
                        // The window starts closed and is brought to the front so that, when it is
                        // opened, it sits on top of the other body content.
                        _articulationProfileWindow = new ArticulationProfileWindow(_glove);
                        _articulationProfileWindow.SetIsOpen(false);
                        _bodyContent.Add(_articulationProfileWindow);
                        _articulationProfileWindow.BringToFront();
                        _articulationCalibrationButton = new UiButton(
                            LocalizeText.Get("Calibration"),
                            () => _articulationProfileWindow.SetIsOpen(true),
                            "icon-calibrate"
                        );
                        _articulationCalibrationButton.AddToClassList("calibrate-button");
                        calibrateContainer.Add(_articulationCalibrationButton);
                        viewport.Add(calibrateContainer);
                    }

                    // Default gloves go to UNSET and show the connect message. Any other glove
                    // moves to BIND only if the mode is still UNSET, so a mode set earlier by the
                    // articulation stream is kept.
                    if (_glove == ProfileGlove.LeftDefault || _glove == ProfileGlove.RightDefault)
                    {
                        SetUiMode(ProfileMode.UNSET);
                    }
                    else
                    {
                        SetupUiMode();
                    }

                    // The flag is read once per rebuild. If it later turns off, a chart that was
                    // already added stays until the next rebuild that has the flag on.
                    if (FeatureFlagsManager.Flags.Value.Internal)
                    {
                        capacitancesBarChart?.RemoveFromHierarchy();
                        capacitancesBarChart = new CapacitancesBarChart(glove);
                        Add(capacitancesBarChart);
                    }
                })
                .Select(glove =>
                    Observable.CombineLatest(
                        OpenGloveManager.ConnectionStates.Select(x => x.GetConnectionStatus(handedness)),
                        BleManager.GloveState(handedness).Select(x => x.IsConnected).Prepend(false),
                        ConnectionManager.CurrentConnectionMode.DistinctUntilChanged(),
                        (openGloveConnection, isRealityConnected, currentConnectionMode) => new
                        {
                            openGloveConnection,
                            isRealityConnected,
                            currentConnectionMode
                        }))
                .Switch()
                .Subscribe(connections =>
                {
                    // Runs once for each combined emission of the most recent glove. The message
                    // is rewritten every time, even while it is hidden.
                    _connectionText.text = LocalizeText.Get("Please Connect a " + handedness.ToString().ToCapitalized() + " Glove");
                    batteryDisplay.SetDisplay(connections.isRealityConnected);
                    realityDivider.SetDisplay(connections.isRealityConnected);
                    bleConnectionDisplay.ConnectionState = connections.isRealityConnected
                        ? ConnectionState.Connected()
                        : BLE_DISCONNECTED;

                    // The frequency readout needs both a connected glove and the Internal flag.
                    // For example, a connected glove with Internal off hides it.
                    bool isInternal = connections.isRealityConnected && FeatureFlagsManager.Flags.Value.Internal;
                    frequencyDivider.SetDisplay(isInternal);
                    frequencyDisplay.SetDisplay(isInternal);

                    steamVrConnectionDisplay.ConnectionState = connections.openGloveConnection;
                    // DisplayLabel receives true exactly when the SteamVR connection reports that
                    // it is not connected.
                    var hideSteamVrLabels = !connections.openGloveConnection.IsConnected;
                    steamVrConnectionDisplay.DisplayLabel(hideSteamVrLabels);
                    // The SteamVR icon and its divider are shown only in STEAMVR connection mode,
                    // whatever that connection's own state is.
                    steamVrConnectionDisplay.SetDisplay(connections.currentConnectionMode == ConnectionMode.STEAMVR);
                    connectionsDivider.SetDisplay(connections.currentConnectionMode == ConnectionMode.STEAMVR);

                    // Reads the field rather than the stream value, so it uses the glove that the
                    // most recent Do step assigned.
                    frequencyDisplay.SetGlove(_glove);
                })
                .AddTo(_subscriptions);

            // Detaching from the panel disposes this element, which ends every subscription above.
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        /// <summary>
        /// Leaves any mode that has already been chosen alone and only moves from UNSET to BIND.
        /// </summary>
        private void SetupUiMode()
        {
            if (_mode != ProfileMode.UNSET) return;
            SetUiMode(ProfileMode.BIND);
        }

        /// <summary>
        /// Returns early when the mode is unchanged, so the displays are touched only on an actual
        /// change.
        /// </summary>
        private void SetUiMode(ProfileMode mode)
        {
            if (_mode == mode) return;
            _mode = mode;
            switch (mode)
            {
                case ProfileMode.UNSET:
                    _connectionText.SetDisplay(true);
                    _bindingAndOutput.SetDisplay(false);
                    _articulationProfileWindow?.SetIsOpen(false);
                    break;
                case ProfileMode.BIND:
                    _connectionText.SetDisplay(false);
                    _bindingAndOutput.SetDisplay(true);
                    _articulationProfileWindow?.SetIsOpen(false);
                    break;
                case ProfileMode.CALIBRATE:
                    _connectionText.SetDisplay(false);
                    _bindingAndOutput.SetDisplay(true);
                    _articulationProfileWindow?.SetIsOpen(true);
                    break;
                default:
                    // Only reachable for a value outside the three declared modes, for example one
                    // made by casting an integer.
                    throw new Exception($"Unexpected profile mode: {mode}");
            }
        }

        protected void OnDetachFromPanel(DetachFromPanelEvent evt) => Dispose();

        public void Dispose()
        {
            // Disposing the subscriptions stops further SetUiMode calls and header updates from
            // these streams.
            _subscriptions?.Dispose();
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
