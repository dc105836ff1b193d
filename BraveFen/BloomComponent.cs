#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace BraveFen
{
    /// <summary>
    /// BloomComponentクラス。
    /// </summary>
    public class BloomComponent
    {
        #region Fields and Properties

        protected Effect bloomExtractEffect;
        protected Effect bloomCombineEffect;
        protected Effect gaussianBlurEffect;
        public RenderTarget2D sceneRenderTarget;

        protected float[] sampleWeights;
        protected Vector2[] sampleOffsets;

        /// <summary>
        /// Structure holding all the different settings combinations
        /// that can be used to control the appearance of the bloom.
        /// </summary>
        public struct BloomSettings
        {
            public string Name;

            public float BloomThreshold;
            public float BlurAmount;
            public float BloomIntensity;
            public float BaseIntensity;
            public float BloomSaturation;
            public float BaseSaturation;

            public BloomSettings(string name, float bloomThreshold, float blurAmount,
                    float bloomIntensity, float baseIntensity,
                    float bloomSaturation, float baseSaturation)
            {
                Name = name;
                BloomThreshold = bloomThreshold;
                BlurAmount = blurAmount;
                BloomIntensity = bloomIntensity;
                BaseIntensity = baseIntensity;
                BloomSaturation = bloomSaturation;
                BaseSaturation = baseSaturation;
            }

            /// <summary>
            /// Index 0 is the default applied before any constructor runs. The int constructor and
            /// ChangeSetting(int) index into this order, so add new presets at the end rather than
            /// inserting them.
            /// </summary>
            static public readonly BloomSettings[] PresetSettings =
            {
                //                   Name        Thresh  Blur Bloom  Base  BlmSat BseSat
                new BloomSettings("Avatar Dairansen", 0.5f, 2,  1.25f, 1,    1,   1),
                new BloomSettings("Avatar Running", 0.7f, 1.5f, 1,  1,    1,   1),
                new BloomSettings("Avatar Climbing", 0.5f, 1.5f, 1,  1,    1,   1),
                new BloomSettings("Default",     0.25f,  4,     1.25f, 1,    1,   1),
                new BloomSettings("Soft",        0,      3,     1,     1,    1,   1),
                new BloomSettings("Desaturated", 0.5f,   8,     2,     1,    0,   1),
                new BloomSettings("Saturated",   0.25f,  4,     2,     1,    2,   0),
                new BloomSettings("Blurry",      0,      2,     1,     0.1f, 1,   1),
                new BloomSettings("Subtle",      0.5f,   2,     1,     1,    1,   1),
                new BloomSettings("WeakSoft",    0,      1,   1,     1,    1,   1),
            };
        }

        /// <summary>
        /// This is a struct copy of the preset, so editing fields of settings changes only this
        /// instance, never PresetSettings.
        /// </summary>
        public BloomSettings settings = BloomSettings.PresetSettings[0];

        // 各バッファ確認用
        public enum IntermediateBuffer
        {
            /// <summary>
            /// A pass runs its shader only when showBuffer is at least that pass's value. Always
            /// (-1) turns every pass into a plain copy, and FinalResult enables all four.
            /// </summary>
            Always = -1,
            PreBloom = 0,
            BlurredHorizontally = 1,
            BlurredBothWays = 2,
            FinalResult = 3,
        }
        protected IntermediateBuffer showBuffer = IntermediateBuffer.FinalResult;

        // The derived components read the game's shared objects under these names.
        protected static BraveFen game { get { return BraveFen.game; } }
        protected static SpriteBatch spriteBatch { get { return BraveFen.spriteBatch; } }
        protected static PresentationParameters presentationParameters { get { return BraveFen.presentationParameters; } }
        public IntermediateBuffer ShowBuffer
        {
            set { showBuffer = value; }
            get { return showBuffer; }
        }
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BloomComponent"/> class.
        /// </summary>
        /// <param name="settingName">Name of Bloom Setting</param>
        public BloomComponent(string settingName)
        {
            //settingNameからsettingIndexを決定
            int settingIndex = 0;
            // If no name matches, the loop ends with settingIndex equal to the array length and
            // Create throws IndexOutOfRangeException. A null name never matches.
            for (; settingIndex < BloomSettings.PresetSettings.Length; ++ settingIndex)
            {
                if (settingName == BloomSettings.PresetSettings[settingIndex].Name)
                {
                    break;
                }
            }

            //初期化
            Create(settingIndex);

        }

        public BloomComponent(int settingIndex)
        {
            Create(settingIndex);
        }

        /// <summary>
        /// This is virtual and called from the base constructor, so an override runs before the
        /// derived constructor body. Derived field initializers have already run by then.
        /// </summary>
        protected virtual void Create(int settingIndex)
        {
            //設定を適用
            ChangeSetting(settingIndex);

            //テクスチャなどのメモリを確保
            bloomExtractEffect = BraveFen.game.Content.Load<Effect>("Shader/BloomExtract").Clone();
            // The effects are cloned because ContentManager returns one cached instance per asset.
            // Cloning keeps the parameters and CurrentTechnique set on them private to this
            // component.
            bloomCombineEffect = BraveFen.game.Content.Load<Effect>("Shader/BloomCombine").Clone();
            gaussianBlurEffect = BraveFen.game.Content.Load<Effect>("Shader/GaussianBlur").Clone();
            // The scene target copies the back buffer's size, format and multisample count, so
            // drawing into it matches drawing to the screen.
            PresentationParameters pp = BraveFen.game.GraphicsDevice.PresentationParameters;
            SurfaceFormat format = pp.BackBufferFormat;

            // Depth24 gives scene drawing its own depth buffer. PreserveContents keeps the scene
            // when the target is bound again (ChangePass, End); Begin clears it every frame.
            sceneRenderTarget = new RenderTarget2D(BraveFen.game.GraphicsDevice, pp.BackBufferWidth
                                                  , pp.BackBufferHeight
                                                  , false, format, DepthFormat.Depth24
                                                  , pp.MultiSampleCount, RenderTargetUsage.PreserveContents);
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="BloomComponent"/> is reclaimed by garbage collection.
        /// </summary>
        ~BloomComponent()
        {
            Dispose();
        }

        public virtual void Dispose()
        {

            // The check lets Dispose run more than once, both explicitly and again from the
            // finalizer.
            if (sceneRenderTarget != null && !sceneRenderTarget.IsDisposed)
            {
                sceneRenderTarget.Dispose();
            }
            // The cloned effects belong to this component alone.
            bloomExtractEffect?.Dispose();
            bloomCombineEffect?.Dispose();
            gaussianBlurEffect?.Dispose();
        }
        #endregion

        #region Game-side Drawing
        /// <summary>
        /// Redirects every following draw into sceneRenderTarget until End is called. Without a
        /// matching End, the frame never reaches the screen.
        /// </summary>
        public virtual void Begin(GameTime gameTime)
        {
            BraveFen.game.GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            BraveFen.game.GraphicsDevice.Clear(BraveFen.bgColor);
        }

        /// <summary>
        /// A null target makes the final pass draw to the back buffer.
        /// </summary>
        public virtual void End()
        {
            End(null);
        }
        /// <summary>
        /// Finalizes the Bloom post-process effect.
        /// </summary>
        public virtual void End(RenderTarget2D dstRT)
        {
            //テクスチャの初期化
            //NOTE:BasicModelEffectに登録する画像が勝手にクリップされることがあるので対策。
            for (int i = 0; i < 16; ++i)
            {
                // Resets all 16 sampler slots and unbinds their textures, so sampler state left by
                // scene drawing cannot clip textures sampled in the passes below.
                BraveFen.game.GraphicsDevice.SamplerStates[i] = SamplerState.LinearClamp;
                BraveFen.game.GraphicsDevice.Textures[i] = null;
            }

            //輝度抽出用のパラメータを書き込む
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(settings.BloomThreshold);

            //
            // Pass 1: draw the scene into rendertarget 1, using a
            // shader that extracts only the brightest parts of the image.
            //
            BraveFen.game.GraphicsDevice.SetRenderTarget(BraveFen.renderTarget1);

            //spriteBatchによる描画を開始
            try
            {
                // If Begin throws, the target is switched back to dstRT and the exception is
                // passed on to the caller.
                BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, showBuffer < IntermediateBuffer.PreBloom ? null : bloomExtractEffect);
            }
            catch
            {
                BraveFen.game.GraphicsDevice.SetRenderTarget(dstRT);
                throw;
            }
                
            //シーンの描画情報をPixelShaderにて明度抽出をする
            BraveFen.spriteBatch.Draw(sceneRenderTarget,
                                   new Rectangle(0, 0, BraveFen.renderTarget1.Width, BraveFen.renderTarget1.Height),
                                   Color.White);
            BraveFen.spriteBatch.End();

            //
            // Pass 2: draw from rendertarget 1 into rendertarget 2,
            // using a shader to apply a horizontal gaussian blur filter.
            //
            SetBlurEffectParameters(1.0f / BraveFen.renderTarget1.Width, 0);

            // Both blur passes take their texel step from renderTarget1's size. For a width of
            // 640, dx is 1/640, which is one texel.
            BraveFen.game.GraphicsDevice.SetRenderTarget(BraveFen.renderTarget2);

            // Below BlurredHorizontally, the extracted image passes through unblurred.
            if (showBuffer >= IntermediateBuffer.BlurredHorizontally)
            {
                BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, gaussianBlurEffect);
            }
            else
            {
                BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null);
            }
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

            if (showBuffer >= IntermediateBuffer.BlurredBothWays)
            {
                BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, gaussianBlurEffect);
            }
            else
            {
                BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null);
            }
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

            // BloomTexture is renderTarget1, which holds the result of pass 3 at this point.
            EffectParameterCollection parameters = bloomCombineEffect.Parameters;

            parameters["BloomTexture"].SetValue(BraveFen.renderTarget1);
            parameters["BloomIntensity"].SetValue(settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(settings.BaseSaturation);

            // The combine shader is applied only at FinalResult. Otherwise the scene target is
            // copied to dstRT unchanged.
            if (showBuffer >= IntermediateBuffer.FinalResult)
            {
                BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, bloomCombineEffect);
            }
            else
            {
                BraveFen.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null);
            }

            // The destination rectangle always uses the back buffer size, even when dstRT is a
            // render target.
            BraveFen.spriteBatch.Draw(sceneRenderTarget,
                                   new Rectangle(0, 0, BraveFen.presentationParameters.BackBufferWidth, BraveFen.presentationParameters.BackBufferHeight),
                                   Color.White);
            BraveFen.spriteBatch.End();
        }
        #endregion


        #region Effect Parameter Settings

        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable gaussian blur filter.
        /// </summary>
        protected void SetBlurEffectParameters(float dx, float dy)
        {
            //ブラーに使用するパラメータをコピーするためのメモリを確保
            //  EffectParameter.Elements：表現できるパラメータをまとめたコレクション
            EffectParameter weightsParameter;
            EffectParameter offsetsParameter;

            // These names must match the array parameters declared in the GaussianBlur shader.
            weightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
            offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            if (sampleWeights == null)
            {
                // The arrays are sized once from the shader's array length and reused on every
                // call. The count must be odd (one centre tap plus pairs). With an even count, the
                // pair loop writes past the end.
                sampleWeights = new float[sampleCount];
                sampleOffsets = new Vector2[sampleCount];
            }

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                // Each pair shares one weight. With BlurAmount 4, G(1)/G(0) = exp(-1/32), about
                // 0.97.
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                // Taps land at ±1.5, ±3.5 and ±5.5 texels for i = 0, 1 and 2, scaled by dx or dy
                // into texture coordinates.
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // After this step the weights sum to 1, so the blur keeps overall brightness.
                sampleWeights[i] /= totalWeights;
            }


            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Evaluates a single point on the gaussian falloff curve.
        /// Used for setting up the blur filter weightings.
        /// </summary>
        float ComputeGaussian(float n)
        {
            // BlurAmount must be greater than zero. At zero, both factors divide by zero and every
            // weight becomes NaN.
            float Blur = settings.BlurAmount;

            // The leading factor is the same for every tap and cancels in the normalization, so
            // only the exponential shapes the kernel.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * Blur))
                         * Math.Exp(-(n * n) / (2 * Blur * Blur)));
        }

        #endregion



        /// <summary>
        /// Set BloomComponent's Setting
        /// </summary>
        /// <param name="settingName">Name of Bloom Setting</param>
        public void ChangeSetting(string settingName)
        {
            //settingNameからsettingIndexを決定
            int settingIndex = 0;
            for (; settingIndex < BloomSettings.PresetSettings.Length; ++settingIndex)
            {
                // An unknown or null name leaves settingIndex at the array length, so the int
                // overload throws and settings keeps its previous value.
                if (settingName == BloomSettings.PresetSettings[settingIndex].Name)
                {
                    break;
                }
            }

            //設定を適用
            ChangeSetting(settingIndex);
        }

        /// <summary>
        /// Set BloomComponent's Setting
        /// </summary>
        /// <param name="settingIndex">Number of BloomSettingsArray.</param>
        public void ChangeSetting(int settingIndex)
        {
            // Throws IndexOutOfRangeException for any index outside 0 to PresetSettings.Length -
            // 1.
            settings = BloomSettings.PresetSettings[settingIndex];
        }
    }


}
