// Bloom passes 2 and 3: one direction of a separable gaussian blur. BloomComponent sizes its
// arrays from SampleWeights' element count, which must be odd (a centre tap plus pairs), and
// fills in weights summing to one and the taps' offsets in texture coordinates.
// Drawn through SpriteBatch: the sprite texture is on s0.

sampler TextureSampler : register(s0);

float SampleWeights[15];
float2 SampleOffsets[15];

float4 PixelShaderFunction(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 c = 0;
    for (int i = 0; i < 15; i++)
    {
        c += tex2D(TextureSampler, texCoord + SampleOffsets[i]) * SampleWeights[i];
    }
    return c;
}

technique GaussianBlur
{
    pass Pass1
    {
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
