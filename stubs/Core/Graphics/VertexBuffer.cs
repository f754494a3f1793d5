// Stand-in for the PSM runtime: replaces the device's vertex buffer and its vertex formats.
// It checks what it is given against its size and keeps nothing: nothing is drawn.

using System;

namespace Sce.PlayStation.Core.Graphics
{
    /// <summary>Type of one vertex attribute stream.</summary>
    public enum VertexFormat
    {
        Float,
        Float2,
        Float3,
        Float4,
    }

    public class VertexBuffer : IDisposable
    {
        private readonly VertexFormat[] formats;

        public int VertexCount { get; private set; }
        public int IndexCount { get; private set; }
        public bool IsDisposed { get; private set; }

        public VertexBuffer(int vertexCount, int indexCount, params VertexFormat[] formats)
        {
            VertexCount = vertexCount;
            IndexCount = indexCount;
            this.formats = (VertexFormat[])formats.Clone();
        }

        public void SetIndices(ushort[] indices)
        {
            if (indices.Length > IndexCount)
                throw new ArgumentException("more indices than the buffer holds", nameof(indices));
        }

        /// <summary>Takes count vertices of stream, from vertices[from...] to vertex number to.</summary>
        public void SetVertices(int stream, float[] vertices, int to, int from, int count)
        {
            if (stream < 0 || stream >= formats.Length)
                throw new ArgumentOutOfRangeException(nameof(stream));
            if (to < 0 || from < 0 || count < 0 || to + count > VertexCount)
                throw new ArgumentOutOfRangeException(nameof(count));
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
