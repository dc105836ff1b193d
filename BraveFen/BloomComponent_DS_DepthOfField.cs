/*
 * Switches the bloom combine step to the deferred-shading combine shader with a depth-of-field
 * technique, which blends in a depth-of-field texture supplied by the caller and a ReduceColor
 * value. Both constructors call CreateEx after the base constructor has built the component. The
 * motion-blur subclass extends CreateEx to switch technique and push its blur count. Its End
 * overload takes the two velocity textures from the caller rather than owning them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    public class BloomComponent_DS_DepthOfField : BloomComponent_DepthOfField
    {
        protected RenderTarget2D dofRT;
        public float ReduceColor;

        public BloomComponent_DS_DepthOfField(string settingName, RenderTarget2D dofRT)
            : base(settingName)
        {
            CreateEx(dofRT);
        }

        public BloomComponent_DS_DepthOfField(int settingIndex, RenderTarget2D dofRT)
            : base(settingIndex)
        {
            CreateEx(dofRT);
        }

        /// <summary>
        /// Runs after the base setup, so the replaced effect has to be given its parameters again;
        /// the last call re-sends the current depth-of-field values, and ReduceColor is still 0 on
        /// this first call.
        /// </summary>
        protected virtual void CreateEx(RenderTarget2D dofRT)
        {
            // Cloned so that parameter changes stay local to this instance; the clone base made is
            // released first.
            bloomCombineEffect.Dispose();
            bloomCombineEffect = BraveFen.game.Content.Load<Effect>("Shader/DeferredShading/DS_BloomCombine").Clone();
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_DepthOfFiled"];
            this.dofRT = dofRT;
            SetDepthOfField(blurConst, focalDistance, HyperFocalDistance, ReduceColor);
        }

        public override void End(RenderTarget2D dstRT)
        {
            // Rebinds the depth-of-field target every frame just before the base End draws the
            // combine pass.
            bloomCombineEffect.Parameters["DofTexture"].SetValue(dofRT);
            base.End(dstRT);
        }

        /// <summary>
        /// Applies the three base depth-of-field values, then stores ReduceColor and uploads it to
        /// the combine effect.
        /// </summary>
        public void SetDepthOfField(float blur, float focal, float focaldistance,float reduceColor)
        {
            SetDepthOfField(blur, focal, focaldistance);
            ReduceColor = reduceColor;
            bloomCombineEffect.Parameters["ReduceColor"].SetValue(ReduceColor);
        }
    }

    public class BloomComponent_DS_DepthOfField_MotionBlur : BloomComponent_DS_DepthOfField
    {
        /// <summary>
        /// Field initializers run before the base constructor, so this 4 is already set when
        /// CreateEx reads it during construction.
        /// </summary>
        private float motionBlurConst = 4.0f;

        public BloomComponent_DS_DepthOfField_MotionBlur(string settingName,RenderTarget2D dofRT)
            : base(settingName,dofRT)
        {
        }

        public BloomComponent_DS_DepthOfField_MotionBlur(int settingIndex,RenderTarget2D dofRT)
            : base(settingIndex,dofRT)
        {
        }

        protected override void CreateEx(RenderTarget2D dofRT)
        {
            base.CreateEx(dofRT);
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_DepthOfFiled_MotionBlur"];
            SetMotionBlur(motionBlurConst);
        }

        public void End(RenderTarget2D current,RenderTarget2D last)
        {
            bloomCombineEffect.Parameters["CurFrameVelocityTexture"].SetValue(current);
            bloomCombineEffect.Parameters["LastFrameVelocityTexture"].SetValue(last);
            base.End();
        }

        public void SetMotionBlur(float blurconst)
        {
            motionBlurConst = blurconst;
            bloomCombineEffect.Parameters["MotionBlurCount"].SetValue(motionBlurConst);
        }
    }
}
