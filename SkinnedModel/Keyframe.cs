using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Sets the pose of some bones at one time of a clip.
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// Time from the start of the clip.
        /// </summary>
        public TimeSpan Time;

        /// <summary>
        /// The bones this keyframe sets.
        /// </summary>
        public int[] Bone;

        /// <summary>
        /// One pose per entry of Bone.
        /// </summary>
        public TransformData[] Transform;

        /// <summary>
        /// Per entry of Bone: X is the index in the clip of the next keyframe that sets the same
        /// bone, Y that bone's entry in it; -1 where there is none. AnimationClip fills it.
        /// </summary>
        public Point[] NextKeyframeIndex;

        public Keyframe(TimeSpan time, int[] bone, TransformData[] transform)
        {
            Time = time;
            Bone = bone;
            Transform = transform;
        }
    }
}
