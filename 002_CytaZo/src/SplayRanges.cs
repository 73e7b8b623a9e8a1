/*
 * Serializable holder of one min/max Range for each of the four splaying fingers. Its indexer maps
 * a Digit to the matching field so callers can loop over digits; Digit.Little maps to the Pinky
 * field. Any other Digit value throws ArgumentOutOfRangeException for both reads and writes.
 */
using System;

namespace CytaZo
{
    [Serializable]
    public struct SplayRanges
    {
        public Range Index;
        public Range Middle;
        public Range Ring;
        public Range Pinky;

        public Range this[Digit digit]
        {
            // The readonly getter lets the indexer be read on readonly instances. Because this is
            // a struct, writing through the indexer changes only the copy it is called on.
            readonly get => digit switch
            {
                Digit.Index => Index,
                Digit.Middle => Middle,
                Digit.Ring => Ring,
                Digit.Little => Pinky,
                _ => throw new ArgumentOutOfRangeException(nameof(digit), digit, null)
            };
            set
            {
                switch (digit)
                {
                    case Digit.Index:
                        Index = value;
                        break;
                    case Digit.Middle:
                        Middle = value;
                        break;
                    case Digit.Ring:
                        Ring = value;
                        break;
                    case Digit.Little:
                        Pinky = value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(digit), digit, null);
                }
            }
        }
    }
}
