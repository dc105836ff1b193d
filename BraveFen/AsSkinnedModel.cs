/*
 * Wraps an XNA Model whose Tag carries SkinningData as an animated, drawable object. The
 * constructor checks the tag, gives texture-less effects a white texture, creates the
 * AnimationPlayer, starts the first clip, merges the mesh bounds and resets position, rotation and
 * scale. Update advances the player once per frame, and Draw turns scale, rotation and position
 * into a world matrix and loads the player's bone transforms into every SkinnedEffect before
 * drawing each mesh. The remaining members forward to the player, turning clip names into clips
 * through SkinningData.AnimationClips.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace BraveFen
{
	public class AsSkinnedModel : AsModel
	{
		// 1 アニメーションプレイヤー
		public AnimationPlayer animationPlayer = null;
		// 1 スキニングデータ
		public SkinningData skinningData = null;

		/// <summary>
		/// Holds the 1x1 white texture made in the constructor; it stays null when every effect
		/// already has a texture.
		/// </summary>
		private Texture2D whiteTexture;

		// 2 処理
		public AsSkinnedModel(Model m)
		{
			// 0) Model object をコピー
			model = m;

			// 1) SkinningData 取得
			skinningData = model.Tag as SkinningData;
			if (skinningData == null)
			{
				// Thrown when Tag is null or holds some other type, so no object is ever left
				// without skinning data.
				throw new InvalidOperationException("このモデルのTagにはSkinningDataが設定されていません。\n" +
					"プロセッサにSkinnedModelProcessorを指定してください");
			}

			// 2) テクスチャ的なものが含まれていない場合、
			//           マテリアルに真っ白なテクスチャを設定　(海外の人に対応したやり方)
			foreach (ModelMesh mesh in model.Meshes)
			{
				// The foreach casts each effect to SkinnedEffect, so a mesh that uses any other
				// effect type throws InvalidCastException here and again in Draw.
				foreach (SkinnedEffect effect in mesh.Effects)
				{
					if (effect.Texture == null)
					{
						// One 1x1 white texture is shared by every effect that lacks a texture. It
						// is created only when the first such effect is found, and that needs
						// BraveFen.game.GraphicsDevice to exist at construction.
						if (null == whiteTexture)
						{
							whiteTexture = new Texture2D(BraveFen.game.GraphicsDevice, 1, 1);
							whiteTexture.SetData(new Color[] { Color.White });
						}

						effect.Texture = whiteTexture;
					}
				}
			}

			{
				// 3-1 アニメーションプレイヤー作成
				animationPlayer = new AnimationPlayer(skinningData);

				// 3-2 motionが一個以上あるばあいは最初のmotionを行う。
				if (skinningData.AnimationClips.Count > 0)
				{
					// Takes whichever clip the dictionary enumerates first; the count check above
					// ensures MoveNext finds one.
					Dictionary<string, AnimationClip>.Enumerator iter = skinningData.AnimationClips.GetEnumerator();
					iter.MoveNext();
					AnimationClip clip = iter.Current.Value;
					animationPlayer.StartClip(clip);
				}

				// 3-3 バウンドボックスを準備する
				{
					// もともと入っているかいないかに関わらずBoundingSphereを再設定する
					{
						{
							// The merge starts from the first mesh's sphere, so the bounds do not
							// take in the origin when the meshes lie away from it.
							BoundingSphere = model.Meshes.Count > 0 ? model.Meshes[0].BoundingSphere : new BoundingSphere();
							foreach (ModelMesh mesh in model.Meshes)
							{
								// Each merge grows the sphere until it encloses every mesh's
								// sphere; with no meshes the default sphere is kept.
								BoundingSphere = BoundingSphere.CreateMerged(BoundingSphere, mesh.BoundingSphere);
							}
						}
					}
				}

				// 3-4 座標値等を初期化
				pos = Vector3.Zero;
				rot = Quaternion.Identity;
				scale = Vector3.One;
			}
		}

		public virtual void Update(GameTime gameTime)
		{
			// Steps the animation by the real frame time, so playback speed does not depend on the
			// frame rate.
			animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);
		}

		public override void Draw(AsCamera camera)
		{
			this.Draw(camera.ViewMatrix(), camera.ProjectionMatrix());
		}
		public override void Draw(Matrix view, Matrix projection)
		{
			// 1) 座標とかからマトリックスを作り、自身のポジションにかける
			Matrix mat = Matrix.CreateScale(scale) * Matrix.CreateFromQuaternion(rot) * Matrix.CreateTranslation(pos);

			// 2) 行列ごとに描画
			Matrix[] bones = animationPlayer.GetSkinTransformsInterpolation();
			foreach (ModelMesh mesh in model.Meshes)
			{
				foreach (SkinnedEffect effect in mesh.Effects)
				{
					// Every effect in the mesh gets the same bone palette, and the effect
					// parameters must all be set before mesh.Draw reads them.
					effect.SetBoneTransforms(bones);
					effect.EnableDefaultLighting();
					effect.World = mat;
					effect.View = view;
					effect.Projection = projection;
				}
				mesh.Draw();
			}
		}

		// K01
		// animationPlayer情報の補助関数
		public void StartClip(string name)
		{
			// Name lookups use the dictionary indexer, so an unknown clip name throws
			// KeyNotFoundException before the player is touched; the same holds for every overload
			// that takes names.
			animationPlayer.StartClip(skinningData.AnimationClips[name]);
		}
		public void StartClip(string name, TimeSpan InterpolationTime)
		{
			animationPlayer.StartClip(skinningData.AnimationClips[name], InterpolationTime);
		}
		public void StartClip(string name, TimeSpan InterpolationTime, string nameLeft, string nameRight)
		{
			animationPlayer.StartClip(skinningData.AnimationClips[name], InterpolationTime,
				skinningData.AnimationClips[nameLeft], skinningData.AnimationClips[nameRight]);
		}
		public void StartClip(string name, TimeSpan InterpolationTime, string nameLeft, string nameRight, string nameUp, string nameDown)
		{
			animationPlayer.StartClip(skinningData.AnimationClips[name], InterpolationTime,
				skinningData.AnimationClips[nameLeft], skinningData.AnimationClips[nameRight], skinningData.AnimationClips[nameUp], skinningData.AnimationClips[nameDown]);
		}
		public void StartClip(string name, TimeSpan InterpolationTime, AnimationClip clipLeft, AnimationClip clipRight)
		{
			animationPlayer.StartClip(skinningData.AnimationClips[name], InterpolationTime, clipLeft, clipRight);
		}
		public void StartClip(string name, TimeSpan InterpolationTime, AnimationClip clipLeft, AnimationClip clipRight, AnimationClip clipUp, AnimationClip clipDown)
		{
			animationPlayer.StartClip(skinningData.AnimationClips[name], InterpolationTime, clipLeft, clipRight, clipUp, clipDown);
		}

		public void StartClip(AnimationClip clip)
		{
			animationPlayer.StartClip(clip);
		}
		public void StartClip(AnimationClip clip, TimeSpan InterpolationTime)
		{
			animationPlayer.StartClip(clip, InterpolationTime);
		}
		public void StartClip(AnimationClip clip, TimeSpan InterpolationTime, AnimationClip clipLeft, AnimationClip clipRight)
		{
			animationPlayer.StartClip(clip, InterpolationTime, clipLeft, clipRight);
		}
		public void StartClip(AnimationClip clip, TimeSpan InterpolationTime, AnimationClip clipLeft, AnimationClip clipRight, AnimationClip clipUp, AnimationClip clipDown)
		{
			animationPlayer.StartClip(clip, InterpolationTime, clipLeft, clipRight, clipUp, clipDown);
		}
		public void StartClip(AnimationClip clip, TimeSpan InterpolationTime, string nameLeft, string nameRight)
		{
			animationPlayer.StartClip(clip, InterpolationTime, skinningData.AnimationClips[nameLeft], skinningData.AnimationClips[nameRight]);
		}
		public void StartClip(AnimationClip clip, TimeSpan InterpolationTime, string nameLeft, string nameRight, string nameUp, string nameDown)
		{
			animationPlayer.StartClip(clip, InterpolationTime,
				skinningData.AnimationClips[nameLeft], skinningData.AnimationClips[nameRight], skinningData.AnimationClips[nameUp], skinningData.AnimationClips[nameDown]);
		}

		public void ResetClip(TimeSpan InterpolationTime)
		{
			animationPlayer.ResetClip(InterpolationTime);
		}
		public bool CheckClip(string name)
		{
			// Compares by reference, so it is true only when the playing clip is the very object
			// stored under that name.
			return animationPlayer.currentClipValue == skinningData.AnimationClips[name];
		}

		public void StartInterpolation(TimeSpan InterpolationTime)
		{
			animationPlayer.StartInterpolation(InterpolationTime);
		}
		public void SetInterpolationFlag(bool enable)
		{
			animationPlayer.SetInterpolationFlag(enable);
		}

		// currentClip関連
		public AnimationClip currentClipValue
		{
			get
			{
				return animationPlayer.currentClipValue;
			}
		}
		// currentTime関連
		public TimeSpan currentTimeValue
		{
			get
			{
				return animationPlayer.currentTimeValue;
			}
		}

		// LoopEnable関連
		public bool LoopEnable
		{
			get
			{
				return animationPlayer.LoopEnable;
			}
			set
			{
				animationPlayer.LoopEnable = value;
			}
		}

		// モーションの終了率を取得
		public double EndMotionRate
		{
			get
			{
				// Progress of the current clip as a fraction of its length, e.g. 500 ms into a
				// 2000 ms clip gives 0.25; a clip with zero duration yields NaN or infinity rather
				// than an exception, since the division is in double.
				return animationPlayer.currentTimeValue.TotalMilliseconds / animationPlayer.currentClipValue.Duration.TotalMilliseconds;	// (a)/(a)の丸め誤差があるとマズイので修正(at 2010/04/07)
			}
		}
		public bool EndMotion
		{
			get
			{
				return animationPlayer.EndMotion;
			}
		}

		// 合成レート
		public Vector2 SynthesisInterpolationRate
		{
			get
			{
				return animationPlayer.SynthesisInterpolationRate;
			}
			set
			{
				animationPlayer.SynthesisInterpolationRate = value;
			}
		}
	}
}
