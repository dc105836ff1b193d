/*
 * Gives the same depth-of-field combine as the twelve-tap variant, but with a four-tap kernel and
 * its own combine technique. Construction runs the base setup, switches the technique and uploads
 * the scaled kernel; SetDepthOfField can rebuild the kernel later. End runs the four bloom passes
 * with depth testing off, and its last pass combines the scene with the blurred bright image
 * through the switched technique.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    /// <summary>
    /// BloomComponentクラスに被写界深度表現を追加したクラス
    /// EdgeDetectを使用していないが軽量な被写界深度描画
    /// </summary>
    public class BloomComponent_LowDepthOfField : BloomComponent
    {
        /// <summary>
        /// Four diagonal offsets in texture coordinates, uploaded under the effect parameter name
        /// TwelveKernel.
        /// </summary>
        public Vector2[] TwelveKernel;
        public Vector4 FocalPlane;

        /// <summary>
        /// Unit-space taps at the four diagonals, each √2 from the center.
        /// </summary>
        private Vector2[] TwelveKernelBase = 
        { 
            new Vector2( 1,             1               ),
            new Vector2( 1,             -1              ),
            new Vector2( -1,            1               ),
            new Vector2( -1,            -1              ),

        };

        /// <summary>
        /// Defaults that are already set when the base constructor reaches Create, since field
        /// initializers run first.
        /// </summary>
        public float blurConst = 4.0f;
        public float focalDistance = 300.0f;
        public float HyperFocalDistance = 0.01f;
        public float MaxBlurFactor = 0.8f;

        public BloomComponent_LowDepthOfField(string settingName)
            : base(settingName)
        {
        }

        public BloomComponent_LowDepthOfField(int settingIndex)
            : base(settingIndex)
        {
        }

        /// <summary>
        /// base.Create must run first, because it creates sceneRenderTarget and the combine effect
        /// that the kernel update reads.
        /// </summary>
        protected override void Create(int settingIndex)
        {
            base.Create(settingIndex);

            //使用するテクニックを変更
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_LowDepthOfFiled"];
            //被写界深度用の変数を作成
            TwelveKernel = new Vector2[TwelveKernelBase.Length];
            FocalPlane = Vector4.One;
            //被写界深度を設定
            SetDepthOfField(blurConst, focalDistance, HyperFocalDistance);
        }



        /// <summary>
        /// Stores blur, focal and focaldistance into blurConst, focalDistance and
        /// HyperFocalDistance, then rebuilds the kernel immediately.
        /// </summary>
        public void SetDepthOfField(float blur, float focal, float focaldistance)
        {
            blurConst = blur;
            focalDistance = focal;
            HyperFocalDistance = focaldistance;

            UpdateTechniqueSpecificVariables();
        }

        /// <summary>
        /// Copies each base tap before scaling, so repeated calls give the same result. Example:
        /// blurConst 4 on a 1280×720 target gives dx = 0.003125 and dy ≈ 0.005556, so (1, -1)
        /// becomes (0.003125, -0.005556), four pixels along each axis.
        /// </summary>
        protected virtual void UpdateTechniqueSpecificVariables()
        {
            float dx = blurConst / sceneRenderTarget.Width;
            float dy = blurConst / sceneRenderTarget.Height;

            for (int i = 0; i < TwelveKernelBase.Length; ++i)
            {
                TwelveKernel[i] = TwelveKernelBase[i];
                TwelveKernel[i].X *= dx;
                TwelveKernel[i].Y *= dy;
            }

            //被写界深度用のパラメータもセット
            FocalPlane = new Vector4(0.0f, 0.0f, 1.0f, focalDistance);
            bloomCombineEffect.Parameters["TwelveKernel"].SetValue(TwelveKernel);
        }

        /// <summary>
        /// The render-target bindings depend on this fixed order: extraction into renderTarget1,
        /// horizontal blur into renderTarget2, vertical blur back into renderTarget1, then the
        /// combine into dstRT, where null selects the back buffer. Every Begin disables depth
        /// testing, and each pass shades only once showBuffer has reached its level.
        /// </summary>
        public override void End(RenderTarget2D dstRT)
        {
            //輝度抽出用のパラメータを書き込む
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(settings.BloomThreshold);

            //
            // Pass 1: draw the scene into rendertarget 1, using a
            // shader that extracts only the brightest parts of the image.
            //
            BraveFen.game.GraphicsDevice.SetRenderTarget(BraveFen.renderTarget1);

            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, showBuffer < IntermediateBuffer.PreBloom ? null : bloomExtractEffect);
            BraveFen.spriteBatch.Draw(sceneRenderTarget,
                                   new Rectangle(0, 0, BraveFen.renderTarget1.Width, BraveFen.renderTarget1.Height),
                                   Color.White);
            BraveFen.spriteBatch.End();

            //
            // Pass 2: draw from rendertarget 1 into rendertarget 2,
            // using a shader to apply a horizontal gaussian blur filter.
            //
            SetBlurEffectParameters(1.0f / BraveFen.renderTarget1.Width, 0);

            BraveFen.game.GraphicsDevice.SetRenderTarget(BraveFen.renderTarget2);

            // This pass steps one texel horizontally, 1 / renderTarget1.Width, as set by the blur
            // parameters just above.
            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, showBuffer < IntermediateBuffer.BlurredHorizontally ? null : gaussianBlurEffect);
            BraveFen.spriteBatch.Draw(BraveFen.renderTarget1,
                                   new Rectangle(0, 0, BraveFen.renderTarget2.Width, BraveFen.renderTarget2.Height),
                                   Color.White);
            BraveFen.spriteBatch.End();

            //
            // Pass 3: draw from rendertarget 2 back into rendertarget 1,
            // using a shader to apply a vertical gaussian blur filter.
            //
            SetBlurEffectParameters(0, 1.0f / BraveFen.renderTarget1.Height);

            BraveFen.game.GraphicsDevice.SetRenderTarget(BraveFen.renderTarget1);

            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, showBuffer < IntermediateBuffer.BlurredBothWays ? null : gaussianBlurEffect);
            BraveFen.spriteBatch.Draw(BraveFen.renderTarget2,
                                   new Rectangle(0, 0, BraveFen.renderTarget1.Width, BraveFen.renderTarget1.Height),
                                   Color.White);
            BraveFen.spriteBatch.End();

            //
            // Pass 4: draw both rendertarget 1 and the original scene
            // image back into the main backbuffer, using a shader that
            // combines them to produce the final bloomed result.
            //
            BraveFen.game.GraphicsDevice.SetRenderTarget(dstRT);

            EffectParameterCollection parameters = bloomCombineEffect.Parameters;

            // At this point renderTarget1 holds the result of both blur passes, so it must not be
            // rewritten before the combine draw.
            parameters["BloomTexture"].SetValue(BraveFen.renderTarget1);
            parameters["BloomIntensity"].SetValue(settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(settings.BaseSaturation);

            // Runs the BloomCombine_LowDepthOfFiled technique set in Create when showBuffer is
            // FinalResult; otherwise the scene is copied to the destination unshaded.
            BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, DepthStencilState.None, null, showBuffer < IntermediateBuffer.FinalResult ? null : bloomCombineEffect);

            BraveFen.spriteBatch.Draw(sceneRenderTarget,
                                   new Rectangle(0, 0, BraveFen.presentationParameters.BackBufferWidth, BraveFen.presentationParameters.BackBufferHeight),
                                   Color.White);
            BraveFen.spriteBatch.End();
        }
    }
}
