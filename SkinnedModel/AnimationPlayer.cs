/*
 * Plays a skeletal animation clip, turning its keyframes into per-bone local poses, world matrices
 * and skinning matrices on each update. UpdateBoneTransforms advances the clip time by BaseSpeed,
 * applies keyframes up to that time and interpolates each bone toward its next keyframe. Depending
 * on which StartClip overload was used, it then blends that main pose toward one or two
 * directional side clips chosen by SynthesisInterpolationRate. A timed cross-fade from a pose
 * snapshot taken by StartInterpolation is layered on top and produces a second set of
 * "Interpolation" arrays alongside the raw ones. UpdateWorldTransforms and then
 * UpdateSkinTransforms must follow, because each reads what the step before it wrote; Update runs
 * all three, and a StartClip call must come before any update.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace SkinnedModel
{
    /// <summary>
    /// The animation player is in charge of decoding bone position
    /// matrices from an animation clip.
    /// </summary>
    public class AnimationPlayer
    {
        #region Fields

        /// <summary>
        /// Current animation transform matrices.
        /// </summary>
        private TransformData[] boneTransforms;

        /// <summary>
        /// Current animation transform matrices.
        /// </summary>
        private Matrix[] worldTransforms;

        /// <summary>
        /// Current animation transform matrices.
        /// </summary>
        private Matrix[] skinTransforms;

        /// <summary>
        /// Whether interpolation is currently enabled.
        /// </summary>
        private bool boneTransformsInterpolationEnable;

        /// <summary>
        /// Interpolation time.
        /// </summary>
        private TimeSpan boneTransformsInterpolationTime;

        /// <summary>
        /// Interpolation time total.
        /// </summary>
        private TimeSpan boneTransformsInterpolationTimeTotal;

        /// <summary>
        /// Backup of the current animation bone transform matrices for interpolation.
        /// </summary>
        private TransformData[] boneTransformsInterpolationBegin;

        /// <summary>
        /// Backup of the current animation bone transform matrices for interpolation.
        /// </summary>
        private TransformData[] boneTransformsInterpolation;

        /// <summary>
        /// Backup of the current animation transform matrices for interpolation.
        /// </summary>
        private Matrix[] worldTransformsInterpolation;

        /// <summary>
        /// Backup of the current animation transform matrices for interpolation.
        /// </summary>
        private Matrix[] skinTransformsInterpolation;

        // Last bone transform keyframe
        private Keyframe[] boneTransformsKeyframe;

        // Index of data in the keyframe
        private int[] boneTransformsDataIndex;

        // Interpolation method enum
        private enum SynthesisInterpolationType
        {
            /// <summary>
            /// Set by the one- and two-argument StartClip overloads: only the main clip plays, with
            /// the optional cross-fade on top.
            /// </summary>
            None = 0,
            /// <summary>
            /// Set by the four-argument StartClip: the sign of SynthesisInterpolationRate.X picks
            /// the left or right side clip, and its size is the blend weight.
            /// </summary>
            LeftRight = 1,
            /// <summary>
            /// Set by the six-argument StartClip: X picks left or right and Y picks front or back,
            /// and the two are combined by the direction and length of the rate vector.
            /// </summary>
            Analog = 2,
        }

        /// <summary>
        /// Movement type enum
        /// </summary>
        public enum SynthesisMove
        {
            /// <summary>
            /// These values index synthesisKeyframe, synthesisClipValue and
            /// synthesisBoneTransforms, so the order Left, Right, Front, Back must match across all
            /// three.
            /// </summary>
            Left = 0,
            Right,
            Front,
            Back,
            /// <summary>
            /// Not a direction: its value, 4, is the length used when allocating every
            /// per-direction array.
            /// </summary>
            Total,
        };
        
        /// <summary>
        /// Interpolation method
        /// </summary>
        private SynthesisInterpolationType synthesisInterpolationType;

        // Synthesis clip transition index
        private int[] synthesisKeyframe;

        // Synthesis clip
        private AnimationClip[] synthesisClipValue;

        // Synthesis bone transform
        private List<TransformData[]> synthesisBoneTransforms;

        // Synthesis bone transform interpolation
        private TransformData[] synthesisBoneTransformsInterpolation;

        #endregion

        /// <summary>
        /// Current animation clip
        /// </summary>
        public AnimationClip currentClipValue
        {
            // Assigned only by the StartClip overloads and null until the first of them runs;
            // UpdateBoneTransforms reads its Duration and Keyframes, so an update before StartClip
            // cannot proceed.
            get;
            private set;
        }


        /// <summary>
        /// Current timeindex value within the current animation clip.
        /// </summary>
        public TimeSpan currentTimeValue
        {
            // After each update it lies within [0, Duration) of the current clip, because a time
            // outside that range throws before it is stored.
            get;
            private set;
        }


        /// <summary>
        /// Gets the index of the current keyframe.
        /// </summary>
        protected int currentKeyframe
        {
            // Index of the next keyframe of the current clip that has not yet been applied; it
            // only moves forward during updates and goes back to 0 through StartClip, ResetClip or
            // a looping wrap.
            get;
            private set;
        }


        /// <summary>
        /// Gets the animation clip.
        /// </summary>
        public AnimationClip CurrentClip
        {
            get { return currentClipValue; }
        }


        /// <summary>
        /// Gets the current play position.
        /// </summary>
        public TimeSpan CurrentTime
        {
            get { return currentTimeValue; }
        }

        /// <summary>
        /// skinning data value
        /// </summary>
        public SkinningData skinningDataValue
        {
            // Source of BindPose, InverseBindPose and SkeletonHierarchy; the BindPose count sets
            // the length of every per-bone array in this player.
            get;
            private set;
        }

        /// <summary>
        /// bind pose bones roate data
        /// </summary>
        public Quaternion[] skinningDataValueBindPoseRoate
        {
            // Computed once in the constructor so that every reset to the bind pose can copy
            // rotations without converting matrices again.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets whether it is a loop mode
        /// </summary>
        public bool LoopEnable
        {
            // Defaults to true and is consulted only when the clip time moves backward, that is,
            // on a wrap or a jump back.
            get;
            set;
        }


        /// <summary>
        /// end animation
        /// </summary>
        public bool EndMotion
        {
            // Set to true whenever an update moves the time earlier than before, whether or not
            // looping is on; only StartClip and ResetClip clear it, so it stays true after the
            // first wrap.
            get;
            private set;
        }


        /// <summary>
        /// Gets or sets whether it animation speed
        /// </summary>
        public float BaseSpeed
        {
            // Multiplies how fast the clip time advances and, through StartInterpolation, shortens
            // or lengthens the cross-fade; defaults to 1.
            get;
            set;
        }


        /// <summary>
        /// synthesis interpolation rate
        /// </summary>
        public Vector2 SynthesisInterpolationRate
        {
            // Read on every update in the synthesis modes: X below zero means left and above zero
            // means right, Y below zero means front and above zero means back.
            get;
            set;
        }


        /// <summary>
        /// Constructs a new animation player.
        /// </summary>
        public AnimationPlayer(SkinningData skinningData)
        {
            // Checked first because every array below is sized from skinningData.
            if (skinningData == null)
                throw new ArgumentNullException("skinningData");

            skinningDataValue = skinningData;

            // bindposeのquaternion
            skinningDataValueBindPoseRoate = new Quaternion[skinningDataValue.BindPose.Count];
            for (int i = 0; i < skinningDataValue.BindPose.Count; i++)
            {
                // The rotation of each bind-pose matrix becomes a quaternion, normalized so that
                // later Slerp calls blend unit rotations.
                skinningDataValueBindPoseRoate[i] = Quaternion.CreateFromRotationMatrix(skinningDataValue.BindPose[i]);
                skinningDataValueBindPoseRoate[i].Normalize();
            }

            // Local pose of the main clip, one TransformData per bone, rewritten from keyframes on
            // each update.
            boneTransforms = new TransformData[skinningData.BindPose.Count];
            // World matrices built from boneTransforms by walking the skeleton from the root.
            worldTransforms = new Matrix[skinningData.BindPose.Count];
            // Final skinning matrices, inverse bind pose times world, computed from
            // worldTransforms.
            skinTransforms = new Matrix[skinningData.BindPose.Count];
            LoopEnable = true;
            BaseSpeed = 1.0f;

            // The cross-fade stays off until StartInterpolation turns it on.
            boneTransformsInterpolationEnable = false;

            // Snapshot of the last blended output, taken by StartInterpolation; the cross-fade
            // starts from this pose.
            boneTransformsInterpolationBegin = new TransformData[skinningData.BindPose.Count];
            // Blended local pose after synthesis and cross-fade; this is the pose the interpolated
            // world and skin matrices are built from.
            boneTransformsInterpolation = new TransformData[skinningData.BindPose.Count];
            // World matrices built from boneTransformsInterpolation, or a copy of worldTransforms
            // when no blending is active.
            worldTransformsInterpolation = new Matrix[skinningData.BindPose.Count];
            // Skin matrices built from worldTransformsInterpolation, or a copy of skinTransforms
            // when no blending is active.
            skinTransformsInterpolation = new Matrix[skinningData.BindPose.Count];

            // Last keyframe applied to each bone, or null when none has been read since the last
            // reset; a null entry turns off per-bone keyframe interpolation for that bone.
            boneTransformsKeyframe = new Keyframe[skinningData.BindPose.Count];
            // Position of the bone's entry inside that keyframe's Bone and Transform arrays, which
            // is needed to look up its NextKeyframeIndex.
            boneTransformsDataIndex = new int[skinningData.BindPose.Count];
        }


        /// <summary>
        /// Starts decoding the specified animation clip.
        /// </summary>
        public void StartClip(AnimationClip clip)
        {
            if (clip == null)
                throw new ArgumentNullException("clip");

            // Restarts from time zero at the first keyframe; the synthesis buffers from earlier
            // calls stay allocated but are no longer read in None mode.
            currentClipValue = clip;
            currentTimeValue = TimeSpan.Zero;
            currentKeyframe = 0;
            EndMotion = false;

            // With the fade off, the None branch copies boneTransforms straight to the output, so
            // the new clip appears at once without blending from the old pose.
            boneTransformsInterpolationEnable = false;

            // Side clips set by an earlier synthesis start are ignored from here on.
            synthesisInterpolationType = SynthesisInterpolationType.None;

            // Initialize bone transforms to the bind pose.
            for (int i = 0; i < skinningDataValue.BindPose.Count; i++)
            {
                // Bones that no keyframe of the clip names keep these values for as long as the
                // clip plays.
                boneTransforms[i].Translation = skinningDataValue.BindPose[i].Translation;
                boneTransforms[i].Rotation = skinningDataValueBindPoseRoate[i];

                // No bone interpolates toward a next keyframe until a keyframe for that bone is
                // read again.
                boneTransformsKeyframe[i] = null;
            }
        }


        /// <summary>
        /// Starts decoding the specified animation clip has Interpolation.
        /// </summary>
        public void StartClip(AnimationClip clip, TimeSpan InterpolationTime)
        {
            if (clip == null)
                throw new ArgumentNullException("clip");

            // Same restart as the one-argument overload, but with a cross-fade from the pose shown
            // last.
            currentClipValue = clip;
            currentTimeValue = TimeSpan.Zero;
            currentKeyframe = 0;
            EndMotion = false;

            // StartInterpolation snapshots boneTransformsInterpolation, the last blended output,
            // rather than boneTransforms, so resetting to the bind pose below does not change the
            // pose the fade starts from.
            StartInterpolation(InterpolationTime);

            // Plain playback, so only the cross-fade is layered on the main pose.
            synthesisInterpolationType = SynthesisInterpolationType.None;

            // Initialize bone transforms to the bind pose.
            for (int i = 0; i < skinningDataValue.BindPose.Count; i++)
            {
                boneTransforms[i].Translation = skinningDataValue.BindPose[i].Translation;
                boneTransforms[i].Rotation = skinningDataValueBindPoseRoate[i];

                boneTransformsKeyframe[i] = null;
            }
        }

        /// <summary>
        /// Starts decoding the specified animation clip for Synthesis.
        /// </summary>
        public void StartClip(AnimationClip clip, TimeSpan InterpolationTime, AnimationClip clipLeft, AnimationClip clipRight)
        {
            if (clip == null)
                throw new ArgumentNullException("clip");

            // Restarts the main clip with a cross-fade and sets up left and right side clips for
            // blending.
            currentClipValue = clip;
            currentTimeValue = TimeSpan.Zero;
            currentKeyframe = 0;
            EndMotion = false;

            StartInterpolation(InterpolationTime);

            // The LeftRight branch of UpdateBoneTransforms reads only the Left and Right slots set
            // up here.
            synthesisInterpolationType = SynthesisInterpolationType.LeftRight;

            // Allocated on the first synthesis start and reused by later ones; each start then
            // resets every entry to 0 so the side clips read again from their first keyframe.
            if (synthesisKeyframe == null) synthesisKeyframe = new int[(int)SynthesisMove.Total];
            if (synthesisKeyframe != null)
            {
                for (int i = 0; i < synthesisKeyframe.Length; i++)
                {
                    synthesisKeyframe[i] = 0;
                }
            }

            if (synthesisClipValue == null) synthesisClipValue = new AnimationClip[(int)SynthesisMove.Total];
            if (synthesisClipValue != null)
            {
                for (int i = 0; i < synthesisClipValue.Length; i++)
                {
                    // Clearing every slot first means only the clips passed to this call are in
                    // use, even if an earlier Analog start filled Front and Back.
                    synthesisClipValue[i] = null;
                }
            }
            // Either side clip may be null; UpdateBoneTransforms checks each slot and, for a null
            // one, leaves the main pose unchanged.
            synthesisClipValue[(int)SynthesisMove.Left] = clipLeft;
            synthesisClipValue[(int)SynthesisMove.Right] = clipRight;

            if (synthesisBoneTransforms == null)
            {
                // The list starts empty with capacity 4, so Capacity bounds the loop; adding four
                // nulls makes it indexable by SynthesisMove.
                synthesisBoneTransforms = new List<TransformData[]>((int)SynthesisMove.Total);
                for (int i = 0; i < synthesisBoneTransforms.Capacity; i++)
                {
                    synthesisBoneTransforms.Add(null);
                }
            }
            // Only the side buffers this mode uses are created, and once allocated a buffer is
            // kept across later starts.
            if (synthesisBoneTransforms[(int)SynthesisMove.Left] == null) synthesisBoneTransforms[(int)SynthesisMove.Left] = new TransformData[skinningDataValue.BindPose.Count];
            if (synthesisBoneTransforms[(int)SynthesisMove.Right] == null) synthesisBoneTransforms[(int)SynthesisMove.Right] = new TransformData[skinningDataValue.BindPose.Count];
            // Output of the synthesis blend; once it exists, None mode also copies the final pose
            // into it on each update.
            if (synthesisBoneTransformsInterpolation == null) synthesisBoneTransformsInterpolation = new TransformData[skinningDataValue.BindPose.Count];

            // Initialize bone transforms to the bind pose.
            for (int i = 0; i < skinningDataValue.BindPose.Count; i++)
            {
                boneTransforms[i].Translation = skinningDataValue.BindPose[i].Translation;
                boneTransforms[i].Rotation = skinningDataValueBindPoseRoate[i];
                
                boneTransformsKeyframe[i] = null;
            }

            for (int i = 0; i < synthesisBoneTransforms.Count; i++)
            {
                // Every side buffer that exists, including ones from an earlier Analog start, is
                // seeded with the bind pose, so bones that a side clip never names blend against
                // the bind pose.
                if (synthesisBoneTransforms[i] != null) boneTransforms.CopyTo(synthesisBoneTransforms[i], 0);
            }

            // Starts the synthesis output at the bind pose as well, so a read before the first
            // update sees a valid pose.
            boneTransforms.CopyTo(synthesisBoneTransformsInterpolation, 0);
        }

        /// <summary>
        /// Starts decoding the specified animation clip for Synthesis.
        /// </summary>
        public void StartClip(AnimationClip clip, TimeSpan InterpolationTime, AnimationClip clipLeft, AnimationClip clipRight, AnimationClip clipFront, AnimationClip clipBack)
        {
            if (clip == null)
                throw new ArgumentNullException("clip");

            // Restarts the main clip with a cross-fade and sets up four side clips for two-axis
            // blending.
            currentClipValue = clip;
            currentTimeValue = TimeSpan.Zero;
            currentKeyframe = 0;
            EndMotion = false;
            StartInterpolation(InterpolationTime);

            // The Analog branch of UpdateBoneTransforms reads all four slots set up here.
            synthesisInterpolationType = SynthesisInterpolationType.Analog;

            if (synthesisKeyframe == null) synthesisKeyframe = new int[(int)SynthesisMove.Total];
            if (synthesisKeyframe != null)
            {
                for (int i = 0; i < synthesisKeyframe.Length; i++)
                {
                    synthesisKeyframe[i] = 0;
                }
            }
            
            if(synthesisClipValue == null) synthesisClipValue = new AnimationClip[(int)SynthesisMove.Total];
            if(synthesisClipValue != null)
            {
                for (int i = 0; i < synthesisClipValue.Length; i++)
                {
                    synthesisClipValue[i] = null;
                }
            }
            // Any of the four may be null; the Analog branch then drops that axis or falls back to
            // the main pose.
            synthesisClipValue[(int)SynthesisMove.Left] = clipLeft;
            synthesisClipValue[(int)SynthesisMove.Right] = clipRight;
            synthesisClipValue[(int)SynthesisMove.Front] = clipFront;
            synthesisClipValue[(int)SynthesisMove.Back] = clipBack;

            if (synthesisBoneTransforms == null)
            {
                synthesisBoneTransforms = new List<TransformData[]>((int)SynthesisMove.Total);
                for (int i = 0; i < synthesisBoneTransforms.Capacity; i++)
                {
                    synthesisBoneTransforms.Add(null);
                }
            }
            // Buffers for all four directions are created if missing and kept across later starts.
            if (synthesisBoneTransforms[(int)SynthesisMove.Left] == null) synthesisBoneTransforms[(int)SynthesisMove.Left] = new TransformData[skinningDataValue.BindPose.Count];
            if (synthesisBoneTransforms[(int)SynthesisMove.Right] == null) synthesisBoneTransforms[(int)SynthesisMove.Right] = new TransformData[skinningDataValue.BindPose.Count];
            if (synthesisBoneTransforms[(int)SynthesisMove.Front] == null) synthesisBoneTransforms[(int)SynthesisMove.Front] = new TransformData[skinningDataValue.BindPose.Count];
            if (synthesisBoneTransforms[(int)SynthesisMove.Back] == null) synthesisBoneTransforms[(int)SynthesisMove.Back] = new TransformData[skinningDataValue.BindPose.Count];
            if (synthesisBoneTransformsInterpolation == null) synthesisBoneTransformsInterpolation = new TransformData[skinningDataValue.BindPose.Count];

            // Initialize bone transforms to the bind pose.
            for (int i = 0; i < skinningDataValue.BindPose.Count; i++)
            {
                boneTransforms[i].Translation = skinningDataValue.BindPose[i].Translation;
                boneTransforms[i].Rotation = skinningDataValueBindPoseRoate[i];

                boneTransformsKeyframe[i] = null;
            }

            for (int i = 0; i < synthesisBoneTransforms.Count; i++)
            {
                if(synthesisBoneTransforms[i] != null) boneTransforms.CopyTo(synthesisBoneTransforms[i], 0);
            }

            boneTransforms.CopyTo(synthesisBoneTransformsInterpolation, 0);
        }


        /// <summary>
        /// Reset state of animation clip.
        /// </summary>
        public void ResetClip(TimeSpan InterpolationTime)
        {
            // Restarts keyframe reading from the first keyframe but leaves currentTimeValue, the
            // clip and the synthesis mode as they are, so the next update re-applies every
            // keyframe up to the current time.
            EndMotion = false;

            // Fades from the pose shown last, so the jump back to the bind pose below is not
            // visible at once.
            StartInterpolation(InterpolationTime);

            currentKeyframe = 0;

            // Initialize bone transforms to the bind pose.
            for (int i = 0; i < skinningDataValue.BindPose.Count; i++)
            {
                boneTransforms[i].Translation = skinningDataValue.BindPose[i].Translation;
                boneTransforms[i].Rotation = skinningDataValueBindPoseRoate[i];

                boneTransformsKeyframe[i] = null;
            }

            // 合成用ボーンデータ更新
            if (synthesisKeyframe != null)
            {
                // Side clips also read again from their first keyframe.
                for (int i = 0; i < synthesisKeyframe.Length; i++)
                {
                    synthesisKeyframe[i] = 0;
                }
            }
            if (synthesisBoneTransforms != null)
            {
                for (int i = 0; i < synthesisBoneTransforms.Count; i++)
                {
                    // Side buffers go back to the bind pose to match the main pose.
                    if (synthesisBoneTransforms[i] != null) boneTransforms.CopyTo(synthesisBoneTransforms[i], 0);
                }
            }
        }
        

        /// <summary>
        /// Start Interpolation.
        /// </summary>
        public void StartInterpolation(TimeSpan InterpolationTime)
        {
            // Any fade in progress is restarted: the timer goes back to zero and a new start pose
            // is captured.
            boneTransformsInterpolationEnable = true;
            // The length is divided by BaseSpeed and truncated to whole milliseconds; for example
            // 300 ms at BaseSpeed 2 gives 150 ms of real elapsed time, which is 300 ms of clip
            // time.
            boneTransformsInterpolationTime = TimeSpan.FromMilliseconds((int)(InterpolationTime.TotalMilliseconds * (1.0f / BaseSpeed)));
            // Accumulated by UpdateBoneTransforms from unscaled elapsed time until it reaches the
            // length set above.
            boneTransformsInterpolationTimeTotal = TimeSpan.Zero;

            // The start pose is the last blended output, so a fade that begins during another fade
            // or during synthesis continues from what was actually shown.
            boneTransformsInterpolation.CopyTo(boneTransformsInterpolationBegin, 0);
            // The blended world and skin matrices are left as they are, so this frame's rendering
            // holds until the next update.
        }
        

        /// <summary>
        /// Set interpolation flag.
        /// </summary>
        public void SetInterpolationFlag(bool enable)
        {
            // Only the flag changes: turning it on without StartInterpolation reuses the old start
            // pose and timer, and if that timer has already reached its length the next update
            // turns the flag off again.
            boneTransformsInterpolationEnable = enable;
        }


        /// <summary>
        /// Copy interpolation data.
        /// </summary>
        public void CopyInterpolationData(AnimationPlayer src)
        {
            // Takes another player's last blended pose and matrices; a StartInterpolation call
            // afterwards then fades from that pose, because it snapshots
            // boneTransformsInterpolation. CopyTo throws if src has more bones than this player.
            src.boneTransformsInterpolation.CopyTo(boneTransformsInterpolation, 0);
            src.worldTransformsInterpolation.CopyTo(worldTransformsInterpolation, 0);
            src.skinTransformsInterpolation.CopyTo(skinTransformsInterpolation, 0);
        }
        

        /// <summary>
        /// Advances the current animation position.
        /// </summary>
        public void Update(TimeSpan ElapsedGameTime, bool relativeToCurrentTime, Matrix rootTransform)
        {
            // The order matters: world matrices are built from the bone poses of this update, and
            // skin matrices from those world matrices.
            UpdateBoneTransforms(ElapsedGameTime, relativeToCurrentTime);
            UpdateWorldTransforms(rootTransform);
            UpdateSkinTransforms();
        }

        /// <summary>
        /// Advances the current animation position.
        /// </summary>
        public void UpdateBoneTransforms(TimeSpan ElapsedGameTime, bool relativeToCurrentTime)
        {
            // Adding ElapsedGameTime times (BaseSpeed - 1) scales the step by BaseSpeed; for
            // example 16 ms at BaseSpeed 1.5 gives 16 + 8 = 24 ms.
            TimeSpan time = ElapsedGameTime + TimeSpan.FromMilliseconds(ElapsedGameTime.TotalMilliseconds * (this.BaseSpeed - 1.0f));

            if (relativeToCurrentTime)
            {
                // In relative mode the step is added to the current position and wrapped; for
                // example with Duration 1000 ms, current 990 ms and a step of 24 ms, the result is
                // 1014 ms, which wraps to 14 ms.
                time += currentTimeValue;

                while (time >= currentClipValue.Duration)
                    time -= currentClipValue.Duration;
            }

            // In absolute mode the first argument is used directly as the position; in either mode
            // a result below zero, for example from a negative BaseSpeed, throws, because the wrap
            // above handles only overflow past Duration.
            if ((time < TimeSpan.Zero) || (time >= currentClipValue.Duration))
                throw new ArgumentOutOfRangeException("time");

            // ループ用
            if (time < currentTimeValue)
            {
                // Interpolation
                if (boneTransformsInterpolationEnable)
                {
                    // Takes the synthesis output when that buffer exists, otherwise the main pose.
                    if (synthesisBoneTransformsInterpolation == null)
                    {
                        boneTransforms.CopyTo(boneTransformsInterpolation, 0);
                    }
                    else
                    {
                        synthesisBoneTransformsInterpolation.CopyTo(boneTransformsInterpolation, 0);
                    }
                }

                // A backward step restarts the main pose and all side clips from their first
                // keyframe, so the keyframe loop below re-applies everything up to the new time.
                if (LoopEnable)
                {
                    // Loop
                    currentKeyframe = 0;

                    // Initialize bone transforms to the bind pose.
                    for (int i = 0; i < skinningDataValue.BindPose.Count; i++)
                    {
                        // Bones that the clip does not key go back to the bind pose, as they would
                        // at a fresh start.
                        boneTransforms[i].Translation = skinningDataValue.BindPose[i].Translation;
                        boneTransforms[i].Rotation = skinningDataValueBindPoseRoate[i];

                        boneTransformsKeyframe[i] = null;
                    }

                    // 合成用ボーンデータ更新
                    if (synthesisKeyframe != null)
                    {
                        for (int i = 0; i < synthesisKeyframe.Length; i++)
                        {
                            // Side clips also read again from their first keyframe.
                            synthesisKeyframe[i] = 0;
                        }
                    }
                    if (synthesisBoneTransforms != null)
                    {
                        for (int i = 0; i < synthesisBoneTransforms.Count; i++)
                        {
                            // Side buffers go back to the bind pose so they stay in step with the
                            // restarted main pose.
                            if (synthesisBoneTransforms[i] != null) boneTransforms.CopyTo(synthesisBoneTransforms[i], 0);
                        }
                    }
                }

                // keyframe
                for (int i = 0; i < boneTransformsKeyframe.Length; i ++)
                {
                    // Runs whether or not looping is on; with LoopEnable off, currentKeyframe
                    // keeps its place past the keyframes already read and no bone keeps a keyframe
                    // link, so the pose holds its last values.
                    boneTransformsKeyframe[i] = null;
                }

                // Set on every backward step, including each normal loop.
                EndMotion = true;
            }

            // The new position is stored before keyframes are read, because both the reading loop
            // and the per-bone interpolation compare against currentTimeValue.
            currentTimeValue = time;

            // Interpolation
            if (boneTransformsInterpolationEnable)
            {
                // Counts unscaled elapsed time, which matches the length that StartInterpolation
                // already divided by BaseSpeed.
                boneTransformsInterpolationTimeTotal = boneTransformsInterpolationTimeTotal + ElapsedGameTime;
                if (boneTransformsInterpolationTimeTotal >= boneTransformsInterpolationTime)
                {
                    // Turned off on the update that reaches the length, so that update takes the
                    // plain copy path below instead of blending; a zero-length fade ends on its
                    // first update, before any rate is divided by that zero length.
                    boneTransformsInterpolationEnable = false;
                }
            }

            // Read keyframe
            IList<Keyframe> keyframes = currentClipValue.Keyframes;
            // Applies keyframes in list order until one lies later than the current time, which
            // relies on the list being sorted by time; for example with keys at 0, 33 and 66 ms
            // and a time of 40 ms, the first two are applied and currentKeyframe ends at 2.
            while (currentKeyframe < keyframes.Count)
            {
                Keyframe keyframe = keyframes[currentKeyframe];

                // Stop when we've read up to the current time position.
                if (keyframe.Time > currentTimeValue)
                    break;

                // Use this keyframes data.
                for (int i = 0; i < keyframe.Transform.Length; i++)
                {
                    // A keyframe can hold entries for only some bones, and Bone[i] names the bone
                    // that Transform[i] belongs to.
                    int boneIndex = keyframe.Bone[i];

                    boneTransforms[boneIndex] = keyframe.Transform[i];
                    // Recording the keyframe and entry index lets the step below find this bone's
                    // next key and interpolate toward it.
                    boneTransformsKeyframe[boneIndex] = keyframe;
                    boneTransformsDataIndex[boneIndex] = i;
                }

                // Move to next keyframe.
                ++currentKeyframe;
            }

            for (int boneIndex = 0; boneIndex < boneTransformsKeyframe.Length; boneIndex++)
            {
                // Bones whose last keyframe lists a successor are moved smoothly between the two
                // keys instead of jumping from one to the next.
                if (boneTransformsKeyframe[boneIndex] != null && boneTransformsKeyframe[boneIndex].NextKeyframeIndex != null)
                {
                    // X is the index of the next keyframe in this clip's Keyframes list and Y is
                    // the bone's entry within it; a negative value in either means there is no
                    // successor, so the bone keeps its keyframe value.
                    Point nextKeyframeIndex = boneTransformsKeyframe[boneIndex].NextKeyframeIndex[boneTransformsDataIndex[boneIndex]];
                    if (nextKeyframeIndex.X >= 0 && nextKeyframeIndex.Y >= 0)
                    {
                        // 補間
                        Keyframe keyframeNext = keyframes[nextKeyframeIndex.X];
                        // The fraction of the gap between the two keys that has passed; for
                        // example with the current key at 100 ms, the next at 200 ms and the time
                        // at 150 ms, the rate is 0.5.
                        float interpolationRate = (float)((currentTimeValue - boneTransformsKeyframe[boneIndex].Time).TotalMilliseconds / (keyframeNext.Time - boneTransformsKeyframe[boneIndex].Time).TotalMilliseconds);
                        interpolationRate = MathHelper.Clamp(interpolationRate, 0.0f, 1.0f);
                        TransformData transformCurrent = boneTransformsKeyframe[boneIndex].Transform[boneTransformsDataIndex[boneIndex]];
                        TransformData transformNext = keyframeNext.Transform[nextKeyframeIndex.Y];

                        // Blending is skipped for components that are equal in both keys;
                        // boneTransforms then keeps the value set when the key was read.
                        if (interpolationRate < 1.0f)
                        {
                            if (transformCurrent.Translation != transformNext.Translation)
                            {
                                Vector3.Lerp(ref transformCurrent.Translation, ref transformNext.Translation, interpolationRate, out boneTransforms[boneIndex].Translation);
                            }
                            if (transformCurrent.Rotation != transformNext.Rotation)
                            {
                                Quaternion.Slerp(ref transformCurrent.Rotation, ref transformNext.Rotation, interpolationRate, out boneTransforms[boneIndex].Rotation);
                            }
                        }
                        else
                        {
                            // 補間取りやめ
                            boneTransforms[boneIndex].Translation = transformNext.Translation;
                            // At or past the next key's time the bone takes its values exactly,
                            // which avoids blending at a rate of 1.
                            boneTransforms[boneIndex].Rotation = transformNext.Rotation;
                        }
                    }
                }
            }

            // Keyframeの補間が終わった後に、補間フラグが入っていたらInterpolationをかける
            switch (synthesisInterpolationType)
            {
                // No side clips: the output is the main pose, cross-faded from the start pose
                // while the fade is active.
                case SynthesisInterpolationType.None:
                    // Interpolation
                    if (boneTransformsInterpolationEnable)
                    {
                        // For example, 50 ms into a 200 ms fade gives 0.25, a quarter of the way
                        // from the start pose to the main pose.
                        float interpolationRate = (float)(boneTransformsInterpolationTimeTotal.TotalMilliseconds / boneTransformsInterpolationTime.TotalMilliseconds);

                        for (int i = 0; i < worldTransforms.Length; i++)
                        {
                            // Rotation
                            Quaternion.Slerp(ref boneTransformsInterpolationBegin[i].Rotation, ref boneTransforms[i].Rotation, interpolationRate, out boneTransformsInterpolation[i].Rotation);

                            // Translation
                            Vector3.Lerp(ref boneTransformsInterpolationBegin[i].Translation, ref boneTransforms[i].Translation, interpolationRate, out boneTransformsInterpolation[i].Translation);
                        }
                    }
                    else
                    {
                        // With no fade the output is the main pose itself; the copy into the
                        // synthesis buffer afterwards keeps that buffer equal to the output for
                        // later readers such as the wrap step.
                        boneTransforms.CopyTo(boneTransformsInterpolation, 0);
                    }

                    // 合成データも計算しなおす
                    if (synthesisBoneTransformsInterpolation != null) boneTransformsInterpolation.CopyTo(synthesisBoneTransformsInterpolation, 0);
                    break;
                // Synthesis along X only: the main pose is blended toward one side clip, and the
                // cross-fade is then applied to that result.
                case SynthesisInterpolationType.LeftRight:
                    // LeftRight
                    if (Math.Abs(SynthesisInterpolationRate.X) > 0)
                    {
                        // Stays the main pose when the chosen side has no clip, so the blend below
                        // leaves that pose as it is.
                        TransformData[] synthesisBoneTransformsData = boneTransforms;
                        // For example X = -0.3 reads the left clip and moves the pose 30% of the
                        // way toward it; when the chosen clip is null, blending the main pose with
                        // itself leaves it unchanged.
                        if (SynthesisInterpolationRate.X < 0 && synthesisClipValue[(int)SynthesisMove.Left] != null)
                        {
                            // Read keyframe
                            IList<Keyframe> keyframesLeft = synthesisClipValue[(int)SynthesisMove.Left].Keyframes;
                            // The side clip's keyframes are matched against the main clip's time
                            // and applied without keyframe-to-keyframe interpolation; the read
                            // index is kept between updates, so a side that was not chosen catches
                            // up on all due keyframes the next time it is.
                            while (synthesisKeyframe[(int)SynthesisMove.Left] < keyframesLeft.Count)
                            {
                                Keyframe keyframe = keyframesLeft[synthesisKeyframe[(int)SynthesisMove.Left]];

                                // Stop when we've read up to the current time position.
                                if (keyframe.Time > currentTimeValue)
                                    break;

                                // Use this keyframes data.
                                for (int i = 0; i < keyframe.Transform.Length; i++)
                                {
                                    int boneIndex = keyframe.Bone[i];

                                    // Only the bones that the side keyframe names are overwritten,
                                    // and the rest keep their earlier side or bind-pose values.
                                    synthesisBoneTransforms[(int)SynthesisMove.Left][boneIndex] = keyframe.Transform[i];
                                }

                                // Move to next keyframe.
                                ++synthesisKeyframe[(int)SynthesisMove.Left];
                            }
                            // The left buffer becomes the blend target.
                            synthesisBoneTransformsData = synthesisBoneTransforms[(int)SynthesisMove.Left];
                        }
                        else if(SynthesisInterpolationRate.X > 0 && synthesisClipValue[(int)SynthesisMove.Right] != null)
                        {
                            // Read keyframe
                            IList<Keyframe> keyframesRight = synthesisClipValue[(int)SynthesisMove.Right].Keyframes;
                            while (synthesisKeyframe[(int)SynthesisMove.Right] < keyframesRight.Count)
                            {
                                Keyframe keyframe = keyframesRight[synthesisKeyframe[(int)SynthesisMove.Right]];

                                // Stop when we've read up to the current time position.
                                if (keyframe.Time > currentTimeValue)
                                    break;

                                // Use this keyframes data.
                                for (int i = 0; i < keyframe.Transform.Length; i++)
                                {
                                    int boneIndex = keyframe.Bone[i];

                                    synthesisBoneTransforms[(int)SynthesisMove.Right][boneIndex] = keyframe.Transform[i];
                                }

                                // Move to next keyframe.
                                ++synthesisKeyframe[(int)SynthesisMove.Right];
                            }
                            // The right buffer becomes the blend target.
                            synthesisBoneTransformsData = synthesisBoneTransforms[(int)SynthesisMove.Right];
                        }

                        // The absolute value of X is used directly as the blend amount, without
                        // any clamping here.
                        for (int i = 0; i < worldTransforms.Length; i++)
                        {
                            Quaternion.Slerp(ref boneTransforms[i].Rotation, ref synthesisBoneTransformsData[i].Rotation, Math.Abs(SynthesisInterpolationRate.X), out synthesisBoneTransformsInterpolation[i].Rotation);
                            Vector3.Lerp(ref boneTransforms[i].Translation, ref synthesisBoneTransformsData[i].Translation, Math.Abs(SynthesisInterpolationRate.X), out synthesisBoneTransformsInterpolation[i].Translation);
                        }
                    }
                    else
                    {
                        // With X at zero there is nothing to blend, so the synthesis output is the
                        // main pose.
                        boneTransforms.CopyTo(synthesisBoneTransformsInterpolation, 0);
                    }

                    // Interpolation
                    if (boneTransformsInterpolationEnable)
                    {
                        // The cross-fade runs from the start pose to the synthesized pose, so
                        // synthesis changes also fade in.
                        float interpolationRate = (float)(boneTransformsInterpolationTimeTotal.TotalMilliseconds / boneTransformsInterpolationTime.TotalMilliseconds);

                        for (int i = 0; i < worldTransforms.Length; i++)
                        {
                            // Rotation
                            Quaternion.Slerp(ref boneTransformsInterpolationBegin[i].Rotation, ref synthesisBoneTransformsInterpolation[i].Rotation, interpolationRate, out boneTransformsInterpolation[i].Rotation);

                            // Translation
                            Vector3.Lerp(ref boneTransformsInterpolationBegin[i].Translation, ref synthesisBoneTransformsInterpolation[i].Translation, interpolationRate, out boneTransformsInterpolation[i].Translation);
                        }
                    }
                    else
                    {
                        // With no fade the synthesized pose is the output.
                        synthesisBoneTransformsInterpolation.CopyTo(boneTransformsInterpolation, 0);
                    }
                    break;
                // Two-axis synthesis: one clip from each axis is chosen, the two are combined by
                // direction, and the result is blended with the main pose by the length of the
                // rate vector.
                case SynthesisInterpolationType.Analog:
                    // Analog
                    if (SynthesisInterpolationRate.LengthSquared() > 0)
                    {
                        // A null entry means that axis has no clip to use on this update, because
                        // its rate component is zero or its clip was not given.
                        TransformData[] boneTransformLeftRight = null;
                        TransformData[] boneTransformFrontBack = null;
                        if (SynthesisInterpolationRate.X < 0 && synthesisClipValue[(int)SynthesisMove.Left] != null)
                        {
                            // Read keyframe
                            IList<Keyframe> keyframesLeft = synthesisClipValue[(int)SynthesisMove.Left].Keyframes;
                            while (synthesisKeyframe[(int)SynthesisMove.Left] < keyframesLeft.Count)
                            {
                                Keyframe keyframe = keyframesLeft[synthesisKeyframe[(int)SynthesisMove.Left]];

                                // Stop when we've read up to the current time position.
                                if (keyframe.Time > currentTimeValue)
                                    break;

                                // Use this keyframes data.
                                for (int i = 0; i < keyframe.Transform.Length; i++)
                                {
                                    int boneIndex = keyframe.Bone[i];

                                    synthesisBoneTransforms[(int)SynthesisMove.Left][boneIndex] = keyframe.Transform[i];
                                }

                                // Move to next keyframe.
                                ++synthesisKeyframe[(int)SynthesisMove.Left];
                            }
                            boneTransformLeftRight = synthesisBoneTransforms[(int)SynthesisMove.Left];
                        }
                        else if (SynthesisInterpolationRate.X > 0 && synthesisClipValue[(int)SynthesisMove.Right] != null)
                        {
                            // Read keyframe
                            IList<Keyframe> keyframesRight = synthesisClipValue[(int)SynthesisMove.Right].Keyframes;
                            while (synthesisKeyframe[(int)SynthesisMove.Right] < keyframesRight.Count)
                            {
                                Keyframe keyframe = keyframesRight[synthesisKeyframe[(int)SynthesisMove.Right]];

                                // Stop when we've read up to the current time position.
                                if (keyframe.Time > currentTimeValue)
                                    break;

                                // Use this keyframes data.
                                for (int i = 0; i < keyframe.Transform.Length; i++)
                                {
                                    int boneIndex = keyframe.Bone[i];

                                    synthesisBoneTransforms[(int)SynthesisMove.Right][boneIndex] = keyframe.Transform[i];
                                }

                                // Move to next keyframe.
                                ++synthesisKeyframe[(int)SynthesisMove.Right];
                            }
                            boneTransformLeftRight = synthesisBoneTransforms[(int)SynthesisMove.Right];
                        }

                        // Y below zero selects the front clip and above zero the back clip.
                        if (SynthesisInterpolationRate.Y < 0 && synthesisClipValue[(int)SynthesisMove.Front] != null)
                        {
                            // Read keyframe
                            IList<Keyframe> keyframesFront = synthesisClipValue[(int)SynthesisMove.Front].Keyframes;
                            while (synthesisKeyframe[(int)SynthesisMove.Front] < keyframesFront.Count)
                            {
                                Keyframe keyframe = keyframesFront[synthesisKeyframe[(int)SynthesisMove.Front]];

                                // Stop when we've read up to the current time position.
                                if (keyframe.Time > currentTimeValue)
                                    break;

                                // Use this keyframes data.
                                for (int i = 0; i < keyframe.Transform.Length; i++)
                                {
                                    int boneIndex = keyframe.Bone[i];

                                    synthesisBoneTransforms[(int)SynthesisMove.Front][boneIndex] = keyframe.Transform[i];
                                }

                                // Move to next keyframe.
                                ++synthesisKeyframe[(int)SynthesisMove.Front];
                            }
                            boneTransformFrontBack = synthesisBoneTransforms[(int)SynthesisMove.Front];
                        }
                        else if (SynthesisInterpolationRate.Y > 0 && synthesisClipValue[(int)SynthesisMove.Back] != null)
                        {
                            // Read keyframe
                            IList<Keyframe> keyframesBack = synthesisClipValue[(int)SynthesisMove.Back].Keyframes;
                            while (synthesisKeyframe[(int)SynthesisMove.Back] < keyframesBack.Count)
                            {
                                Keyframe keyframe = keyframesBack[synthesisKeyframe[(int)SynthesisMove.Back]];

                                // Stop when we've read up to the current time position.
                                if (keyframe.Time > currentTimeValue)
                                    break;

                                // Use this keyframes data.
                                for (int i = 0; i < keyframe.Transform.Length; i++)
                                {
                                    int boneIndex = keyframe.Bone[i];

                                    synthesisBoneTransforms[(int)SynthesisMove.Back][boneIndex] = keyframe.Transform[i];
                                }

                                // Move to next keyframe.
                                ++synthesisKeyframe[(int)SynthesisMove.Back];
                            }
                            boneTransformFrontBack = synthesisBoneTransforms[(int)SynthesisMove.Back];
                        }

                        // Both axes have a clip, so they are combined by direction before blending
                        // with the main pose.
                        if (boneTransformLeftRight != null && boneTransformFrontBack != null)
                        {
                            // Lenの計算
                            float interpolationRateLen = SynthesisInterpolationRate.Length();
                            // For example a rate of (0.3, -0.4) has length 0.5, so the combined
                            // side pose gets half the weight; lengths above 1 count as 1.
                            interpolationRateLen = MathHelper.Clamp(interpolationRateLen, 0.0f, 1.0f);

                            Vector2 interpolationRateNormalize = SynthesisInterpolationRate;
                            interpolationRateNormalize.Normalize();
                            float interpolationRateRotation;
                            if (interpolationRateNormalize.X == 0.0f)
                            {
                                interpolationRateRotation = 1.0f;
                            }
                            else if (interpolationRateNormalize.Y == 0.0f)
                            {
                                interpolationRateRotation = 0.0f;
                            }
                            else
                            {
                                // The front/back share of the direction; for (0.3, -0.4),
                                // normalized to (0.6, -0.8), this gives 0.8 / 1.4, about 0.57,
                                // toward the front/back pose.
                                interpolationRateRotation = Math.Abs(interpolationRateNormalize.Y) / (Math.Abs(interpolationRateNormalize.X) + Math.Abs(interpolationRateNormalize.Y));
                                interpolationRateRotation = MathHelper.Clamp(interpolationRateRotation, 0.0f, 1.0f);
                            }

                            // 計算
                            TransformData boneTransform;
                            // For each bone, the left/right and front/back poses are blended by
                            // that share into a temporary value, which is then blended with the
                            // main pose by the clamped length.
                            for (int i = 0; i < worldTransforms.Length; i++)
                            {
                                // Rotation
                                Quaternion.Slerp(ref boneTransformLeftRight[i].Rotation, ref boneTransformFrontBack[i].Rotation, interpolationRateRotation, out boneTransform.Rotation);

                                // Translation
                                Vector3.Lerp(ref boneTransformLeftRight[i].Translation, ref boneTransformFrontBack[i].Translation, interpolationRateRotation, out boneTransform.Translation);

                                // Rotation
                                Quaternion.Slerp(ref boneTransforms[i].Rotation, ref boneTransform.Rotation, interpolationRateLen, out synthesisBoneTransformsInterpolation[i].Rotation);

                                // Translation
                                Vector3.Lerp(ref boneTransforms[i].Translation, ref boneTransform.Translation, interpolationRateLen, out synthesisBoneTransformsInterpolation[i].Translation);
                            }
                        }
                        else if (boneTransformLeftRight != null && boneTransformFrontBack == null)
                        {
                            // Only the left/right clip is in use, so the blend works as in
                            // LeftRight mode using the absolute value of X.
                            for (int i = 0; i < worldTransforms.Length; i++)
                            {
                                // Rotation
                                Quaternion.Slerp(ref boneTransforms[i].Rotation, ref boneTransformLeftRight[i].Rotation, Math.Abs(SynthesisInterpolationRate.X), out synthesisBoneTransformsInterpolation[i].Rotation);

                                // Translation
                                Vector3.Lerp(ref boneTransforms[i].Translation, ref boneTransformLeftRight[i].Translation, Math.Abs(SynthesisInterpolationRate.X), out synthesisBoneTransformsInterpolation[i].Translation);
                            }
                        }
                        else if (boneTransformLeftRight == null && boneTransformFrontBack != null)
                        {
                            // Only the front/back clip is in use, so the main pose is blended
                            // toward it by the absolute value of Y.
                            for (int i = 0; i < worldTransforms.Length; i++)
                            {
                                // Rotation
                                Quaternion.Slerp(ref boneTransforms[i].Rotation, ref boneTransformFrontBack[i].Rotation, Math.Abs(SynthesisInterpolationRate.Y), out synthesisBoneTransformsInterpolation[i].Rotation);

                                // Translation
                                Vector3.Lerp(ref boneTransforms[i].Translation, ref boneTransformFrontBack[i].Translation, Math.Abs(SynthesisInterpolationRate.Y), out synthesisBoneTransformsInterpolation[i].Translation);
                            }
                        }
                        else
                        {
                            // Neither chosen direction has a clip, so the main pose passes through
                            // unchanged.
                            boneTransforms.CopyTo(synthesisBoneTransformsInterpolation, 0);
                        }
                    }
                    else
                    {
                        // A zero rate vector leaves the main pose unchanged.
                        boneTransforms.CopyTo(synthesisBoneTransformsInterpolation, 0);
                    }

                    // Interpolation
                    if (boneTransformsInterpolationEnable)
                    {
                        // As in the other modes, the cross-fade runs from the start pose to the
                        // synthesized pose.
                        float interpolationRate = (float)(boneTransformsInterpolationTimeTotal.TotalMilliseconds / boneTransformsInterpolationTime.TotalMilliseconds);

                        for (int i = 0; i < worldTransforms.Length; i++)
                        {
                            // Rotation
                            Quaternion.Slerp(ref boneTransformsInterpolationBegin[i].Rotation, ref synthesisBoneTransformsInterpolation[i].Rotation, interpolationRate, out boneTransformsInterpolation[i].Rotation);

                            // Translation
                            Vector3.Lerp(ref boneTransformsInterpolationBegin[i].Translation, ref synthesisBoneTransformsInterpolation[i].Translation, interpolationRate, out boneTransformsInterpolation[i].Translation);
                        }
                    }
                    else
                    {
                        // With no fade the synthesized pose is the output.
                        synthesisBoneTransformsInterpolation.CopyTo(boneTransformsInterpolation, 0);
                    }
                    break;
            }
        }


        /// <summary>
        /// Updates the world transform matrices.
        /// </summary>
        public void UpdateWorldTransforms(Matrix rootTransform)
        {
            // Root bone.
            worldTransforms[0] = boneTransforms[0].Transform * rootTransform;
            

            // Child bones.
            for (int bone = 1; bone < worldTransforms.Length; bone++)
            {
                // The parent's world matrix is read before the child's, so SkeletonHierarchy must
                // list every parent at a lower index than its children, with bone 0 as the root.
                int parentBone = skinningDataValue.SkeletonHierarchy[bone];

                worldTransforms[bone] = boneTransforms[bone].Transform * worldTransforms[parentBone];
            }
            

            // Root bone.
            if (boneTransformsInterpolationEnable || this.synthesisInterpolationType != SynthesisInterpolationType.None)
            {
                // Any synthesis mode, or an active fade, can make the blended pose differ from the
                // main pose, so its world matrices are built separately along the same parent
                // chain.
                worldTransformsInterpolation[0] = boneTransformsInterpolation[0].Transform * rootTransform;

                // Child bones.
                for (int bone = 1; bone < worldTransforms.Length; bone++)
                {
                    int parentBone = skinningDataValue.SkeletonHierarchy[bone];

                    worldTransformsInterpolation[bone] = boneTransformsInterpolation[bone].Transform * worldTransformsInterpolation[parentBone];
                }
            }
            else
            {
                // With no fade and no synthesis the blended pose equals boneTransforms, so copying
                // the world matrices gives the same result without a second pass.
                worldTransforms.CopyTo(worldTransformsInterpolation, 0);
            }
        }


        /// <summary>
        /// Updates the skin transform matrices.
        /// </summary>
        public void UpdateSkinTransforms()
        {
            // Calc matrices ready for the skin.
            for (int bone = 0; bone < skinTransforms.Length; bone++)
            {
                // Applies the inverse bind pose first and the bone's current world matrix second,
                // in the row-vector order that XNA matrices use.
                skinTransforms[bone] = skinningDataValue.InverseBindPose[bone] * worldTransforms[bone];
            }

            if (boneTransformsInterpolationEnable || this.synthesisInterpolationType != SynthesisInterpolationType.None)
            {
                // Calc matrices ready for the skin.
                for (int bone = 0; bone < skinTransforms.Length; bone++)
                {
                    // Skin matrices for the blended pose, built from the interpolated world
                    // matrices of this update.
                    skinTransformsInterpolation[bone] = skinningDataValue.InverseBindPose[bone] * worldTransformsInterpolation[bone];
                }
            }
            else
            {
                // The blended and raw poses are the same here, so the skin matrices are copied
                // rather than rebuilt.
                skinTransforms.CopyTo(skinTransformsInterpolation, 0);
            }
        }


        /// <summary>
        /// Returns the player's own array, not a copy: it is rewritten on every update, and writing
        /// into it changes the pose that the next world update reads.
        /// </summary>
        public TransformData[] GetBoneTransforms()
        {
            return boneTransforms;
        }

        /// <summary>
        /// The live world matrices of the unblended main pose, valid after UpdateWorldTransforms.
        /// </summary>
        public Matrix[] GetWorldTransforms()
        {
            return worldTransforms;
        }

        /// <summary>
        /// The live skin matrices of the unblended main pose; blending and synthesis appear only in
        /// GetSkinTransformsInterpolation.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
        /// <summary>
        /// The pose captured by the latest StartInterpolation, which the cross-fade starts from.
        /// </summary>
        public TransformData[] GetBoneTransformsInterpolationBegin()
        {
            return boneTransformsInterpolationBegin;
        }

        /// <summary>
        /// The live blended local pose after synthesis and cross-fade.
        /// </summary>
        public TransformData[] GetBoneTransformsInterpolation()
        {
            return boneTransformsInterpolation;
        }

        /// <summary>
        /// The live world matrices of the blended pose, valid after UpdateWorldTransforms.
        /// </summary>
        public Matrix[] GetWorldTransformsInterpolation()
        {
            return worldTransformsInterpolation;
        }

        /// <summary>
        /// The live skin matrices of the blended pose, which carry the results of synthesis and
        /// cross-fading.
        /// </summary>
        public Matrix[] GetSkinTransformsInterpolation()
        {
            return skinTransformsInterpolation;
        }
    }
}
