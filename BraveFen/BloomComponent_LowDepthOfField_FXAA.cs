/*
 * Runs FXAA over the rendered scene before bloom and uses the anti-aliased image for every later
 * step. End replaces the base End entirely. It draws the scene through the FXAA shader into a
 * private target of the same size, extracts bright areas into the shared renderTarget1, and blurs
 * horizontally into renderTarget2 and vertically back into renderTarget1. It then combines the
 * blurred bloom with the FXAA image into the destination.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    public class BloomComponent_LowDepthOfField_FXAA : BloomComponent_LowDepthOfField
    {
        private RenderTarget2D sceneRenderTargetFXAA;
        private Effect fxaaEffect;

        public BloomComponent_LowDepthOfField_FXAA(string settingName)
            : base(settingName)
        {
        }

        public BloomComponent_LowDepthOfField_FXAA(int settingIndex)
            : base(settingIndex)
        {
        }

        /// <summary>
        /// The private target copies the scene target's size and format but has no depth buffer,
        /// since End only draws sprite quads into it with depth disabled. FRAME_OPT holds half a
        /// texel and FRAME_OPT2 two texels; for a 1280×720 target they are about (0.00039, 0.00069)
        /// and (0.00156, 0.00278).
        /// </summary>
        protected override void Create(int settingIndex)
        {
            base.Create(settingIndex);

            // シーンをレンダリングするテクスチャを作成する。
            sceneRenderTargetFXAA = new RenderTarget2D(game.GraphicsDevice, sceneRenderTarget.Width, sceneRenderTarget.Height, false,
                                                    sceneRenderTarget.Format, DepthFormat.None);

            // FXAAエフェクトをロードする。
            fxaaEffect = BraveFen.game.Content.Load<Effect>("Shader/FXAA").Clone();
            fxaaEffect.CurrentTechnique = fxaaEffect.Techniques["fxaa"];
            fxaaEffect.Parameters["FRAME_OPT"].SetValue(new Vector2(0.5f / sceneRenderTargetFXAA.Width, 0.5f / sceneRenderTargetFXAA.Height));
            fxaaEffect.Parameters["FRAME_OPT2"].SetValue(new Vector2(2.0f / sceneRenderTargetFXAA.Width, 2.0f / sceneRenderTargetFXAA.Height));
        }

        /// <summary>
        /// Both members are null-checked, so Dispose still runs if Create never assigned them.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            sceneRenderTargetFXAA?.Dispose();
            fxaaEffect?.Dispose();
        }

        public override void End(RenderTarget2D dstRT)
        {
            // シーンを中間バッファにレンダリングする。
            game.GraphicsDevice.SetRenderTarget(sceneRenderTargetFXAA);
            
            // The FXAA shader reads the scene from gScreenTexture, and the sprite draw supplies a
            // quad covering the whole private target.
            fxaaEffect.Parameters["gScreenTexture"].SetValue(sceneRenderTarget);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
                              null, DepthStencilState.None, null, fxaaEffect);
            spriteBatch.Draw(sceneRenderTarget, new Rectangle(0, 0, sceneRenderTargetFXAA.Width, sceneRenderTargetFXAA.Height), Color.White);
            spriteBatch.End();

            // ブルームの元になるブライトパス画像を作成する。
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(settings.BloomThreshold);

            // Each pass below draws with no effect when showBuffer is below that pass's stage, so
            // a lower showBuffer shows an earlier intermediate image as a plain copy.
            game.GraphicsDevice.SetRenderTarget(BraveFen.renderTarget1);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
                              null, DepthStencilState.None, null,
                              showBuffer < IntermediateBuffer.PreBloom ? null : bloomExtractEffect);
            spriteBatch.Draw(sceneRenderTargetFXAA, new Rectangle(0, 0, BraveFen.renderTarget1.Width, BraveFen.renderTarget1.Height), Color.White);
            spriteBatch.End();

            // テクスチャを２枚使ってガウスぼかしを実行
            SetBlurEffectParameters(1.0f / BraveFen.renderTarget1.Width, 0);
            game.GraphicsDevice.SetRenderTarget(BraveFen.renderTarget2);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
                              null, DepthStencilState.None, null,
                              showBuffer < IntermediateBuffer.BlurredHorizontally ? null : gaussianBlurEffect);
            spriteBatch.Draw(BraveFen.renderTarget1, new Rectangle(0, 0, BraveFen.renderTarget2.Width, BraveFen.renderTarget2.Height), Color.White);
            spriteBatch.End();

            SetBlurEffectParameters(0, 1.0f / BraveFen.renderTarget1.Height);
            game.GraphicsDevice.SetRenderTarget(BraveFen.renderTarget1);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
                              null, DepthStencilState.None, null,
                              showBuffer < IntermediateBuffer.BlurredBothWays ? null : gaussianBlurEffect);
            spriteBatch.Draw(BraveFen.renderTarget2, new Rectangle(0, 0, BraveFen.renderTarget1.Width, BraveFen.renderTarget1.Height), Color.White);
            spriteBatch.End();

            // ブルーム画像とぼかし画像を合成し、ブルームを作る
            game.GraphicsDevice.SetRenderTarget(dstRT);
            EffectParameterCollection parameters = bloomCombineEffect.Parameters;
            parameters["BloomTexture"].SetValue(BraveFen.renderTarget1);
            parameters["BloomIntensity"].SetValue(settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(settings.BaseSaturation);

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
                              null, DepthStencilState.None, null,
                              showBuffer < IntermediateBuffer.FinalResult ? null : bloomCombineEffect);
            // The quad covers the back-buffer size, so dstRT is expected to match it; in XNA a
            // null dstRT draws to the back buffer.
            spriteBatch.Draw(sceneRenderTargetFXAA, new Rectangle(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight), Color.White);
            spriteBatch.End();
        }
    }
}
