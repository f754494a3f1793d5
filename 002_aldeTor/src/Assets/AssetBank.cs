using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using aldeTor.Helpers;
using aldeTor.Render;

namespace aldeTor.Assets
{
    /// <summary>
    /// Assets by name. A bank folder under the data root holds one folder per asset class, named
    /// after the class (e.g. TextureAsset/loading.txt), whose key = value .txt files give each
    /// asset's fields and whose file names give the asset names, beside the files they name (e.g.
    /// loading.png); scenes/ holds one folder per scene,
    /// scripts/ the scripts, sounds/ the sound bank. Assets of different classes may share a name.
    /// </summary>
    public class AssetBank : Asset
    {
        Dictionary<string, List<Asset>> assets_by_name;

        public AssetBank()
        {
            assets_by_name = new Dictionary<string, List<Asset>>();
        }

        public void Add(Asset asset)
        {
            List<Asset> list;
            if (!assets_by_name.TryGetValue(asset.name, out list))
            {
                list = new List<Asset>();
                assets_by_name[asset.name] = list;
            }
            list.Add(asset);
        }

        /// <summary>
        /// The first asset of that name that is a T; false and null when there is none.
        /// </summary>
        public bool Find<T>(string name, ref T asset) where T : Asset
        {
            asset = null;
            List<Asset> list;
            if (name == null || !assets_by_name.TryGetValue(name, out list))
            {
                return false;
            }
            foreach (Asset a in list)
            {
                if (a is T)
                {
                    asset = (T)a;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads every script file in the folder, a missing folder being none.
        /// </summary>
        public void LoadScriptAssets(string dirname)
        {
            if (!FileHelpers.IsDir(dirname))
            {
                return;
            }
            foreach (string filename in Directory.GetFiles(dirname))
            {
                ScriptAsset script_asset = new ScriptAsset();
                script_asset.src_filename = filename;
                if (script_asset.Initialize())
                {
                    Add(script_asset);
                }
                Engine.UpdateLoadProgress(0f);
            }
        }

        public bool LoadAssetBank(string name)
        {
            string bank_path = Asset.root_path + "/" + name;
            if (!FileHelpers.IsDir(bank_path))
            {
                Engine.ConsoleWriteLine("Asset bank not found: " + bank_path);
                return false;
            }

            Engine.sound.SoundBankLoad(name);

            List<Asset> loaded = new List<Asset>();
            string[] dirs = Directory.GetDirectories(bank_path);
            Array.Sort(dirs, StringComparer.Ordinal);
            foreach (string dir in dirs)
            {
                string dir_name = Path.GetFileName(dir);
                if (dir_name.Equals("sounds"))
                {
                    continue;
                }
                if (dir_name.Equals("scripts"))
                {
                    LoadScriptAssets(dir);
                    foreach (string sub_dir in Directory.GetDirectories(dir))
                    {
                        LoadScriptAssets(sub_dir);
                    }
                    continue;
                }
                if (dir_name.Equals("scenes"))
                {
                    foreach (string scene_dir in Directory.GetDirectories(dir))
                    {
                        SceneAsset scene_asset = new SceneAsset();
                        scene_asset.src_filename = scene_dir;
                        scene_asset.name = Path.GetFileName(scene_dir).ToLower();
                        loaded.Add(scene_asset);
                    }
                    continue;
                }

                Type asset_type = ObjHelpers.GetType("aldeTor.Assets." + dir_name);
                if (asset_type == null || !asset_type.IsSubclassOf(typeof(Asset)))
                {
                    Engine.ConsoleWriteLine("Unknown asset class: " + dir);
                    continue;
                }
                foreach (string filename in Directory.GetFiles(dir, "*.txt"))
                {
                    Asset asset = (Asset)Activator.CreateInstance(asset_type);
                    FileHelpers.LoadKeyValuePairs(filename, "=", asset);
                    asset.name = Path.GetFileNameWithoutExtension(filename).ToLower();

                    // a file named by an asset is found beside the asset's own file
                    FieldInfo src = asset_type.GetField("src_filename");
                    string src_filename = (src == null) ? null : (string)src.GetValue(asset);
                    if (!string.IsNullOrEmpty(src_filename) && !Path.IsPathRooted(src_filename))
                    {
                        src.SetValue(asset, dir + "/" + src_filename);
                    }
                    loaded.Add(asset);
                }
            }

            // textures first: the sheets take their size from them
            foreach (Asset asset in loaded)
            {
                if (asset is TextureAsset)
                {
                    InitializeAndAdd(asset);
                }
            }
            foreach (Asset asset in loaded)
            {
                if (!(asset is TextureAsset))
                {
                    InitializeAndAdd(asset);
                }
            }
            return true;
        }

        /// <summary>
        /// Textures are made on the render thread, so when it runs apart from this one the texture
        /// is handed to it and waited for.
        /// </summary>
        void InitializeAndAdd(Asset asset)
        {
            RenderSystem render = Engine.render;
            if (asset is TextureAsset && render.use_render_thread && Thread.CurrentThread.ManagedThreadId != render.render_thread_id)
            {
                uint command_id;
                render.render_thread_command_queue.AddCommand(out command_id, true, true, RenderThreadCommandType.InitializeAsset, asset);
            }
            else if (!asset.Initialize())
            {
                Engine.ConsoleWriteLine("Asset failed to load: " + asset.name);
            }
            Add(asset);
            Engine.UpdateLoadProgress(0f);
        }
    }
}
