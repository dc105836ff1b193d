using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// What a skinned Model carries in its Tag: its clips and its skeleton.
    /// </summary>
    public class SkinningData
    {
        public Dictionary<string, AnimationClip> AnimationClips;

        /// <summary>
        /// Each bone's local matrix in the bind pose.
        /// </summary>
        public List<Matrix> BindPose;

        /// <summary>
        /// Each bone's inverse world matrix in the bind pose.
        /// </summary>
        public List<Matrix> InverseBindPose;

        /// <summary>
        /// Each bone's parent, parents before their children.
        /// </summary>
        public List<int> SkeletonHierarchy;

        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }
    }
}
