// Laser beam particles: each particle is a quad placed and aged on the GPU. Particles whose
// index is listed in FrontListTexture are the beam's front and are drawn unfaded at MaxColor.

float4x4 View;
float4x4 Projection;

float CurrentTime;
float Duration;
float DurationRandomness;
float3 Gravity;
float EndVelocity;
float4 MinColor;
float4 MaxColor;

// x is the minimum, y the maximum.
float2 StartSize;
float2 EndSize;

// Looked up by the game but never set; the list itself comes from FrontListTexture.
float FrontList;
// How many leading texels of FrontListTexture hold particle indices (the rest are -1).
float FrontListNum;
float2 FrontListTextureSize;

texture Texture;
sampler Sampler = sampler_state
{
    Texture = (Texture);
};

texture FrontListTexture;
sampler FrontListSampler = sampler_state
{
    Texture = (FrontListTexture);
};

struct VertexShaderInput
{
    float4 Position_Scale : POSITION0;
    float4 Velocity_Random : NORMAL0;
    float4 Axis_Rotate : NORMAL1;
    float Time : TEXCOORD0;
    float2 Corner : POSITION1;
    float2 TexCood : TEXCOORD1;
    float2 Index : COLOR0;
    float IndexBufferIndex : BLENDINDICES0;
};

struct VertexShaderOutput
{
    float4 Position : POSITION0;
    float4 Color : COLOR0;
    float2 TextureCoordinate : TEXCOORD0;
    float2 ParticleIndex : TEXCOORD1;
};

struct PixelShaderInput
{
    float4 Color : COLOR0;
    float2 TextureCoordinate : TEXCOORD0;
    float2 ParticleIndex : TEXCOORD1;
};

// Turns v around the unit axis by angle radians (Rodrigues).
float3 Rotate(float3 v, float3 axis, float angle)
{
    float s = sin(angle);
    float c = cos(angle);
    return v * c + cross(axis, v) * s + axis * dot(axis, v) * (1 - c);
}

VertexShaderOutput VertexShaderFunction(VertexShaderInput input)
{
    VertexShaderOutput output;

    float random = input.Velocity_Random.w;
    float age = (CurrentTime - input.Time) * (1 + random * DurationRandomness);
    float normalizedAge = saturate(age / Duration);

    // Distance travelled while the speed eases from its start to start * EndVelocity.
    float3 velocity = input.Velocity_Random.xyz;
    float startVelocity = length(velocity);
    float endVelocity = startVelocity * EndVelocity;
    float velocityIntegral = startVelocity * normalizedAge +
                             (endVelocity - startVelocity) * normalizedAge * normalizedAge / 2;
    float3 position = input.Position_Scale.xyz;
    position += velocity / max(startVelocity, 0.0001) * velocityIntegral * Duration;
    position += Gravity * age * normalizedAge;

    float startSize = lerp(StartSize.x, StartSize.y, random);
    float endSize = lerp(EndSize.x, EndSize.y, random);
    float size = lerp(startSize, endSize, normalizedAge) * input.Position_Scale.w;

    float3 corner = float3(input.Corner / 100 * size, 0);
    position += Rotate(corner, input.Axis_Rotate.xyz, input.Axis_Rotate.w);

    output.Position = mul(mul(float4(position, 1), View), Projection);

    float4 color = lerp(MinColor, MaxColor, random);
    color.a *= 1 - normalizedAge;
    output.Color = color;

    output.TextureCoordinate = float2(input.TexCood.x, input.TexCood.y * 0.5 + 0.5);
    // COLOR0 arrives normalized, so the slot index is scaled back up from Short2's range.
    output.ParticleIndex = float2(floor(input.Index.x * 32767 + 0.5), 0);

    return output;
}

float4 PixelShaderFunction(PixelShaderInput input) : COLOR0
{
    float4 color = input.Color;
    for (int i = 0; i < 128; i++)
    {
        if (i >= FrontListNum)
        {
            break;
        }
        float x = fmod(i, FrontListTextureSize.x);
        float y = floor(i / FrontListTextureSize.x);
        float front = tex2D(FrontListSampler, (float2(x, y) + 0.5) / FrontListTextureSize).x;
        if (abs(front - input.ParticleIndex.x) < 0.5)
        {
            color = MaxColor;
        }
    }
    return tex2D(Sampler, input.TextureCoordinate) * color;
}

technique Particles
{
    pass P0
    {
        VertexShader = compile vs_3_0 VertexShaderFunction();
        PixelShader = compile ps_3_0 PixelShaderFunction();
    }
}
