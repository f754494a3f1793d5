using System.IO;
using aldeTor.GameObjects;
using PSM_Shader = Sce.PlayStation.Core.Graphics.ShaderProgram;

namespace aldeTor.Shader
{
    /// <summary>
    /// The engine's side of a device shader program: uniform 0 is the model-view-projection
    /// matrix, which SetCamera fills from a camera's projection times view.
    /// </summary>
    public class ShaderProgram
    {
        public string name;
        public string src_filename;
        public PSM_Shader PSM_ShaderProgram;

        public virtual bool Initialize()
        {
            PSM_ShaderProgram = new PSM_Shader(src_filename);
            return true;
        }

        public virtual void Use()
        {
            Engine.render.graphics.SetShaderProgram(PSM_ShaderProgram);
        }

        public void SetCamera(CameraObject camera)
        {
            PSM_ShaderProgram.SetUniformValue(0, camera.projview_matrix.matrix);
        }
    }
}
