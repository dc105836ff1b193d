/*
 * Adds depth-of-field settings to MotionBlur. The constructor sizes the kernel array, then
 * SetDepthOfField stores the values and rebuilds the pixel-scaled offsets that are uploaded to the
 * effect.
 */
using Microsoft.Xna.Framework;

namespace BraveFen
{
	public class MotionBlur_DepthofField : MotionBlur
	{
		

		public Vector2[] TwelveKernel;
		Vector2[] TwelveKernelBase ={ new Vector2(1,1), new Vector2(1,-1), new Vector2(-1,1),new Vector2(-1,-1),new Vector2(-0.5f,-0.5f),new Vector2(0.5f,0.5f)};
		public float blurConst = 4.0f;
		public float focalDistance = 300;
		public float HyperFocalDistance = 0.01f;
		public float MaxBlurFactor = 6.0f/7.0f;
		public Vector4 FocalPlane;
		public MotionBlur_DepthofField()
		{			

			TwelveKernel = new Vector2[TwelveKernelBase.Length];
			FocalPlane = Vector4.One;
			
			// This call dereferences sceneRenderTarget and motionBlurEffect, so both must already
			// be non-null here.
			SetDepthOfField(blurConst, focalDistance, HyperFocalDistance);
		}

		public void SetDepthOfField(float blur, float focal, float focaldistance)
		{
			blurConst = blur;
			focalDistance = focal;
			HyperFocalDistance = focaldistance;
			UpdateTechniqueSpecificVariables();
		}

		protected void UpdateTechniqueSpecificVariables()
		{
			// Turns blurConst pixels into a fraction of the target size: with blurConst 4 and
			// width 800, base offset (1,1) gets X = 0.005.
			float invWidth = blurConst / sceneRenderTarget.Width;
			float invHeight = blurConst / sceneRenderTarget.Height;

			for (int i = 0; i < TwelveKernelBase.Length; i++)
			{
				TwelveKernel[i] = TwelveKernelBase[i];
				TwelveKernel[i].X *= invWidth;
				TwelveKernel[i].Y *= invHeight;
			}
			// Plane z = focalDistance, since its dot product with (x,y,z,1) is z minus
			// focalDistance.
			FocalPlane = new Vector4(0,0,1, -focalDistance);

			motionBlurEffect.Parameters["TwelveKernel"].SetValue(TwelveKernel);

		}
	}
}
