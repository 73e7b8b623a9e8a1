/*
 * Turns the Open SDK sensor and slider streams into a single stream of user-facing connection
 * states for one glove. Four inputs are built: sensor data from any glove, sensor data from this
 * glove, sliders from any glove and sliders from this glove. WithTimeout wraps each one so it
 * reads connected while samples flow and falls back to a fixed disconnected state after a second
 * of silence. CombineLatest then picks the most specific message from the four, and the result is
 * filtered for repeats and debounced.
 */
using System;
using CytaZo.Pipeline;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class HandEngineConnectionState : MonoBehaviour, IDisposable
    {
        private readonly CompositeDisposable _subscriptions = new();

        public static readonly ConnectionState HandEngineDisconnected =
            ConnectionState.Disconnected("Check if Hand Engine is Running with the Open SDK Turned On.");

        public static readonly ConnectionState NoCapacitances =
            ConnectionState.Disconnected("Sensor Data not Available.");

        public static readonly ConnectionState NoSliders =
            ConnectionState.Disconnected("Enable Open SDK animation/slider/all in Hand Engine Settings.");

        public static readonly ConnectionState NotCalibrated =
            ConnectionState.Disconnected("Please Calibrate your Glove in Hand Engine.");

        public static readonly ConnectionState NoRightGlove =
            ConnectionState.Disconnected("Please Connect a Right Glove to Hand Engine.");

        public static readonly ConnectionState NoLeftGlove =
            ConnectionState.Disconnected("Please Connect a Left Glove to Hand Engine.");

        public static readonly ConnectionState NoGloveUnknownHandedness =
            ConnectionState.Disconnected("Please Connect a Glove to Hand Engine.");

        /// <summary>
        /// One second without a sample counts as a lost source.
        /// </summary>
        private static readonly TimeSpan DisconnectedTimeoutMs = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Returns glove connection status given a specific glove
        /// Specific glove has higher priority than currently streaming global
        /// However if specific glove is connected and not available, then global state will be shown
        /// </summary>
        public static Observable<ConnectionState> ConnectionStatusUpdates(ProfileGlove glove)
        {
            // Starts at HandEngineDisconnected because nothing has been heard yet, and times out
            // to NoCapacitances once samples stop.
            var globalCapacitanceStatus = WithTimeout(
                OpenSDKReceiver.SensorData.Select(_ => ConnectionState.Connected()),
                HandEngineDisconnected,
                NoCapacitances
            );

            // Start and timeout states are both NoCapacitances, so before this glove's first
            // sample it reads as missing sensor data.
            var capacitanceStatus = WithTimeout(
                OpenSDKReceiver.SensorData.Where(x => x.ProfileGlove == glove).Select(_ => ConnectionState.Connected()),
                NoCapacitances,
                NoCapacitances
            );

            var globalSliderStatus = WithTimeout(
                OpenSDKReceiver.HandSlider.Select(_ => ConnectionState.Connected()),
                HandEngineDisconnected,
                NoSliders
            );

            var globalSliderDatasource = OpenSDKReceiver.HandSlider.Where(x => x.ProfileGlove == glove);

            // A slider sample from this glove counts as connected only when it comes from a
            // calibrated glove; otherwise it carries NotCalibrated, which the combiner can pass on
            // as the reason.
            var sliderStatus = WithTimeout(
                globalSliderDatasource.Select(x => x.IsFromHandEngineCalibratedGlove() ? ConnectionState.Connected() : NotCalibrated),
                NoSliders,
                NoSliders
            );

            // CombineLatest emits only once all four inputs have a value; the prepended start
            // state in WithTimeout gives each input a value at once, so a state comes out on
            // subscription.
            var connectionState = Observable.CombineLatest(
                    globalCapacitanceStatus,
                    capacitanceStatus,
                    globalSliderStatus,
                    sliderStatus,
                    (globalCapacitanceStatus,
                        capacitanceStatus,
                        globalSliderStatus,
                        sliderStatus) =>
                    {
                        var globalCapacitanceOk = globalCapacitanceStatus.IsConnected;
                        var capacitanceOk = capacitanceStatus.IsConnected;

                        var globalSlidersOk = globalSliderStatus.IsConnected;
                        var slidersOk = sliderStatus.IsConnected;

                        // Capacitances
                        if (capacitanceOk)
                        {
                            // has capacitances
                            if (slidersOk)
                            {
                                // has capacitances
                                // has sliders
                                // = all checks pass
                                return ConnectionState.Connected();
                            }

                            // has capacitances
                            // no sliders

                            if (globalCapacitanceOk)
                            {
                                // Sensor data flows both globally and for this glove, but this
                                // glove's sliders are missing or uncalibrated, so the slider state
                                // (NoSliders or NotCalibrated) explains why.
                                return sliderStatus;
                            }

                            // If no glove is sending sliders at all, Hand Engine itself is treated
                            // as not streaming.
                            if (!globalSlidersOk)
                            {
                                return HandEngineDisconnected;
                            }
                        }
                        else if (!globalCapacitanceOk)
                        {
                            // no capacitances (globally)
                            if (!globalSlidersOk)
                            {
                                // Nothing from either global stream means Hand Engine is not
                                // reachable.
                                return HandEngineDisconnected;
                            }

                            if (slidersOk)
                            {
                                // Sliders arrive for this glove while no glove sends sensor data,
                                // so the sensor state (NoCapacitances) is shown.
                                return capacitanceStatus;
                            }
                        }
                        else if (slidersOk)
                        {
                            // no capacitances (for this glove)
                            // has sliders
                            return capacitanceStatus;
                        }

                        // All remaining combinations land here. Example: a left glove with neither
                        // sensor data nor sliders of its own, while other gloves stream sensor
                        // data, gives NoLeftGlove.
                        return glove.Handedness switch
                        {
                            Handedness.LEFT => NoLeftGlove,
                            Handedness.RIGHT => NoRightGlove,
                            _ => NoGloveUnknownHandedness
                        };
                    })
                .DistinctUntilChanged()
                .Debounce(TimeSpan.FromMilliseconds(200));

            // Because of the 200 ms debounce, a state reaches subscribers only after it has held
            // for that long, so brief flips between inputs settle first.
            return connectionState;
        }

        /// <summary>
        /// Merges the source, prefixed by startWith, with a debounced copy that emits timeoutWith
        /// only once the source has been quiet for DisconnectedTimeoutMs. Example: with samples
        /// every 20 ms the stream stays connected; if they stop at 5 s, timeoutWith is emitted at 6
        /// s, and the next sample switches it back. The source is subscribed once by each branch.
        /// </summary>
        private static Observable<ConnectionState> WithTimeout(Observable<ConnectionState> observable, ConnectionState startWith, ConnectionState timeoutWith)
        {
            return Observable.Merge(
                observable.Prepend(startWith),
                observable.Debounce(DisconnectedTimeoutMs).Select(_ => timeoutWith)
            );
        }

        private void OnDisable()
        {
            // Disabling the component disposes its subscription container through Dispose.
            Dispose();
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
