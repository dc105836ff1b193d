/*
 * Adds a shock-wave distortion to the bloom combine, with one class built on plain bloom and one
 * on low depth of field, and identical code in both. Each owns a ShockWave object that is sized to
 * the scene target in Create and advanced in Begin before the base Begin. In End, the wave's
 * current render target is bound to the combine effect before the base End runs, and ShockWave.End
 * is called afterwards. Both classes select the same BloomCombine_LowDepthOfFiled_ShockWave
 * technique.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    public class BloomComponent_ShockWave : BloomComponent
    {
        protected EffectParameter parameterShockWaveTexture;
        public ShockWave shockWave;

        public BloomComponent_ShockWave(string settingName)
            : base(settingName)
        {
        }

        public BloomComponent_ShockWave(int settingIndex)
            : base(settingIndex)
        {
        }

        protected override void Create(int settingIndex)
        {
            base.Create(settingIndex);

            // エフェクトを再読み込み
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_LowDepthOfFiled_ShockWave"];
            shockWave = new ShockWave();
            // The parameter is cached once so End can set the texture every frame without a name
            // lookup.
            parameterShockWaveTexture = bloomCombineEffect.Parameters["ShockWaveTexture"];
            // Height over width: a 1280×720 scene gives 720 / 1280 = 0.5625.
            bloomCombineEffect.Parameters["AspectRatioHW"].SetValue((float)sceneRenderTarget.Height / sceneRenderTarget.Width);
            shockWave.SetRenderTargetSize(sceneRenderTarget.Width, sceneRenderTarget.Height);
        }

        public void SetShockWave(Vector3 waveColor, float waveReturn, float waveSpeed)
        {
            // The color goes both to the effect and to the ShockWave, which also takes the return
            // and speed values.
            bloomCombineEffect.Parameters["ShockWaveColor"].SetValue(waveColor);
            shockWave.SetShockWave(waveColor, waveReturn, waveSpeed);
        }

        public void DropShockWave(ShockWave.Type type, Vector2 pos, float stlength, float radius)
        {
            shockWave.Drop(type, pos, stlength, radius);
        }

        public override void Begin(GameTime gameTime)
        {
            shockWave.Begin(gameTime);
            base.Begin(gameTime);
        }

        public override void End(RenderTarget2D dstRT)
        {
            // Bound before the base End so the combine samples this frame's wave; shockWave.End is
            // called only after the combine has used it.
            parameterShockWaveTexture.SetValue(shockWave.CurrentRT);
            base.End(dstRT);
            shockWave.End();
        }
    }

    public class BloomComponent_LowDepthOfField_ShockWave : BloomComponent_LowDepthOfField
    {
        protected EffectParameter parameterShockWaveTexture;
        public ShockWave shockWave;

        public BloomComponent_LowDepthOfField_ShockWave(string settingName)
            : base(settingName)
        {
        }

        public BloomComponent_LowDepthOfField_ShockWave(int settingIndex)
            : base(settingIndex)
        {
        }

        protected override void Create(int settingIndex)
        {
            base.Create(settingIndex);

            // エフェクトを再読み込み
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_LowDepthOfFiled_ShockWave"];
            shockWave = new ShockWave();
            parameterShockWaveTexture = bloomCombineEffect.Parameters["ShockWaveTexture"];
            // As in the plain-bloom variant, the aspect ratio and wave size are set only here,
            // from the scene target size at creation.
            bloomCombineEffect.Parameters["AspectRatioHW"].SetValue((float)sceneRenderTarget.Height / sceneRenderTarget.Width);
            shockWave.SetRenderTargetSize(sceneRenderTarget.Width, sceneRenderTarget.Height);
        }

        public void SetShockWave(Vector3 waveColor, float waveReturn, float waveSpeed)
        {
            bloomCombineEffect.Parameters["ShockWaveColor"].SetValue(waveColor);
            shockWave.SetShockWave(waveColor, waveReturn, waveSpeed);
        }

        public void DropShockWave(ShockWave.Type type, Vector2 pos, float stlength, float radius)
        {
            shockWave.Drop(type, pos, stlength, radius);
        }

        public override void Begin(GameTime gameTime)
        {
            shockWave.Begin(gameTime);
            base.Begin(gameTime);
        }

        public override void End(RenderTarget2D dstRT)
        {
            // Same order as the plain-bloom variant: bind the wave texture, run the combine, then
            // end the wave.
            parameterShockWaveTexture.SetValue(shockWave.CurrentRT);
            base.End(dstRT);
            shockWave.End();
        }
    }
}
