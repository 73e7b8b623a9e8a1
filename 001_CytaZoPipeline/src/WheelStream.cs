/*
 * Turns each wheel change into an OSC message at the wheel address that carries the wheel type as
 * an int and the delta; changes are moved onto the thread pool before the message is built.
 */
using R3;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Sends OSC messages when the user adjusts a wheel.
    /// </summary>
    public class WheelStream : IOscMessageStream
    {
        public Observable<byte[]> Stream { get; }

        public WheelStream()
        {
            Stream = WheelModel.WheelChanged.ObserveOnThreadPool()
                .Select(change => WheelMessage(change.Item1, change.Item2));
        }

        private byte[] WheelMessage(WheelType type, float delta)
        {
            return OscMessage.Construct(OpenSdkAddressesV1.WHEEL, new object[]
            {
                (int)type,
                delta
            });
        }
    }
}
