// Places the tiles of an inductive-rotation pattern, one thread a tile, as IterativeIRPatternFactory
// places them on the CPU (ComputeShaderContext binds the buffers, CSPatternRenderer draws them).
// Tile i starts at (1, 1) with rotation 0; for each base-mode digit d_k of i it is turned by
// -d_k * 2pi / mode about pivot k + 1, and its rotation is raised by d_k.

StructuredBuffer<float2> pivots : register(t0);        // FindPivot(0) to FindPivot(19)
StructuredBuffer<float2> coordinates : register(t1);   // 6 vertex offsets for each rotation
RWStructuredBuffer<float2> vertices : register(u0);    // 6 a tile
RWStructuredBuffer<float2> texCoords : register(u1);   // 6 a tile

cbuffer PerFrame : register(b0)
{
    int run;
    int mode;
    int groupsX;
    int groupsY;
};

cbuffer Powers : register(b1)
{
    float4 powers[8];   // mode^0 to mode^31, packed four to an element
};

static const float2 tileTexCoords[6] =
{
    float2(-0.5f, -0.5f),
    float2(0.5f, 0.5f),
    float2(-0.5f, 0.5f),
    float2(0.5f, -0.5f),
    float2(0.5f, 0.5f),
    float2(-0.5f, -0.5f)
};

static const uint PivotCount = 20;

float2 RotateAroundPoint(float2 p, float2 center, float angle)
{
    float s, c;
    sincos(angle, s, c);
    float2 d = p - center;
    return center + float2(d.x * c - d.y * s, d.x * s + d.y * c);
}

[numthreads(32, 32, 1)]
void main(uint3 groupId : SV_GroupID, uint threadIndex : SV_GroupIndex)
{
    uint maxTiles = 1024 * groupsX * groupsY;
    uint local = (groupId.y * groupsX + groupId.x) * 1024 + threadIndex;
    uint tile = run * maxTiles + local;

    float2 position = float2(1.0f, 1.0f);
    uint rotation = 0;
    uint rest = tile;
    float step = 6.28318530718f / mode;
    for (uint k = 0; k + 1 < PivotCount && powers[k / 4][k % 4] <= (float)tile; k++)
    {
        uint digit = rest % (uint)mode;
        rest /= (uint)mode;
        position = RotateAroundPoint(position, pivots[k + 1], -(float)digit * step);
        rotation = (rotation + digit) % (uint)mode;
    }

    // CSPatternRenderer draws the last count * 6 vertices to show the first count tiles.
    uint slot = maxTiles - 1 - local;
    for (uint v = 0; v < 6; v++)
    {
        vertices[slot * 6 + v] = position + coordinates[rotation * 6 + v];
        texCoords[slot * 6 + v] = tileTexCoords[v];
    }
}
