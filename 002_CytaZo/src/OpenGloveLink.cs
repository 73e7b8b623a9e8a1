/*
 * Connects to one hand's OpenGloves named pipe, writes serialized InputData frames to it and reads
 * haptic messages back. The constructor starts an asynchronous connect. On success, a background
 * read loop assembles fixed-size Output messages, validates the haptics and republishes them on
 * the main thread through the static HapticsUpdated subject. Connection state lives in _status and
 * is exposed as Status, which drops consecutive duplicates; Write and Dispose can also move it to
 * a disconnected state.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CytaZo.Pipeline;
using R3;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CytaZo
{
    public class OpenGloveLink : IDisposable
    {
        /// <summary>
        /// Static, so every link publishes into one stream; each event carries the handedness of
        /// the link that read it.
        /// </summary>
        public static readonly Subject<HapticFeedback> HapticsUpdated = new Subject<HapticFeedback>();

        public static readonly string PipeVersion = "v3";
        private readonly System.IO.Pipes.NamedPipeClientStream _pipe;
        private readonly string _pipeName;
        private readonly Handedness _handedness;
        private readonly ReactiveProperty<ConnectionState> _status = new ReactiveProperty<ConnectionState>(OpenGloveManager.IdleStatus);
        private static readonly ConnectionState DisconnectedFailedToConnect = ConnectionState.Disconnected(OpenGloveManager.DisconnectedFailedToConnect);
        private static readonly ConnectionState Connecting = ConnectionState.Connecting(OpenGloveManager.Connecting);
        public Observable<ConnectionState> Status;

        public OpenGloveLink(Handedness handedness)
        {
            Status = _status.AsObservable().DistinctUntilChanged();
            
            _handedness = handedness;
            var opengloveHandedness = handedness.ToOpenGloveString();
            // The pipe is on the local machine ("."), with the protocol version and the hand's
            // OpenGloves string in its name.
            _pipeName = "vrapplication\\input\\glove\\" + PipeVersion + "\\" + opengloveHandedness;
            _pipe = new System.IO.Pipes.NamedPipeClientStream(
                ".",
                _pipeName,
                System.IO.Pipes.PipeDirection.InOut,
                System.IO.Pipes.PipeOptions.Asynchronous
            );
            // The token source must exist before ConnectToPipeAsync runs, because the read loop
            // started from there takes its token.
            _cancellationTokenSource = new CancellationTokenSource();

            // Set to Connecting before the connect starts so that Write calls arriving during the
            // attempt do not mark the link as failed.
            _status.Value = Connecting;
            ConnectToPipeAsync(_cancellationTokenSource.Token);
        }
            
        private readonly CancellationTokenSource _cancellationTokenSource;

        public void Write(InputData input)
        {
            // Frames written before the pipe connects are dropped, not queued.
            if (!_pipe.IsConnected)
            {
                if (!_status.Value.Equals(Connecting))
                {
                    _status.Value = DisconnectedFailedToConnect;
                }
                return;
            }

            try
            {
                // ✅ Serialize immediately before writing
                int size = Marshal.SizeOf(input);
                byte[] byteArray = new byte[size];

                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(input, ptr, true);
                Marshal.Copy(ptr, byteArray, 0, size);
                Marshal.FreeHGlobal(ptr);

                _pipe.Write(byteArray, 0, size);
            }
            catch (Exception e)
            {
                // Any exception during serialization or writing marks the link as disconnected.
                Debug.LogWarning($"Failed to send data to OpenGlove {e}");
                _status.Value = DisconnectedFailedToConnect;
            }
        }
        /// <summary>
        /// This method is async void, so every exception must be caught inside. A timeout,
        /// cancellation or error falls through to the IsConnected check below, which decides the
        /// final state.
        /// </summary>
        async void ConnectToPipeAsync(CancellationToken cancellationToken)
        {
            try
            {
                Debug.Log($"Connecting to {_handedness} hand pipe...");
                // Waits up to 5000 ms for the server side of the pipe.
                await _pipe.ConnectAsync(5000, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Debug.Log("Connection attempt cancelled.");
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Could not connect to OpenGloves on {_pipeName}: {e.Message}");
            }
    
            if (_pipe.IsConnected)
            {
                Debug.Log($"Connected to OpenGloves. Can Write:{_pipe.CanWrite}. Can Read:{_pipe.CanRead}");
                _status.Value = ConnectionState.Connected();
                // The read loop runs on a thread-pool thread, which is why haptic events are
                // passed back through Main.RunOnMainThread.
                Task.Run(() => ReadLoopAsync(_cancellationTokenSource.Token));
            }
            else
            {
                Debug.Log($"Connection to OpenGloves failed");
                _status.Value = ConnectionState.Disconnected(OpenGloveManager.DisconnectedFailedToConnect);
            }
        }

        async Task ReadLoopAsync(CancellationToken token)
        {
            // Every message is one fixed-size Output struct, and its unmanaged size sets how many
            // bytes are collected before parsing.
            int expectedSize = Marshal.SizeOf<Output>();
            byte[] readArray = new byte[expectedSize];
            int offset = 0;

            while (!token.IsCancellationRequested && _pipe.IsConnected)
            {
                try
                {
                    // A short read is kept and completed by the following reads, so a message
                    // split across two reads is still parsed whole. A read of 0 bytes loops again
                    // while the pipe still reports connected.
                    var numBytes = await _pipe.ReadAsync(readArray, offset, expectedSize - offset, token);
                    if (numBytes == 0) continue;
                    offset += numBytes;
                    if (offset != expectedSize)
                    {
                        continue;
                    }
                    // The offset is reset before parsing so the next message fills the buffer from
                    // the start.
                    offset = 0;
                        if (TryParseHapticFeedback(readArray, out var haptic))
                        {
                            Main.RunOnMainThread(() =>
                            {
                                HapticsUpdated.OnNext(new HapticFeedback(_handedness, haptic.Amplitude, haptic.Duration));
                            });    
                        }

                }
                catch (OperationCanceledException)
                {
                    // After a cancellation, the loop condition sees the cancelled token and exits;
                    // any other exception ends the loop at once.
                    Debug.LogWarning($"Haptic reading cancelled.");
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error reading haptics from pipe ({_handedness}):\n{ex.Message}");
                    break;
                }
            }
        }

        public const float MIN_EXCLUSIVE_HAPTIC_AMPLITUDE = 0f;
        public const float MAX_INCLUSIVE_HAPTIC_AMPLITUDE = 1f;
        public const float MIN_INCLUSIVE_HAPTIC_DURATION = 0f;

        /// <summary>
        /// Returns false silently for non-haptic messages. It returns false with a logged error
        /// when amplitude is outside (0, 1] or duration is negative. On success, amplitude is
        /// scaled by 255 and truncated to a byte, and duration is multiplied by 1000, so amplitude
        /// 0.5 and duration 0.2 give (127, 200).
        /// </summary>
        public static bool TryParseHapticFeedback(byte[] byteArray, out (byte Amplitude, float Duration) haptic)
        {
            haptic = default;
            var output = OutputDeserializer.Deserialize(byteArray);
            if (output.type != OutputDataType.Haptic) return false;

            var hapticData = output.data.haptic_data;
            var validAmplitude = hapticData.amplitude > MIN_EXCLUSIVE_HAPTIC_AMPLITUDE &&
                                 hapticData.amplitude <= MAX_INCLUSIVE_HAPTIC_AMPLITUDE;
            var validDuration = hapticData.duration >= MIN_INCLUSIVE_HAPTIC_DURATION;

            string logMessage = string.Empty;
            if (!validAmplitude)
            {
                logMessage +=
                    $"Haptic Amplitude out of range (Should be: {MIN_EXCLUSIVE_HAPTIC_AMPLITUDE}-{MAX_INCLUSIVE_HAPTIC_AMPLITUDE}, is: {hapticData.amplitude})\n";
            }

            if (!validDuration)
            {
                logMessage +=
                    $"Haptic Duration invalid (Should be: >= {MIN_INCLUSIVE_HAPTIC_DURATION}, is: {hapticData.duration})\n";
            }

            if (!validAmplitude || !validDuration)
            {
                Debug.LogError(logMessage.TrimEnd());
                return false;
            }

            haptic = ((byte)(0xFF * hapticData.amplitude), hapticData.duration * 1000f);
            return true;
        }

        public void Dispose()
        {
            // Cancelling first lets the read loop stop on its token before the pipe is disposed;
            // the final status is a disconnected state.
            _cancellationTokenSource.Cancel();
            _pipe?.Dispose();
            Debug.Log($"Disposing OpenGloveLink for the {_handedness} glove");
            _status.Value = DisconnectedFailedToConnect;
        }
    }
}
