/*
 * Adds motion blur to plain bloom with two 256×256 velocity render targets that trade roles every
 * frame, one recording this frame's velocities and the other keeping last frame's. The parity of a
 * counter picks the current one. Begin clears it, and ChangePass lets the caller draw either the
 * scene or velocities. End binds both to the combine effect's MotionBlur technique before the base
 * combine and then advances the counter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    public class BloomComponent_MotionBlur : BloomComponent
    {
        // モーションブラー用のパラメータ
        private RenderTarget2D pixelVelocityTexture1, pixelVelocityTexture2;
        /// <summary>
        /// Even values make texture 1 current and texture 2 last; odd values swap them.
        /// </summary>
        private uint pixelVelocityTextureCount = 0;
        private float motionBlurConst = 4.0f;

        public BloomComponent_MotionBlur(string settingName)
            : base(settingName)
        {
        }

        public BloomComponent_MotionBlur(int settingIndex)
            : base(settingIndex)
        {
        }

        /// <summary>
        /// PreserveContents keeps a velocity target's data across render-target switches, so it can
        /// still be read as last frame's one frame later; the blur count starts at 4.
        /// </summary>
        protected override void Create(int settingIndex)
        {
            base.Create(settingIndex);
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_MotionBlur"];
            SurfaceFormat format = presentationParameters.BackBufferFormat;
            DepthFormat depth = DepthFormat.Depth24;
            int width, height;
            width = 256;
            height = 256;
            pixelVelocityTexture1 = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, depth, 0, RenderTargetUsage.PreserveContents);
            pixelVelocityTexture2 = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, depth, 0, RenderTargetUsage.PreserveContents);
            SetMotionBlur(motionBlurConst);
        }

        /// <summary>
        /// Checks for null and IsDisposed so a repeated Dispose does not dispose the targets twice.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (pixelVelocityTexture1 != null && !pixelVelocityTexture1.IsDisposed)
            {
                pixelVelocityTexture1.Dispose();
            }
            if (pixelVelocityTexture2 != null && !pixelVelocityTexture2.IsDisposed)
            {
                pixelVelocityTexture2.Dispose();
            }
        }

        public void SetMotionBlur(float blurconst)
        {
            motionBlurConst = blurconst;
            bloomCombineEffect.Parameters["MotionBlurCount"].SetValue(motionBlurConst);
        }

        public override void Begin(GameTime gameTime)
        {
            //１フレーム目は初期化
            if (pixelVelocityTextureCount == 0)
            {
                // Clearing both on the first frame keeps the one read as previous from holding
                // undefined data.
                game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture1);
                game.GraphicsDevice.Clear(Color.Transparent);
                game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture2);
                game.GraphicsDevice.Clear(Color.Transparent);
            }
            // Only this frame's current target is cleared; the other keeps last frame's
            // velocities.
            if (pixelVelocityTextureCount % 2 == 0)
            {
                game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture1);
                game.GraphicsDevice.Clear(Color.Transparent);
            }
            else
            {
                game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture2);
                game.GraphicsDevice.Clear(Color.Transparent);
            }
            base.Begin(gameTime);
        }

        public override void End(RenderTarget2D dstRT)
        {
            // Rebinding the scene target unbinds the velocity target before the combine effect
            // samples it.
            game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            if (pixelVelocityTextureCount % 2 == 0)
            {
                bloomCombineEffect.Parameters["CurFrameVelocityTexture"].SetValue(pixelVelocityTexture1);
                bloomCombineEffect.Parameters["LastFrameVelocityTexture"].SetValue(pixelVelocityTexture2);
            }
            else
            {
                bloomCombineEffect.Parameters["CurFrameVelocityTexture"].SetValue(pixelVelocityTexture2);
                bloomCombineEffect.Parameters["LastFrameVelocityTexture"].SetValue(pixelVelocityTexture1);
            }
            base.End(dstRT);
            // Incremented after the combine so the next Begin flips the roles.
            ++pixelVelocityTextureCount;
        }

        /// <summary>
        /// A value of 0 selects the scene target and 1 selects this frame's velocity target; any
        /// other value throws ArgumentOutOfRangeException.
        /// </summary>
        public void ChangePass(int pass)
        {
            if (pass == 0)
            {
                game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            }
            else if( pass == 1)
            {
                if (pixelVelocityTextureCount % 2 == 0)
                {
                    game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture1);
                }
                else
                {
                    game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture2);
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("pass");
            }
        }
    }
}
