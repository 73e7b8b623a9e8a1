/*
 * Looks up a bone's local position for a hand, as a System.Numerics vector rather than a Unity
 * one.
 */
using System.Numerics;
using CytaZo.Pipeline;

namespace CytaZo
{
    public interface IBonePositions
    {
        Vector3 GetLocalPosition(Handedness handedness, Bone bone);
    }
}
