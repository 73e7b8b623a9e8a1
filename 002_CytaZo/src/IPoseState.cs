/*
 * Queries button pose state per profile glove: existence, one button's pose by glove and button or
 * by combined key, all poses, and any binding.
 */
using System.Collections.Generic;

namespace CytaZo
{
    public interface IPoseState
    {
        bool HasPoseState(ProfileGlove glove);
        PoseControllerButton GetPoseState(ProfileGlove profileId, ControllerButton button);
        PoseControllerButton GetPoseState(ProfileGloveButton profileButton);
        IEnumerable<PoseControllerButton> GetPoseState(ProfileGlove profileId);
        bool AreAnyPosesBinding(ProfileGlove profileGlove);
    }
}
