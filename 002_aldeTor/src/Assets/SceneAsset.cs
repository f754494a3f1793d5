using aldeTor.Scenes;

namespace aldeTor.Assets
{
    /// <summary>
    /// A scene read from its folder src_filename (actors/ and scripts/); the scene's scripts are
    /// kept in this asset, which is a bank of its own.
    /// </summary>
    public class SceneAsset : AssetBank
    {
        public string src_filename;
        public Scene scene;

        public override bool Initialize()
        {
            scene = new Scene();
            if (!scene.Load(src_filename, this))
            {
                return false;
            }
            name = scene.name;
            return true;
        }

        public bool GetScript(string name, out ScriptAsset script_asset)
        {
            script_asset = null;
            return Find(name, ref script_asset);
        }
    }
}
