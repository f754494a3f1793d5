// Stand-in for the PSM runtime: replaces the device's 2D texture. A texture from a file takes its
// size from the PNG header; its pixels are neither decoded nor drawn.

using System;
using System.Buffers.Binary;
using System.IO;

namespace Sce.PlayStation.Core.Graphics
{
    public class Texture2D
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool Mipmap { get; private set; }
        public PixelFormat Format { get; private set; }
        public PixelBufferOption Option { get; private set; }

        /// <summary>Loads a PNG file; throws FileNotFoundException when it is missing.</summary>
        public Texture2D(string filename, bool mipmap)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("texture file not found", filename);

            // 8 bytes of signature, then the IHDR chunk: length, type, width and height (big-endian).
            byte[] head = new byte[24];
            int read;
            using (FileStream stream = File.OpenRead(filename))
                read = stream.ReadAtLeast(head, head.Length, false);
            if (read < head.Length || !head.AsSpan(0, 8).SequenceEqual(PngSignature)
                || head[12] != 'I' || head[13] != 'H' || head[14] != 'D' || head[15] != 'R')
                throw new InvalidDataException("not a PNG image: " + filename);

            Width = BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(16, 4));
            Height = BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(20, 4));
            Mipmap = mipmap;
            Format = PixelFormat.Rgba;
        }

        public Texture2D(int width, int height, bool mipmap, PixelFormat format,
                         PixelBufferOption option = PixelBufferOption.None)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(nameof(width), "texture size " + width + "x" + height);
            Width = width;
            Height = height;
            Mipmap = mipmap;
            Format = format;
            Option = option;
        }

        /// <summary>Takes new pixels for a mipmap level; nothing is drawn, so they are not kept.</summary>
        public void SetPixels(int level, byte[] pixels)
        {
            if (pixels == null)
                throw new ArgumentNullException(nameof(pixels));
            if (level < 0)
                throw new ArgumentOutOfRangeException(nameof(level));
        }

        public TextureFilterMode Filter { get; private set; } = TextureFilterMode.Linear;
        public TextureWrapMode Wrap { get; private set; } = TextureWrapMode.Repeat;

        public void SetFilter(TextureFilterMode filter)
        {
            Filter = filter;
        }

        public void SetWrap(TextureWrapMode wrap)
        {
            Wrap = wrap;
        }

        public void Dispose()
        {
        }
    }
}
