// Fast approximate anti-aliasing in its console form. The luma of the pixel's four corners,
// read FRAME_OPT (half a texel) away where linear filtering averages 2x2 texels, says whether
// the pixel is on a high-contrast edge and which way the edge runs. Across flat areas the pixel
// is kept. On an edge, two samples along it half a texel away are averaged, and two more up to
// FRAME_OPT2 (two texels) away are added while their mean stays within the corners' luma range.
// The scene's alpha passes through. Drawn through SpriteBatch with gScreenTexture as its sprite.

texture gScreenTexture;
sampler ScreenSampler = sampler_state
{
    Texture = (gScreenTexture);
    AddressU = Clamp;
    AddressV = Clamp;
    MinFilter = Linear;
    MagFilter = Linear;
};

float2 FRAME_OPT;
float2 FRAME_OPT2;

float Luma(float3 color)
{
    return dot(color, float3(0.299, 0.587, 0.114));
}

float4 FxaaPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 centre = tex2D(ScreenSampler, texCoord);
    float nw = Luma(tex2D(ScreenSampler, texCoord + float2(-1, -1) * FRAME_OPT).rgb);
    float ne = Luma(tex2D(ScreenSampler, texCoord + float2(1, -1) * FRAME_OPT).rgb);
    float sw = Luma(tex2D(ScreenSampler, texCoord + float2(-1, 1) * FRAME_OPT).rgb);
    float se = Luma(tex2D(ScreenSampler, texCoord + float2(1, 1) * FRAME_OPT).rgb);
    float luma = Luma(centre.rgb);
    float lumaMin = min(luma, min(min(nw, ne), min(sw, se)));
    float lumaMax = max(luma, max(max(nw, ne), max(sw, se)));
    if (lumaMax - lumaMin < max(0.05, lumaMax * 0.125))
    {
        return centre;
    }

    // The edge runs across the luma gradient.
    float2 dir = float2((nw + ne) - (sw + se), (ne + se) - (nw + sw));
    dir /= length(dir) + 0.0001;
    float3 nearA = tex2D(ScreenSampler, texCoord - dir * FRAME_OPT).rgb;
    float3 nearB = tex2D(ScreenSampler, texCoord + dir * FRAME_OPT).rgb;
    float3 near = (nearA + nearB) * 0.5;

    // Stretched so that its shorter side is an eighth of a step, and at most one step long.
    float2 far = clamp(dir / (min(abs(dir.x), abs(dir.y)) * 8 + 0.0001), -1, 1) * FRAME_OPT2;
    float3 farA = tex2D(ScreenSampler, texCoord - far).rgb;
    float3 farB = tex2D(ScreenSampler, texCoord + far).rgb;
    float3 wide = (near + (farA + farB) * 0.5) * 0.5;

    float wideLuma = Luma(wide);
    if (wideLuma < lumaMin || wideLuma > lumaMax)
    {
        return float4(near, centre.a);
    }
    return float4(wide, centre.a);
}

technique fxaa
{
    pass Pass1
    {
        PixelShader = compile ps_3_0 FxaaPS();
    }
}
