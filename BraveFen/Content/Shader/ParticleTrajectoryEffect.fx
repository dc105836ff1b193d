// Trajectory particles: each particle is a quad placed and aged on the GPU, drawn with the
// particle texture tinted between MinColor and MaxColor and fading with age.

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

texture Texture;
sampler Sampler = sampler_state
{
    Texture = (Texture);
};

struct VertexShaderInput
{
    float4 Position_Scale : POSITION0;
    float4 Velocity_Random : NORMAL0;
    float4 Axis_Rotate : NORMAL1;
    float4 PlaneNormal : NORMAL2;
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
};

struct PixelShaderInput
{
    float4 Color : COLOR0;
    float2 TextureCoordinate : TEXCOORD0;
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

    // The quad lies in the trajectory plane: along the front, and across it on the side
    // perpendicular to both the front and the plane's normal.
    float2 corner = input.Corner / 100 * size;
    float3 front = Rotate(float3(1, 0, 0), input.Axis_Rotate.xyz, input.Axis_Rotate.w);
    float3 side = cross(input.PlaneNormal.xyz, front);
    position += front * corner.x + side / max(length(side), 0.0001) * corner.y;

    output.Position = mul(mul(float4(position, 1), View), Projection);

    float4 color = lerp(MinColor, MaxColor, random);
    color.a *= 1 - normalizedAge;
    output.Color = color;

    output.TextureCoordinate = float2(input.TexCood.x, input.TexCood.y * 0.5 + 0.5);

    return output;
}

float4 PixelShaderFunction(PixelShaderInput input) : COLOR0
{
    return tex2D(Sampler, input.TextureCoordinate) * input.Color;
}

technique Particles
{
    pass P0
    {
        VertexShader = compile vs_3_0 VertexShaderFunction();
        PixelShader = compile ps_3_0 PixelShaderFunction();
    }
}
