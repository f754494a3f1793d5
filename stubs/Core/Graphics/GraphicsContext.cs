// Stand-in for the PSM runtime: replaces the device's graphics context (GPU state and screen).
// It keeps the state it is given and draws nothing; SwapBuffers paces frames as vsync does.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.Core.Graphics
{
    public class GraphicsContext
    {
        private static readonly TimeSpan FrameTime = TimeSpan.FromSeconds(1.0 / 60.0);
        private static readonly ImageSize[] screenSizes = { new ImageSize(960, 544) };

        private readonly HashSet<EnableMode> enabled = new HashSet<EnableMode>();
        private readonly Stopwatch sinceSwap = new Stopwatch();
        private FrameBuffer frameBuffer;

        /// <summary>Sizes the screen can take.</summary>
        public static ImageSize[] ScreenSizes
        {
            get { return (ImageSize[])screenSizes.Clone(); }
        }

        /// <summary>The screen: a frame buffer of the size asked for at construction.</summary>
        public FrameBuffer Screen { get; private set; }

        public PixelFormat ColorFormat { get; private set; }
        public PixelFormat DepthFormat { get; private set; }
        public MultiSampleMode MultiSampleMode { get; private set; }
        public (int X, int Y, int Width, int Height) Viewport { get; private set; }
        public (int X, int Y, int Width, int Height) Scissor { get; private set; }
        public (float R, float G, float B, float A) ClearColor { get; private set; }
        public float ClearDepth { get; private set; }
        public (BlendFuncMode Mode, BlendFuncFactor Src, BlendFuncFactor Dst) BlendFuncRgb { get; private set; }
        public (BlendFuncMode Mode, BlendFuncFactor Src, BlendFuncFactor Dst) BlendFuncAlpha { get; private set; }
        public (DepthFuncMode Mode, bool Write) DepthFunc { get; private set; }
        public Texture2D[] Textures { get; } = new Texture2D[8];
        public VertexBuffer[] VertexBuffers { get; } = new VertexBuffer[4];

        /// <summary>A width or height of 0 picks the largest of ScreenSizes.</summary>
        public GraphicsContext(int width, int height, PixelFormat colorFormat, PixelFormat depthFormat,
                               MultiSampleMode multiSampleMode)
        {
            if (width == 0 || height == 0)
            {
                ImageSize largest = screenSizes[0];
                foreach (ImageSize size in screenSizes)
                {
                    if (size.Width * size.Height > largest.Width * largest.Height)
                        largest = size;
                }
                width = largest.Width;
                height = largest.Height;
            }
            if (width < 0 || height < 0)
                throw new ArgumentOutOfRangeException(nameof(width), "screen size " + width + "x" + height);

            Screen = new FrameBuffer(width, height);
            ColorFormat = colorFormat;
            DepthFormat = depthFormat;
            MultiSampleMode = multiSampleMode;
            frameBuffer = Screen;
            Viewport = (0, 0, width, height);
            Scissor = (0, 0, width, height);
        }

        public FrameBuffer GetFrameBuffer()
        {
            return frameBuffer;
        }

        /// <summary>null selects the screen.</summary>
        public void SetFrameBuffer(FrameBuffer buffer)
        {
            frameBuffer = buffer ?? Screen;
        }

        public void SetViewport(int x, int y, int width, int height)
        {
            Viewport = (x, y, width, height);
        }

        public void SetScissor(int x, int y, int width, int height)
        {
            Scissor = (x, y, width, height);
        }

        public void SetClearColor(float r, float g, float b, float a)
        {
            ClearColor = (r, g, b, a);
        }

        public void SetClearDepth(float depth)
        {
            ClearDepth = depth;
        }

        /// <summary>Draws nothing.</summary>
        public void Clear()
        {
        }

        public ShaderProgram ShaderProgram { get; private set; }

        public void SetShaderProgram(ShaderProgram program)
        {
            ShaderProgram = program;
        }

        public void Enable(EnableMode mode)
        {
            enabled.Add(mode);
        }

        public void Disable(EnableMode mode)
        {
            enabled.Remove(mode);
        }

        public void SetBlendFunc(BlendFuncMode mode, BlendFuncFactor src, BlendFuncFactor dst)
        {
            SetBlendFuncRgb(mode, src, dst);
            SetBlendFuncAlpha(mode, src, dst);
        }

        public void SetBlendFuncRgb(BlendFuncMode mode, BlendFuncFactor src, BlendFuncFactor dst)
        {
            BlendFuncRgb = (mode, src, dst);
        }

        public void SetBlendFuncAlpha(BlendFuncMode mode, BlendFuncFactor src, BlendFuncFactor dst)
        {
            BlendFuncAlpha = (mode, src, dst);
        }

        public void SetDepthFunc(DepthFuncMode mode, bool write)
        {
            DepthFunc = (mode, write);
        }

        public void SetTexture(int index, Texture2D texture)
        {
            Textures[index] = texture;
        }

        public void SetVertexBuffer(int index, VertexBuffer buffer)
        {
            VertexBuffers[index] = buffer;
        }

        /// <summary>Draws nothing.</summary>
        public void DrawArrays(DrawMode mode, int first, int count)
        {
        }

        /// <summary>Ends a frame: waits out the rest of 1/60 s since the previous SwapBuffers.</summary>
        public void SwapBuffers()
        {
            // Thread.Sleep counts whole milliseconds, so the last part of the frame is yielded away.
            while (sinceSwap.IsRunning && sinceSwap.Elapsed < FrameTime)
            {
                int restMs = (int)(FrameTime - sinceSwap.Elapsed).TotalMilliseconds;
                if (restMs > 0)
                    Thread.Sleep(restMs);
                else
                    Thread.Yield();
            }
            // The stopwatch first starts here, so the first SwapBuffers returns at once; on the
            // device every swap waits for vsync.
            sinceSwap.Restart();
        }
    }
}
