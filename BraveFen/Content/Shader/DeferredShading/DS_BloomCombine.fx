// Deferred shading's bloom pass 4: BloomCombine's combine, with the blur amount read from
// DofTexture's red channel (0 = sharp, 1 = fully blurred over the 12 TwelveKernel taps)
// instead of the scene's alpha, and ReduceColor dimming the blurred part (0 = not at all).
// The scene is SpriteBatch's sprite texture on s0.
//
// Velocity textures (CurFrameVelocityTexture, LastFrameVelocityTexture): as in BloomCombine, a
// scene draws RG = 0.5 + velocity * 5 and A = 1, velocity being the pixel's motion over the
// frame in texture coordinates (x right, y down; at most 0.1 either way). Cleared targets,
// (0, 0, 0, 0), are no motion. The decode, (RG - 0.5 * A) * 0.2, is linear, so filtered texels
// at a drawn edge give part of the velocity. The blur follows the mean of the two frames.

sampler TextureSampler : register(s0);

texture BloomTexture;
sampler BloomSampler = sampler_state
{
    Texture = (BloomTexture);
    AddressU = Clamp;
    AddressV = Clamp;
    MinFilter = Linear;
    MagFilter = Linear;
};

texture CurFrameVelocityTexture;
sampler CurFrameVelocitySampler = sampler_state
{
    Texture = (CurFrameVelocityTexture);
    AddressU = Clamp;
    AddressV = Clamp;
    MinFilter = Linear;
    MagFilter = Linear;
};

texture LastFrameVelocityTexture;
sampler LastFrameVelocitySampler = sampler_state
{
    Texture = (LastFrameVelocityTexture);
    AddressU = Clamp;
    AddressV = Clamp;
    MinFilter = Linear;
    MagFilter = Linear;
};

texture DofTexture;
sampler DofSampler = sampler_state
{
    Texture = (DofTexture);
    AddressU = Clamp;
    AddressV = Clamp;
    MinFilter = Linear;
    MagFilter = Linear;
};

float BloomIntensity;
float BaseIntensity;
float BloomSaturation;
float BaseSaturation;

float2 TwelveKernel[12];
float MotionBlurCount;
float ReduceColor;

float3 AdjustSaturation(float3 color, float saturation)
{
    float grey = dot(color, float3(0.3, 0.59, 0.11));
    return lerp(grey, color, saturation);
}

// Each image's saturation adjusted and scaled by its intensity, the base darkened where the
// bloom is bright, then both added.
float4 Combine(float4 base, float2 texCoord)
{
    float3 bloom = AdjustSaturation(tex2D(BloomSampler, texCoord).rgb, BloomSaturation) * BloomIntensity;
    float3 color = AdjustSaturation(base.rgb, BaseSaturation) * BaseIntensity;
    color *= 1 - saturate(bloom);
    return float4(color + bloom, 1);
}

float4 DepthOfField(float2 texCoord)
{
    float4 base = tex2D(TextureSampler, texCoord);
    float4 blurred = base;
    for (int i = 0; i < 12; i++)
    {
        blurred += tex2D(TextureSampler, texCoord + TwelveKernel[i]);
    }
    blurred *= (1 - ReduceColor) / 13;
    return lerp(base, blurred, tex2D(DofSampler, texCoord).r);
}

float2 Velocity(float2 texCoord)
{
    float4 current = tex2D(CurFrameVelocitySampler, texCoord);
    float4 last = tex2D(LastFrameVelocitySampler, texCoord);
    float2 velocity = (current.rg - 0.5 * current.a) + (last.rg - 0.5 * last.a);
    return velocity * 0.1;
}

// Reads the base at MotionBlurCount + 1 points from the pixel back along its velocity, each
// through the depth of field.
float4 MotionBlur(float2 texCoord)
{
    float2 velocity = Velocity(texCoord);
    int steps = max((int)MotionBlurCount, 1);
    float4 sum = 0;
    for (int i = 0; i <= steps; i++)
    {
        sum += DepthOfField(texCoord - velocity * i / steps);
    }
    return sum / (steps + 1);
}

float4 DepthOfFieldPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return Combine(DepthOfField(texCoord), texCoord);
}

float4 DepthOfFieldMotionBlurPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return Combine(MotionBlur(texCoord), texCoord);
}

technique BloomCombine_DepthOfFiled
{
    pass Pass1
    {
        PixelShader = compile ps_3_0 DepthOfFieldPS();
    }
}

technique BloomCombine_DepthOfFiled_MotionBlur
{
    pass Pass1
    {
        PixelShader = compile ps_3_0 DepthOfFieldMotionBlurPS();
    }
}
