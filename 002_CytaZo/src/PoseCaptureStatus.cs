/*
 * Pose capture progress; UNKNOWN is zero, then stages follow in capture order.
 */
namespace CytaZo
{
    public enum PoseCaptureStatus
    {
        UNKNOWN,
        UNCAPTURED,
        PRECAPTURE,
        CAPTURING,
        CAPTURED
    }
}
