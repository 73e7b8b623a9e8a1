/*
 * Names one adjustable slider after UNKNOWN at zero: three bends per digit, a splay per digit, and
 * a global splay; thumb splay sits among the bends, so numeric order is not uniform by digit.
 */
namespace CytaZo
{
    public enum OpenSDKSlider
    {
        UNKNOWN,
        THUMBBEND1,
        THUMBBEND2,
        THUMBBEND3,
        THUMBSPLAY,
        INDEXBEND1,
        INDEXBEND2,
        INDEXBEND3,
        MIDDLEBEND1,
        MIDDLEBEND2,
        MIDDLEBEND3,
        RINGBEND1,
        RINGBEND2,
        RINGBEND3,
        PINKYBEND1,
        PINKYBEND2,
        PINKYBEND3,
        INDEXSPLAY,
        MIDDLESPLAY,
        RINGSPLAY,
        PINKYSPLAY,
        GLOBALSPLAY
    }
}
