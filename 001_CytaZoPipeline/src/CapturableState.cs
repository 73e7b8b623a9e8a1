/*
 * Mutable progress record for one capturable, updated in place by ArticulationState. ToString
 * prints, for example, "Key-CAPTURING-50%-30/60".
 */
namespace CytaZo.Pipeline
{
    public class CapturableState<T>
    {
        public T Id;
        public PoseCaptureStatus Status;

        public float CaptureProgress;
        public int FramesCapturedCount;

        public int FramesTotalForCapture;

        public override string ToString()
        {
            return $"{Id}-{Status}-{CaptureProgress}%-{FramesCapturedCount}/{FramesTotalForCapture}";
        }
    }

}
