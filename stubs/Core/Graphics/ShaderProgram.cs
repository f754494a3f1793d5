// Stand-in for the PSM runtime: replaces the device's compiled shader program. The file must
// exist; it is not compiled. Uniform values set on it are kept.

using System.Collections.Generic;
using System.IO;

namespace Sce.PlayStation.Core.Graphics
{
    public class ShaderProgram
    {
        private readonly Dictionary<int, float[]> uniforms = new Dictionary<int, float[]>();

        /// <summary>Throws FileNotFoundException when the shader file is missing.</summary>
        public ShaderProgram(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("shader file not found", filename);
        }

        public void SetUniformValue(int index, float[] value)
        {
            uniforms[index] = (float[])value.Clone();
        }

        /// <summary>Keeps the whole array given; the stand-in knows no uniform types to split it by.</summary>
        public void SetUniformValue(int index, float[] value, int to, int from, int count)
        {
            uniforms[index] = (float[])value.Clone();
        }
    }
}
