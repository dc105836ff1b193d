// Bloom pass 4: combines the blurred bright parts (BloomTexture) with the scene, which
// SpriteBatch draws as its sprite texture on s0. The techniques after the first one change how
// the scene (the base) is read before the combine:
// - depth of field: the base's alpha says how much a pixel is blurred (1 = sharp, 0 = fully
//   blurred) over the TwelveKernel taps (12, or the first 4 for the low variants);
// - motion blur: the base is read MotionBlurCount steps back along the pixel's velocity;
// - shock wave: the base's texture coordinates are moved by ShockWaveTexture's distortion, and
//   ShockWaveColor is added where a wave is.
//
// Velocity textures (CurFrameVelocityTexture, LastFrameVelocityTexture): a scene draws, through
// ChangePass(1), RG = 0.5 + velocity * 5 and A = 1, velocity being the pixel's motion over the
// frame in texture coordinates (x right, y down; at most 0.1 either way). The targets are
// cleared to (0, 0, 0, 0), no motion. The decode, (RG - 0.5 * A) * 0.2, is linear, so filtered
// texels at a drawn edge give part of the velocity. The blur follows the mean of the two frames.
//
// ShockWaveTexture (written by ShockWave): offset in texture coordinates of the target's height,
// times 10, as R = +x, G = -x, B = +y, A = -y; (0, 0, 0, 0) is no distortion.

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

texture ShockWaveTexture;
sampler ShockWaveSampler = sampler_state
{
    Texture = (ShockWaveTexture);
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
float AspectRatioHW;
float3 ShockWaveColor;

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

float4 DepthOfField(float2 texCoord, int taps)
{
    float4 base = tex2D(TextureSampler, texCoord);
    float4 blurred = base;
    for (int i = 0; i < taps; i++)
    {
        blurred += tex2D(TextureSampler, texCoord + TwelveKernel[i]);
    }
    blurred /= taps + 1;
    return lerp(blurred, base, base.a);
}

float2 Velocity(float2 texCoord)
{
    float4 current = tex2D(CurFrameVelocitySampler, texCoord);
    float4 last = tex2D(LastFrameVelocitySampler, texCoord);
    float2 velocity = (current.rg - 0.5 * current.a) + (last.rg - 0.5 * last.a);
    return velocity * 0.1;
}

// Reads the base at MotionBlurCount + 1 points from the pixel back along its velocity, each
// through the depth of field with the given taps (0 = none).
float4 MotionBlur(float2 texCoord, int taps)
{
    float2 velocity = Velocity(texCoord);
    int steps = max((int)MotionBlurCount, 1);
    float4 sum = 0;
    for (int i = 0; i <= steps; i++)
    {
        sum += DepthOfField(texCoord - velocity * i / steps, taps);
    }
    return sum / (steps + 1);
}

float4 BloomCombinePS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return Combine(tex2D(TextureSampler, texCoord), texCoord);
}

float4 DepthOfFieldPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return Combine(DepthOfField(texCoord, 12), texCoord);
}

float4 LowDepthOfFieldPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return Combine(DepthOfField(texCoord, 4), texCoord);
}

float4 MotionBlurPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return Combine(MotionBlur(texCoord, 0), texCoord);
}

float4 DepthOfFieldMotionBlurPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    return Combine(MotionBlur(texCoord, 4), texCoord);
}

float4 LowDepthOfFieldShockWavePS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 wave = tex2D(ShockWaveSampler, texCoord);
    float2 offset = float2((wave.r - wave.g) * AspectRatioHW, wave.b - wave.a) * 0.1;
    float4 color = Combine(DepthOfField(texCoord + offset, 4), texCoord);
    color.rgb += ShockWaveColor * saturate(wave.r + wave.g + wave.b + wave.a);
    return color;
}

technique BloomCombine
{
    pass Pass1
    {
        PixelShader = compile ps_3_0 BloomCombinePS();
    }
}

technique BloomCombine_DepthOfFiled
{
    pass Pass1
    {
        PixelShader = compile ps_3_0 DepthOfFieldPS();
    }
}

technique BloomCombine_LowDepthOfFiled
{
    pass Pass1
    {
        PixelShader = compile ps_3_0 LowDepthOfFieldPS();
    }
}

technique BloomCombine_MotionBlur
{
    pass Pass1
    {
        PixelShader = compile ps_3_0 MotionBlurPS();
    }
}

technique BloomCombine_DepthOfFiled_MotionBlur
{
    pass Pass1
    {
        PixelShader = compile ps_3_0 DepthOfFieldMotionBlurPS();
    }
}

technique BloomCombine_LowDepthOfFiled_ShockWave
{
    pass Pass1
    {
        PixelShader = compile ps_3_0 LowDepthOfFieldShockWavePS();
    }
}
