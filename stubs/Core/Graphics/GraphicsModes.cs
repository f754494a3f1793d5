// Stand-in for the PSM runtime: replaces the device's graphics state and draw modes.

namespace Sce.PlayStation.Core.Graphics
{
    /// <summary>Switchable stages of the pipeline (GraphicsContext.Enable, Disable).</summary>
    public enum EnableMode
    {
        Blend,
        DepthTest,
        ScissorTest,
    }

    /// <summary>How blended source and destination are combined.</summary>
    public enum BlendFuncMode
    {
        Add,
        ReverseSubtract,
    }

    /// <summary>Factors applied to source and destination when blending.</summary>
    public enum BlendFuncFactor
    {
        Zero,
        One,
        SrcAlpha,
        OneMinusSrcAlpha,
        DstColor,
    }

    /// <summary>Comparisons of the depth test.</summary>
    public enum DepthFuncMode
    {
        LEqual,
        Greater,
    }

    /// <summary>Multi-sampling of the screen.</summary>
    public enum MultiSampleMode
    {
        None,
    }

    /// <summary>Primitives drawn by GraphicsContext.DrawArrays.</summary>
    public enum DrawMode
    {
        Triangles,
    }

    /// <summary>Sampling of a texture between texels.</summary>
    public enum TextureFilterMode
    {
        Nearest,
        Linear,
    }

    /// <summary>Addressing of a texture outside 0..1.</summary>
    public enum TextureWrapMode
    {
        ClampToEdge,
        Repeat,
    }
}
