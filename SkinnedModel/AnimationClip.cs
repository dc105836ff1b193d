using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// A named animation: keyframes sorted by time, and how long it lasts.
    /// </summary>
    public class AnimationClip
    {
        public TimeSpan Duration;

        public List<Keyframe> Keyframes;

        /// <summary>
        /// Links each keyframe's bones to the next keyframe that sets the same bone, since the
        /// player interpolates only through NextKeyframeIndex.
        /// </summary>
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;

            for (int k = 0; k < keyframes.Count; k++)
            {
                Keyframe keyframe = keyframes[k];
                keyframe.NextKeyframeIndex = new Point[keyframe.Bone.Length];
                for (int i = 0; i < keyframe.Bone.Length; i++)
                {
                    keyframe.NextKeyframeIndex[i] = new Point(-1, -1);
                    for (int n = k + 1; n < keyframes.Count && keyframe.NextKeyframeIndex[i].X < 0; n++)
                    {
                        int entry = Array.IndexOf(keyframes[n].Bone, keyframe.Bone[i]);
                        if (entry >= 0)
                            keyframe.NextKeyframeIndex[i] = new Point(n, entry);
                    }
                }
            }
        }
    }
}
