using aldeTor.Scripting;

namespace aldeTor.Assets
{
    /// <summary>
    /// A script read from the text file src_filename; its name is the file's name.
    /// </summary>
    public class ScriptAsset : Asset
    {
        public string src_filename;
        public Script script;

        public override bool Initialize()
        {
            script = new Script();
            if (!script.Load(src_filename))
            {
                return false;
            }
            name = script.name;
            return true;
        }
    }
}
