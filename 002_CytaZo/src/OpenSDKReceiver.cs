using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CoreOSC.IO;
using CytaZo.Pipeline;
using R3;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Receives Studio gloves' streams from Hand Engine. Main switches its GameObject on while the
    /// StudioGloveMode flag is set.
    /// Hand Engine's Open SDK sends OSC over UDP on this PC to the Open SDK port. Each message
    /// starts with the header the app's own Open SDK messages carry (i timecode, i performer id,
    /// i handedness 1 left 2 right, s glove id, s glove revision: REV_G or REALITY), then:
    /// /v1/sensor_data/all: orientation x y z w, accelerometer x y z, gyroscope x y z, then one
    /// float per capacitance sensor; /v1/animation/slider/all: one float per OpenSDKSlider, in its
    /// order from THUMBBEND1 to GLOBALSPLAY.
    /// </summary>
    public class OpenSDKReceiver : MonoBehaviour
    {
        /// <summary>
        /// Frames and sliders are raised on the listening thread, as the BLE gloves' frames are.
        /// </summary>
        public static readonly Subject<GloveSensorData> SensorData = new();
        public static readonly Subject<HandSlider> HandSlider = new();

        private const string SENSOR_DATA = "/v1/sensor_data/all";
        private const string SLIDERS = "/v1/animation/slider/all";
        private const int HEADER_LENGTH = 5;

        private UdpClient _udpClient;
        private CancellationTokenSource _cancellationTokenSource;
        private Task _listenTask;

        private void OnEnable()
        {
            Logger.Log($"{nameof(OpenSDKReceiver)} is listening for Hand Engine on port {OpenSdkClient.OPEN_SDK_PORT}");
            _udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, OpenSdkClient.OPEN_SDK_PORT));
            _cancellationTokenSource = new CancellationTokenSource();
            _listenTask = ListenAsync(_udpClient, _cancellationTokenSource.Token);
        }

        private void OnDisable()
        {
            // Cancelling ends the wait, closing the socket ends the receive nobody awaits.
            _cancellationTokenSource?.Cancel();
            _udpClient?.Dispose();
            _listenTask?.Wait();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            _udpClient = null;
            _listenTask = null;
        }

        private static async Task ListenAsync(UdpClient udpClient, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var receiveTask = udpClient.ReceiveMessageAsync();
                    await Task.WhenAny(receiveTask, Task.Delay(Timeout.Infinite, token)).ConfigureAwait(false);
                    if (token.IsCancellationRequested) break;
                    HandleOscMessage(await receiveTask);
                }
                catch (Exception e)
                {
                    // One bad message is logged and the next is read.
                    Logger.LogError(e);
                }
            }
        }

        private static void HandleOscMessage(CoreOSC.OscMessage message)
        {
            var arguments = message.Arguments.ToArray();
            if (message.Address.Value is not (SENSOR_DATA or SLIDERS)) return;
            if (!OscUtils.TryGetHandedness((int)arguments[2], out var handedness)) return;
            var glove = ProfileGlove.Build((int)arguments[1], handedness, (string)arguments[3], Enum.Parse<GloveRevision>((string)arguments[4]));
            var timecode = (int)arguments[0];
            var values = arguments.Skip(HEADER_LENGTH).Cast<float>().ToArray();

            if (message.Address.Value == SENSOR_DATA)
            {
                var orientation = new GloveOrientation(
                    new System.Numerics.Quaternion(values[0], values[1], values[2], values[3]),
                    new System.Numerics.Vector3(values[4], values[5], values[6]),
                    new System.Numerics.Vector3(values[7], values[8], values[9]));
                SensorData.OnNext(new GloveSensorData(glove, timecode, 0, values.Skip(10).ToArray(), orientation));
                return;
            }

            float Slider(OpenSDKSlider slider) => values[(int)slider - (int)OpenSDKSlider.THUMBBEND1];
            HandSlider.OnNext(new HandSlider(glove, timecode, new SliderValues(
                thumbBend1: Slider(OpenSDKSlider.THUMBBEND1), thumbBend2: Slider(OpenSDKSlider.THUMBBEND2),
                thumbBend3: Slider(OpenSDKSlider.THUMBBEND3), thumbSplay: Slider(OpenSDKSlider.THUMBSPLAY),
                indexBend1: Slider(OpenSDKSlider.INDEXBEND1), indexBend2: Slider(OpenSDKSlider.INDEXBEND2),
                indexBend3: Slider(OpenSDKSlider.INDEXBEND3), middleBend1: Slider(OpenSDKSlider.MIDDLEBEND1),
                middleBend2: Slider(OpenSDKSlider.MIDDLEBEND2), middleBend3: Slider(OpenSDKSlider.MIDDLEBEND3),
                ringBend1: Slider(OpenSDKSlider.RINGBEND1), ringBend2: Slider(OpenSDKSlider.RINGBEND2),
                ringBend3: Slider(OpenSDKSlider.RINGBEND3), pinkyBend1: Slider(OpenSDKSlider.PINKYBEND1),
                pinkyBend2: Slider(OpenSDKSlider.PINKYBEND2), pinkyBend3: Slider(OpenSDKSlider.PINKYBEND3),
                indexSplay: Slider(OpenSDKSlider.INDEXSPLAY), middleSplay: Slider(OpenSDKSlider.MIDDLESPLAY),
                ringSplay: Slider(OpenSDKSlider.RINGSPLAY), pinkySplay: Slider(OpenSDKSlider.PINKYSPLAY),
                globalSplay: Slider(OpenSDKSlider.GLOBALSPLAY))));
        }
    }
}
