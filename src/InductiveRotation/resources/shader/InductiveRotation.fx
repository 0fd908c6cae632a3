// Draws the tiles of an inductive-rotation pattern (technique "Render", index 0) and the
// level-of-detail texture they were drawn into (technique "RenderLODTexture").
// Colours are premultiplied by alpha (SlimDXHelper.PremultiplyAlpha), and so is the blending:
// a tile drawn later covers the ones drawn before it.

matrix mvp;
matrix lodMvp;

// Scales the tile's texture coordinates (-0.5 to 0.5) so that the image keeps its aspect ratio.
float2 texCoordScale = float2(1.0f, 1.0f);
bool enableAlpha = true;
bool useMaskTexture = false;

Texture2D triangleTexture;
Texture2D maskTexture;
Texture2D lodTexture;

SamplerState tileSampler
{
    Filter = MIN_MAG_MIP_LINEAR;
    AddressU = Border;
    AddressV = Border;
    BorderColor = float4(0.0f, 0.0f, 0.0f, 0.0f);
};

SamplerState clampSampler
{
    Filter = MIN_MAG_MIP_LINEAR;
    AddressU = Clamp;
    AddressV = Clamp;
};

BlendState PremultipliedAlphaBlending
{
    BlendEnable[0] = TRUE;
    SrcBlend = ONE;
    DestBlend = INV_SRC_ALPHA;
    BlendOp = ADD;
    SrcBlendAlpha = ONE;
    DestBlendAlpha = INV_SRC_ALPHA;
    BlendOpAlpha = ADD;
    RenderTargetWriteMask[0] = 0x0F;
};

RasterizerState NoCulling
{
    CullMode = None;
};

DepthStencilState NoDepth
{
    DepthEnable = FALSE;
};

struct VertexInput
{
    float2 position : POSITION;
    float2 texCoord : TEXCOORD;
};

struct PixelInput
{
    float4 position : SV_POSITION;
    float2 texCoord : TEXCOORD;
};

PixelInput TileVS(VertexInput input)
{
    PixelInput output;
    output.position = mul(float4(input.position, 0.0f, 1.0f), mvp);
    output.texCoord = input.texCoord;
    return output;
}

float4 TilePS(PixelInput input) : SV_Target
{
    float4 color = triangleTexture.Sample(tileSampler, input.texCoord * texCoordScale + 0.5f);
    if (!enableAlpha)
    {
        color.a = 1.0f;
    }
    if (useMaskTexture)
    {
        color *= maskTexture.Sample(clampSampler, input.texCoord + 0.5f).a;
    }
    return color;
}

PixelInput LodVS(VertexInput input)
{
    PixelInput output;
    output.position = mul(float4(input.position, 0.0f, 1.0f), lodMvp);
    output.texCoord = input.texCoord;
    return output;
}

float4 LodPS(PixelInput input) : SV_Target
{
    return lodTexture.Sample(clampSampler, input.texCoord);
}

technique11 Render
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, TileVS()));
        SetGeometryShader(NULL);
        SetPixelShader(CompileShader(ps_5_0, TilePS()));
        SetBlendState(PremultipliedAlphaBlending, float4(0.0f, 0.0f, 0.0f, 0.0f), 0xFFFFFFFF);
        SetRasterizerState(NoCulling);
        SetDepthStencilState(NoDepth, 0);
    }
}

technique11 RenderLODTexture
{
    pass P0
    {
        SetVertexShader(CompileShader(vs_5_0, LodVS()));
        SetGeometryShader(NULL);
        SetPixelShader(CompileShader(ps_5_0, LodPS()));
        SetBlendState(PremultipliedAlphaBlending, float4(0.0f, 0.0f, 0.0f, 0.0f), 0xFFFFFFFF);
        SetRasterizerState(NoCulling);
        SetDepthStencilState(NoDepth, 0);
    }
}
