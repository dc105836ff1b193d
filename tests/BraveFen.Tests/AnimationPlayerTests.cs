/*
 * Exercises AnimationPlayer by building clips from translation-only keyframes, starting them on a
 * fresh player over a fixed two-bone skeleton, and advancing time with Update before reading the
 * bone, world and skin transforms. Expected values follow from linear interpolation between
 * keyframe times. Cross-fade and side-clip synthesis are checked through the "Interpolation"
 * getters, and the plain getters give the current clip's own pose.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinnedModel;
using Xunit;

namespace BraveFen.Tests
{
    /// <summary>
    /// AnimationPlayer on a two-bone skeleton: root bone 0 at the origin, bone 1 its child one
    /// unit up.
    /// </summary>
    public class AnimationPlayerTests
    {
        /// <summary>
        /// Identity rotation, so only the translation moves and the expected values reduce to plain
        /// lerps of positions.
        /// </summary>
        internal static TransformData Pose(float x, float y, float z)
        {
            return new TransformData(new Vector3(x, y, z), Quaternion.Identity);
        }

        /// <summary>
        /// Keys a single bone. Any bone left out of a keyframe must be filled in from its other
        /// keyframes.
        /// </summary>
        internal static Keyframe Key(int ms, int bone, TransformData pose)
        {
            return new Keyframe(TimeSpan.FromMilliseconds(ms), new[] { bone }, new[] { pose });
        }

        internal static AnimationClip Clip(params Keyframe[] keyframes)
        {
            // Duration is fixed at 1000 ms whatever the keyframe times are, so time past the last
            // key still counts as inside the clip until 1000 ms.
            return new AnimationClip(TimeSpan.FromMilliseconds(1000), new List<Keyframe>(keyframes));
        }

        internal static SkinningData Skeleton(Dictionary<string, AnimationClip> clips)
        {
            // Bone 1 sits one unit up in bind pose. Its inverse bind matrix undoes that offset,
            // and parent index -1 marks bone 0 as the root.
            Matrix child = Matrix.CreateTranslation(0, 1, 0);
            return new SkinningData(clips, new List<Matrix> { Matrix.Identity, child },
                new List<Matrix> { Matrix.Identity, Matrix.Invert(child) }, new List<int> { -1, 0 });
        }

        private static AnimationPlayer Play(AnimationClip clip)
        {
            // The clip dictionary is left empty because clips are handed straight to StartClip.
            AnimationPlayer player = new AnimationPlayer(Skeleton(new Dictionary<string, AnimationClip>()));
            player.StartClip(clip);
            return player;
        }

        private static void Step(AnimationPlayer player, int ms)
        {
            // An identity root matrix makes world transforms depend only on the skeleton and the
            // clip.
            player.Update(TimeSpan.FromMilliseconds(ms), true, Matrix.Identity);
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void HalfWayBetweenKeyframesGivesInterpolatedPose()
        {
            // Bone 0 moves 10 along X and turns half a turn about Z; bone 1 is never keyed.
            AnimationPlayer player = Play(Clip(Key(0, 0, Pose(0, 0, 0)),
                Key(500, 0, new TransformData(new Vector3(10, 0, 0), new Quaternion(0, 0, 1, 0)))));
            // 250 ms is half of the 0–500 ms gap, so X lerps to 5 and the half turn slerps to a
            // quarter turn. The child's offset (0,1,0) becomes (-1,0,0), giving world
            // (5,0,0)+(-1,0,0) = (4,0,0).
            Step(player, 250);

            Assert.Equal(5f, player.GetBoneTransforms()[0].Translation.X, 4);
            // A quarter turn swings the child, still in its bind pose, from +Y to -X of the root.
            AssertNear(new Vector3(4, 0, 0), player.GetWorldTransforms()[1].Translation);
            // The inverse bind matrix removes the +Y offset first, so the skin matrix carries the
            // child's bind-pose position to its animated world position.
            AssertNear(new Vector3(4, 0, 0), Vector3.Transform(new Vector3(0, 1, 0), player.GetSkinTransformsInterpolation()[1]));
        }

        [Theory]
        [InlineData(true, 4f)]      // starts over: 200 ms into the clip again
        [InlineData(false, 10f)]    // holds the last keyframe
        public void WrappingPastDurationEndsMotion(bool loop, float expectedX)
        {
            AnimationPlayer player = Play(Clip(Key(0, 0, Pose(0, 0, 0)), Key(500, 0, Pose(10, 0, 0))));
            player.LoopEnable = loop;
            // 600 ms is still under the 1000 ms duration. The next step reaches 1200 ms, which
            // wraps to 200 ms in both modes.
            Step(player, 600);
            Assert.False(player.EndMotion);

            Step(player, 600);

            Assert.True(player.EndMotion);
            Assert.Equal(200, player.CurrentTime.TotalMilliseconds, 3);
            Assert.Equal(expectedX, player.GetBoneTransforms()[0].Translation.X, 4);
        }

        [Fact]
        public void StartClipWithInterpolationTimeCrossFadesFromPreviousPose()
        {
            AnimationPlayer player = Play(Clip(Key(0, 0, Pose(10, 0, 0))));
            Step(player, 100);

            // 50 ms into a 200 ms fade gives weight 0.25 toward the new pose: 10 + (0 - 10) × 0.25
            // = 7.5.
            player.StartClip(Clip(Key(0, 0, Pose(0, 0, 0))), TimeSpan.FromMilliseconds(200));
            Step(player, 50);

            Assert.Equal(0f, player.GetBoneTransforms()[0].Translation.X);
            Assert.Equal(7.5f, player.GetBoneTransformsInterpolation()[0].Translation.X, 4);
            Assert.Equal(7.5f, player.GetSkinTransformsInterpolation()[0].Translation.X, 4);

            // Once the fade time has passed, the new clip's pose is drawn as it is.
            Step(player, 200);
            Assert.Equal(0f, player.GetSkinTransformsInterpolation()[0].Translation.X, 4);
        }

        [Theory]
        [InlineData(false, -0.5f, 0f, -5f, 0f)]             // left clip, half way
        [InlineData(false, 0.5f, 0f, 5f, 0f)]               // right clip, half way
        [InlineData(true, 0.6f, 0.8f, 30f / 7, 40f / 7)]    // right and back mixed 0.6 : 0.8, fully
        [InlineData(true, 0f, -0.5f, 0f, -5f)]              // front clip alone, half way
        public void SynthesisBlendsTowardSideClips(bool analog, float x, float y, float expectedX, float expectedZ)
        {
            AnimationPlayer player = Play(Clip(Key(0, 0, Pose(0, 0, 0))));
            AnimationClip left = Clip(Key(0, 0, Pose(-10, 0, 0)));
            AnimationClip right = Clip(Key(0, 0, Pose(10, 0, 0)));
            if (analog)
            {
                // The extra clips are taken here as front (Z -10) and back (Z +10). Negative rate
                // components pick left and front, positive ones pick right and back.
                player.StartClip(player.CurrentClip, TimeSpan.Zero, left, right,
                    Clip(Key(0, 0, Pose(0, 0, -10))), Clip(Key(0, 0, Pose(0, 0, 10))));
            }
            else
            {
                player.StartClip(player.CurrentClip, TimeSpan.Zero, left, right);
            }
            // For (0.6, 0.8) each side clip's share is its component over their sum 1.4. Right
            // gives 10 × 0.6 / 1.4 = 30/7 and back gives 10 × 0.8 / 1.4 = 40/7.
            player.SynthesisInterpolationRate = new Vector2(x, y);
            Step(player, 100);

            AssertNear(new Vector3(expectedX, 0, expectedZ), player.GetBoneTransformsInterpolation()[0].Translation);
            AssertNear(new Vector3(expectedX, 0, expectedZ), player.GetSkinTransformsInterpolation()[0].Translation);
        }

        [Fact]
        public void LeftRightSynthesisTowardASideWithoutAClipKeepsTheMainPose()
        {
            AnimationPlayer player = Play(Clip(Key(0, 0, Pose(3, 0, 0))));
            // The left clip is null, so a negative X rate has nothing to blend toward and X stays
            // at 3.
            player.StartClip(player.CurrentClip, TimeSpan.Zero, null, Clip(Key(0, 0, Pose(10, 0, 0))));
            player.SynthesisInterpolationRate = new Vector2(-0.5f, 0);
            Step(player, 100);

            AssertNear(new Vector3(3, 0, 0), player.GetSkinTransformsInterpolation()[0].Translation);
        }

        [Fact]
        public void BoneMissingFromMiddleKeyframeInterpolatesToItsNextKeyframe()
        {
            // Bone 1 skips the 100 ms keyframe and is the first entry of the 200 ms one.
            AnimationPlayer player = Play(Clip(
                new Keyframe(TimeSpan.Zero, new[] { 0, 1 }, new[] { Pose(0, 0, 0), Pose(0, 1, 0) }),
                Key(100, 0, Pose(0, 2, 0)),
                new Keyframe(TimeSpan.FromMilliseconds(200), new[] { 1, 0 }, new[] { Pose(20, 1, 0), Pose(0, 4, 0) })));
            // At 150 ms, bone 0 lies halfway between Y 2 and Y 4, giving 3. Bone 1 skips the 100
            // ms keyframe and lerps from 0 to 200 ms: 0.75 × 20 = 15. Bone 1 comes first in the
            // 200 ms keyframe, so the player must match poses by bone index rather than by array
            // position.
            Step(player, 150);

            AssertNear(new Vector3(0, 3, 0), player.GetBoneTransforms()[0].Translation);
            AssertNear(new Vector3(15, 1, 0), player.GetBoneTransforms()[1].Translation);
        }
    }
}
