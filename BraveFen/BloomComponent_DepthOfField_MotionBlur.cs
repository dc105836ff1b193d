/*
 * Adds motion blur on top of depth of field by keeping two small velocity render targets that swap
 * roles each frame: one receives this frame's velocities while the other still holds last frame's.
 * A frame counter picks the roles. Begin clears the current target, and ChangePass lets the caller
 * switch drawing between the scene target and the current velocity target. End binds both textures
 * to the combine effect before the base combine pass and then advances the counter. The blur
 * kernel is rebuilt as four diagonal taps scaled by the blur constant.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BraveFen
{
    public class BloomComponent_DepthOfField_MotionBlur : BloomComponent_DepthOfField
    {
        // モーションブラー用のパラメータ
        private RenderTarget2D pixelVelocityTexture1, pixelVelocityTexture2;
        /// <summary>
        /// Parity decides the roles: when the count is even, texture 1 is current and texture 2 is
        /// last; when it is odd, they are reversed.
        /// </summary>
        private uint pixelVelocityTextureCount = 0;

        /// <summary>
        /// このクラスでは、９×９のピクセル４つになるように設定しているので
        /// 他の奴よりブラーのコンスタントを大きめに設定しています。（他が8問題ではない）
        /// </summary>
        private Vector2[] TwelveKernelBase = new Vector2[4]
        {
            new Vector2(1, 1),
            new Vector2(1, -1),
            new Vector2(-1, 1),
            new Vector2(-1, -1)
        };

        private float motionBlurConst = 8.0f;

        public BloomComponent_DepthOfField_MotionBlur(string settingName)
            : base(settingName)
        {
        }

        public BloomComponent_DepthOfField_MotionBlur(int settingIndex)
            : base(settingIndex)
        {
        }

        /// <summary>
        /// Both velocity targets are 256×256 with the back-buffer color format and preserve their
        /// contents, so last frame's velocities survive until the next End reads them.
        /// MaxBlurFactor is set after the base Create, so it replaces whatever the base assigned.
        /// </summary>
        protected override void Create(int settingIndex)
        {
            base.Create(settingIndex);
            bloomCombineEffect.CurrentTechnique = bloomCombineEffect.Techniques["BloomCombine_DepthOfFiled_MotionBlur"];

            // パラメータ初期化
            {
                SurfaceFormat format = presentationParameters.BackBufferFormat;
                DepthFormat depth = DepthFormat.Depth24;
                int width, height;
                width = 256;
                height = 256;
                pixelVelocityTexture1 = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, depth, 0, RenderTargetUsage.PreserveContents);
                pixelVelocityTexture2 = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, depth, 0, RenderTargetUsage.PreserveContents);
                SetMotionBlur(motionBlurConst);
            }
            MaxBlurFactor = 0.8f;
        }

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

        protected override void UpdateTechniqueSpecificVariables()
        {
            float dx, dy;
            // Offsets are in texture coordinates: with blurConst 8 and a 1280-pixel-wide scene, dx
            // = 8 / 1280 = 0.00625, so the tap (1, -1) becomes (0.00625, -8 / height). Only the
            // first four TwelveKernel entries are overwritten.
            dx = blurConst / sceneRenderTarget.Width;
            dy = blurConst / sceneRenderTarget.Height;
            for (int i = 0; i < TwelveKernelBase.Length; i++)
            {
                TwelveKernel[i] = TwelveKernelBase[i];
                TwelveKernel[i].X *= dx;
                TwelveKernel[i].Y *= dy;
            }

            FocalPlane = new Vector4(0, 0, 1, focalDistance);

            bloomCombineEffect.Parameters["TwelveKernel"].SetValue(TwelveKernel);
        }

        public override void Begin(GameTime gameTime)
        {
            //１フレーム目は初期化
            if (pixelVelocityTextureCount == 0)
            {
                // Both targets are cleared on the first frame so that the one read as last frame's
                // velocities holds no leftover data.
                game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture1);
                game.GraphicsDevice.Clear(Color.Transparent);
                game.GraphicsDevice.SetRenderTarget(pixelVelocityTexture2);
                game.GraphicsDevice.Clear(Color.Transparent);
            }
            // Clears the target that this frame treats as current; the other one is left intact as
            // the previous frame.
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
            // Switches output away from the velocity target so it is no longer bound for drawing
            // when the combine effect samples it.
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
            // Advanced only after the combine, so the next Begin flips which target is current.
            ++pixelVelocityTextureCount;
        }

        /// <summary>
        /// Pass 0 draws into the scene target and pass 1 into this frame's velocity target, chosen
        /// by the same parity as Begin and End; any other value throws.
        /// </summary>
        public void ChangePass(int pass)
        {
            if (pass == 0)
            {
                game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            }
            else if (pass == 1)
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
