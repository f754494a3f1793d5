/*
 * Reads every .txt description in the shader folder into key/value fields, builds the
 * ShaderProgram subclass its ObjectType names (or the base class), copies the remaining fields
 * onto it, then names it and points src_filename into the folder before Initialize. Find looks
 * shaders up by that name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using aldeTor.Helpers;

namespace aldeTor.Shader
{
    /// <summary>
    /// The shaders of the shader folder by name. Each <name>.txt there describes one: its
    /// program file (src_filename, beside it) and, as ObjectType, the ShaderProgram subclass
    /// that drives it, e.g. ObjectType = GamePostFx for aldeTor.Shader.GamePostFxShaderProgram.
    /// </summary>
    public class ShaderCollection
    {
        Dictionary<string, ShaderProgram> shaders;

        public ShaderCollection()
        {
            shaders = new Dictionary<string, ShaderProgram>();
        }

        public void Load(string path)
        {
            if (!FileHelpers.IsDir(path))
            {
                Engine.ConsoleWriteLine("Shader folder not found: " + path);
                return;
            }
            foreach (string filename in Directory.GetFiles(path, "*.txt"))
            {
                Dictionary<string, string> fields = null;
                FileHelpers.LoadKeyValuePairs(filename, "=", ref fields);

                string object_type;
                Type type = typeof(ShaderProgram);
                if (fields.TryGetValue("ObjectType", out object_type))
                {
                    type = ObjHelpers.GetType("aldeTor.Shader." + object_type + "ShaderProgram");
                    // Dropped so only the shader's own settings are copied onto the new object.
                    fields.Remove("ObjectType");
                }

                ShaderProgram sp = (ShaderProgram)Activator.CreateInstance(type);
                ObjHelpers.KeyValuePairsToObjFields(fields, sp);
                // Set after the field copy, so the file name wins over any name field;
                // lower-cased, so Find needs lower-case names.
                sp.name = Path.GetFileNameWithoutExtension(filename).ToLower();
                sp.src_filename = path + "/" + sp.src_filename;
                sp.Initialize();
                // A later file with the same name replaces the earlier shader.
                shaders[sp.name] = sp;
            }
        }

        public bool Find(string name, out ShaderProgram shader)
        {
            return shaders.TryGetValue(name, out shader);
        }
    }
}
