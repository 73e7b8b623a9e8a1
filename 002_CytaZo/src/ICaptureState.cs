/*
 * Generic queries over capture state per profile glove: whether any state exists, one capturable's
 * state by glove and item or by combined key, all states, and whether any is binding.
 */
using System.Collections.Generic;
using CytaZo.Pipeline;

namespace CytaZo
{
    public interface ICaptureState<T> {
        bool HasPoseState(ProfileGlove glove);
        CapturableState<T> GetPoseState(ProfileGlove profileId, T capturable);
        bool HasPoseState(ProfileGloveCapturable<T> gloveCapturable);
        CapturableState<T> GetPoseState(ProfileGloveCapturable<T> gloveCapturable);
        IEnumerable<CapturableState<T>> GetPoseState(ProfileGlove profileId);
        bool AreAnyPosesBinding(ProfileGlove profileGlove);
    }
}
