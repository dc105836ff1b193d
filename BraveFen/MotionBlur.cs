/*
 * Applies motion blur after rendering by compositing a scene image with per-pixel velocity images
 * through the PixelMotionBlur effect. Each frame needs Begin, then ChangePass(0) to draw the scene
 * into a back-buffer-sized target, then ChangePass(1) to draw velocities into a 256x256 target,
 * then End. End draws a full-screen quad through the effect into the given target. Two velocity
 * targets alternate by the parity of a frame counter, so the effect reads this frame's and last
 * frame's velocities together.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BraveFen
{
    public class MotionBlur
    {
        public enum Setting
        {
            renderWidthHeight = 256,
            renderBlur = 1
        }

        protected Effect motionBlurEffect;
        protected VertexPositionTexture[] vertex;

        protected RenderTarget2D sceneRenderTarget;
        protected RenderTarget2D pixelVelocityTexture1;
        protected RenderTarget2D pixelVelocityTexture2;
        protected uint pixelVelocityTextureCount;

        protected float MotionBlurCount = 1.0f;

        /// <summary>
        /// Constructor
        /// </summary>
        public MotionBlur()
            : base()
        {
            // Content.Load returns a cached instance shared by every load of the same asset, so
            // the clone keeps this object's parameter values from reaching other users of the
            // effect.
            this.motionBlurEffect = 
                BraveFen.game.Content.Load<Effect>("Shader/PixelMotionBlur").Clone();

            int w = BraveFen.presentationParameters.BackBufferWidth;
            int h = BraveFen.presentationParameters.BackBufferHeight;
            SurfaceFormat surface = BraveFen.presentationParameters.BackBufferFormat;
            DepthFormat depth = DepthFormat.Depth24;

            // PreserveContents keeps a target's pixels when other targets are bound in between, as
            // happens when ChangePass switches between them during a frame.
            this.sceneRenderTarget =
                new RenderTarget2D(BraveFen.game.GraphicsDevice, w, h, false, surface, depth, 0, RenderTargetUsage.PreserveContents);

            w = (int)Setting.renderWidthHeight;
            h = (int)Setting.renderWidthHeight;

            this.pixelVelocityTexture1 =
                new RenderTarget2D(BraveFen.game.GraphicsDevice, w, h, false, surface, depth, 0, RenderTargetUsage.PreserveContents);
            this.pixelVelocityTexture2 =
                new RenderTarget2D(BraveFen.game.GraphicsDevice, w, h, false, surface, depth, 0, RenderTargetUsage.PreserveContents);

            // Strip order is bottom-left, top-left, bottom-right, top-right, with texture V = 1 at
            // the bottom. For a 1280x720 viewport the corners sit at x = ±640 and y = ±360,
            // matching the orthographic projection in DrawFullscreenQuad when the target has that
            // size.
            vertex = new VertexPositionTexture[4]
                {
                    new VertexPositionTexture(new Vector3(-BraveFen.viewport.Width / 2, -BraveFen.viewport.Height / 2, 0), new Vector2(0, 1)),
                    new VertexPositionTexture(new Vector3(-BraveFen.viewport.Width / 2, BraveFen.viewport.Height / 2, 0), new Vector2(0, 0)),
                    new VertexPositionTexture(new Vector3(BraveFen.viewport.Width / 2, -BraveFen.viewport.Height / 2, 0), new Vector2(1, 1)),
                    new VertexPositionTexture(new Vector3(BraveFen.viewport.Width / 2, BraveFen.viewport.Height / 2, 0), new Vector2(1, 0))
                };

            this.SetMotionBlur(this.MotionBlurCount);
        }

        ~MotionBlur()
        {
            Dispose();
        }

        public void Dispose()
        {
            this.motionBlurEffect.Dispose();
            this.sceneRenderTarget.Dispose();
            this.pixelVelocityTexture1.Dispose();
            this.pixelVelocityTexture2.Dispose();
        }

        public void SetMotionBlur(float blurconst)
        {
            // Writes the value to the shader's MotionBlurCount parameter at once, so it applies
            // from the next End.
            this.MotionBlurCount = blurconst;
            this.motionBlurEffect.Parameters["MotionBlurCount"].SetValue(this.MotionBlurCount);
        }

        public void Begin()
        {
            BraveFen.game.GraphicsDevice.SetRenderTarget(this.sceneRenderTarget);
            BraveFen.game.GraphicsDevice.Clear(BraveFen.bgColor);

            // On the first frame both velocity targets are cleared, so the one read as last
            // frame's holds no leftover data.
            if (this.pixelVelocityTextureCount == 0)
            {
                BraveFen.game.GraphicsDevice.SetRenderTarget(this.pixelVelocityTexture1);
                BraveFen.game.GraphicsDevice.Clear(Color.Transparent);

                BraveFen.game.GraphicsDevice.SetRenderTarget(this.pixelVelocityTexture2);
                BraveFen.game.GraphicsDevice.Clear(Color.Transparent);
            }

            // The current frame's velocity target is chosen by counter parity (even uses the
            // first, odd the second) and cleared, while the other keeps last frame's velocities.
            if (this.pixelVelocityTextureCount % 2 == 0)
            {
                BraveFen.game.GraphicsDevice.SetRenderTarget(this.pixelVelocityTexture1);
                BraveFen.game.GraphicsDevice.Clear(Color.Transparent);
            }
            else
            {
                BraveFen.game.GraphicsDevice.SetRenderTarget(this.pixelVelocityTexture2);
                BraveFen.game.GraphicsDevice.Clear(Color.Transparent);
            }

            BraveFen.game.GraphicsDevice.SetRenderTarget(null);
        }

        public void End(RenderTarget2D render)
        {
            //シーンをレンダーターゲットに対して描画するRenderTargetをアクティブにして描画 
            //ここで、レンダリングされたシーンレンダーへの描画を実施

            this.DrawFullscreenQuad(this.sceneRenderTarget, render, motionBlurEffect);
            BraveFen.game.GraphicsDevice.SetRenderTarget(null);

            // Advancing only after the draw keeps Begin, ChangePass and the quad draw agreed on
            // the current target within a frame. The uint wraps from 4294967295, which is odd, to
            // 0, which is even, so the alternation continues unbroken.
            this.pixelVelocityTextureCount++;
        }

        public void ChangePass(int pass)
        {
            if (pass == 0)
            {
                BraveFen.game.GraphicsDevice.SetRenderTarget(this.sceneRenderTarget);
                return;
            }
            if (pass == 1)
            {
                if (this.pixelVelocityTextureCount % 2 == 0)
                {
                    BraveFen.game.GraphicsDevice.SetRenderTarget(this.pixelVelocityTexture1);
                }
                else
                {
                    BraveFen.game.GraphicsDevice.SetRenderTarget(this.pixelVelocityTexture2);
                }

                return;
            }

            throw new ArgumentOutOfRangeException("pass");
        }

        /// <summary>
        /// テクスチャをフルスクリーンで描く
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="effect"></param>
        private void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            //描画状態の設定
            BraveFen.game.GraphicsDevice.BlendState = BlendState.Opaque;
            BraveFen.game.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            // Resets all 16 sampler slots to linear clamping and unbinds their textures, so no
            // texture or sampling mode from earlier drawing carries into this pass.
            for (int i = 0; i < 16; i++)
            {	// 各サンプラースロットにテクスチャーステートを設定する
                BraveFen.graphics.GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
                BraveFen.graphics.GraphicsDevice.Textures[i] = null;				// グラフィックスデバイスにテクスチャーを設定する
            }

            BraveFen.game.GraphicsDevice.SetRenderTarget(renderTarget);

            //エフェクトの準備
            this.motionBlurEffect.CurrentTechnique = this.motionBlurEffect.Techniques["PostProcessMotionBlur_DepthOfFiled"];
            // Even counts read the first velocity target as current and the second as last
            // frame's; odd counts swap them, matching the targets Begin and ChangePass chose.
            if (this.pixelVelocityTextureCount % 2 == 0)
            {
                motionBlurEffect.Parameters["RenderTargetTexture"].SetValue(this.sceneRenderTarget);
                motionBlurEffect.Parameters["CurFrameVelocityTexture"].SetValue(this.pixelVelocityTexture1);
                motionBlurEffect.Parameters["LastFrameVelocityTexture"].SetValue(this.pixelVelocityTexture2);
            }
            else
            {
                motionBlurEffect.Parameters["RenderTargetTexture"].SetValue(this.sceneRenderTarget);
                motionBlurEffect.Parameters["CurFrameVelocityTexture"].SetValue(this.pixelVelocityTexture2);
                motionBlurEffect.Parameters["LastFrameVelocityTexture"].SetValue(this.pixelVelocityTexture1);
            }

            int w;
            int h;
            // A null target means the back buffer, whose size comes from the presentation
            // parameters.
            if (renderTarget == null)
            {
                w = BraveFen.presentationParameters.BackBufferWidth;
                h = BraveFen.presentationParameters.BackBufferHeight;
            }
            else
            {
                w = renderTarget.Width;
                h = renderTarget.Height;
            }
            //オリジンとプロジェクション行列をエフェクトへ渡す
            effect.Parameters["World"].SetValue(Matrix.Identity);
            // The projection maps a w by h area centered on the origin onto the whole target, with
            // depth from 0 to 1.
            effect.Parameters["WorldViewProjection"].SetValue(Matrix.CreateOrthographic(w, h, 0, 1));

            //エフェクトの描画とフルスクリーンの描画
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                BraveFen.game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertex, 0, 2);
            }
        }
    }
}
