// Full-screen motion blur with depth of field, drawn by MotionBlur as a quad in pixels
// (VertexPositionTexture) through WorldViewProjection. The pixel shader reads
// RenderTargetTexture (the scene) MotionBlurCount steps back along the pixel's velocity; each
// read adds the 6 TwelveKernel taps that MotionBlur_DepthofField sets, as much as the scene's
// alpha says (1 = sharp, 0 = fully blurred). Without the kernel the taps all land on the pixel.
//
// Velocity textures (CurFrameVelocityTexture, LastFrameVelocityTexture): a scene draws, through
// ChangePass(1), RG = 0.5 + velocity * 5 and A = 1, velocity being the pixel's motion over the
// frame in texture coordinates (x right, y down; at most 0.1 either way). The targets are
// cleared to (0, 0, 0, 0), no motion. The decode, (RG - 0.5 * A) * 0.2, is linear, so filtered
// texels at a drawn edge give part of the velocity. The blur follows the mean of the two frames.

texture RenderTargetTexture;
sampler SceneSampler = sampler_state
{
    Texture = (RenderTargetTexture);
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

float4x4 World;
float4x4 WorldViewProjection;
float MotionBlurCount;
float2 TwelveKernel[6];

struct VertexShaderInput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

VertexShaderOutput FullscreenVS(VertexShaderInput input)
{
    VertexShaderOutput output;
    output.Position = mul(input.Position, WorldViewProjection);
    output.TexCoord = input.TexCoord;
    return output;
}

float4 DepthOfField(float2 texCoord)
{
    float4 base = tex2D(SceneSampler, texCoord);
    float4 blurred = base;
    for (int i = 0; i < 6; i++)
    {
        blurred += tex2D(SceneSampler, texCoord + TwelveKernel[i]);
    }
    blurred /= 7;
    return lerp(blurred, base, base.a);
}

float4 MotionBlurPS(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 current = tex2D(CurFrameVelocitySampler, texCoord);
    float4 last = tex2D(LastFrameVelocitySampler, texCoord);
    float2 velocity = ((current.rg - 0.5 * current.a) + (last.rg - 0.5 * last.a)) * 0.1;
    int steps = max((int)MotionBlurCount, 1);
    float4 sum = 0;
    for (int i = 0; i <= steps; i++)
    {
        sum += DepthOfField(texCoord - velocity * i / steps);
    }
    return sum / (steps + 1);
}

technique PostProcessMotionBlur_DepthOfFiled
{
    pass Pass1
    {
        VertexShader = compile vs_3_0 FullscreenVS();
        PixelShader = compile ps_3_0 MotionBlurPS();
    }
}
