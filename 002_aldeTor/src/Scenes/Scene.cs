using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using aldeTor.Helpers;
using aldeTor.Assets;
using aldeTor.Triggers;
using aldeTor.GameObjects;

namespace aldeTor.Scenes
{
   // definition: an Actor is a template from which a Scene can
   //  create GameObjects of a specific type.
   // -
   // definition: a GameObject is an active member of the game world
   //  that has both attributes and behaviors.
   // -
   // definition: a SceneActor is a definition of an actor. each SceneActor
   //  has a name and a collection of key value pairs. the keys are the names
   //  of actors, sprites, objects, attributes or misc. defined in the actor
   //  definition files. the values are strings that are translated into the
   //  relevant data types when inserted into the actors they represent.
   // -
   // Key Definitions of Reserved Words
   //  name = name of the actor
   //  group = the name of the subscene, if any, this object will be added to
   //  create_trigger = name of the trigger which, if any, will cause this object to be created
   //  create_count = max number of creates for this actor (0 = unlimited, persists for entire game)
   //  script = name of the script this actor will use, if any ('auto' uses the actor's name).
   //  collision_asset = name of the collision asset this actor will use, if any.
   //  collision_group = name of the collision group name this actor will use, if any
   //  ObjectType = type of GameObject that this actor will be (ex: 'Animation' adds an AnimationObject)
   // Other Key Value Pairs
   //  add_vel = if present, a VelocityObject child will be added to the GameObject
   //  add_anim = if present, an AnimationObject child will be added to the GameObject
   //  ... any other keys will be interpretted as Fields of the objects that will be created
   public class Scene
   {
      // name of this scene
      public string name;

      // actors in the scene
      public Dictionary<string, SceneActor> actors;

      // constructor
      public Scene()
      {
         this.name = "scene";
         this.actors = new Dictionary<string, SceneActor>();
      }

      // populates the internal sceneactors from actors in the specified folder
      private void LoadActors(string path)
      {
         // The group is the folder's name, so actors/enemies gives group 'enemies' and the top
         // 'actors' folder gives "" for the main scene. As a file-name call, a folder named 'a.b'
         // gives 'a'.
         string group = Path.GetFileNameWithoutExtension(path).ToLower();
         if(group.Equals("actors")) group = "";

         // for each file in the specified directory
         string[] filenames = Directory.GetFiles(path);
         // GetFiles is not recursive; Load reads subfolders through separate LoadActors calls.
         foreach(string filename in filenames)
         {
            Dictionary<string, string> key_value_pairs;

            // don't do dirs
            if(FileHelpers.IsDir(filename))
               continue;

            // load it
            key_value_pairs = null;
            FileHelpers.LoadKeyValuePairs(filename, "=", ref key_value_pairs);
            if(key_value_pairs == null)
               continue;

            // create a sceneobject from it
            SceneActor sceneactor = new SceneActor();
            // Fields must be copied before the SceneActor keys are removed below. What remains
            // becomes object_fields for the created GameObject.
            ObjHelpers.KeyValuePairsToObjFields(key_value_pairs, sceneactor);

            // remove all pairs that are from scene actor
            foreach(FieldInfo fi in typeof(SceneActor).GetFields())
               key_value_pairs.Remove(fi.Name);

            // from the remaining key value pairs, find teh ones that have
            //  types in the game object, that are used for initializing those
            //  objects default field values
            sceneactor.object_fields = key_value_pairs;

            // set its name
            sceneactor.name = Path.GetFileNameWithoutExtension(filename).ToLower();
            // The file name overrides any 'name' key in the file, and 'auto' resolves to that
            // file-based name.
            if(sceneactor.script != null && sceneactor.script.Equals("auto"))
               sceneactor.script = sceneactor.name;

            // set its grouping, if any
            sceneactor.group = group;

            // and put it in the collection
            this.actors[sceneactor.name] = sceneactor;
            // Actors are keyed by name only, so same-named files in different groups replace one
            // another and the last one read wins.
            Engine.UpdateLoadProgress();
         }
      }

      // loads a folder into a scene asset - the actors folder
      //  can have subfolders that act as namespaces
      // returns false if fails
      public bool Load(string dirname, AssetBank asset_bank)
      {
         // The name is set even when the folder check then fails.
         this.name = Path.GetFileName(dirname).ToLower();
         if(!FileHelpers.IsDir(dirname))
            return false;

         // load any actors in the main dir
         this.LoadActors(dirname + "/actors");
         // The main actors folder is read outside the try, so a missing one throws from GetFiles,
         // while subfolder errors below are swallowed. Only one level of subfolders is scanned.
         String full_dirname = dirname + "/actors";

         // go through all subdirectories of the actors dir
         try{
            String[] dirs = Directory.GetDirectories(full_dirname);
            foreach(string dir in dirs)
            {
               // check that its a dir
               if(!FileHelpers.IsDir(dir))
                  continue;
               // load actors in that dir
               this.LoadActors(dir);
               Engine.UpdateLoadProgress();
            }
         }catch{
         }

         // load scripts from main scripts dir
         full_dirname = dirname + "/scripts";
         // Scripts follow the same layout: the main scripts folder, then one level of subfolders
         // as namespaces.
         asset_bank.LoadScriptAssets(full_dirname);

         // look at subdirs for script namespaces
         try{
            String[] dirs = Directory.GetDirectories(full_dirname);
            foreach(string dir in dirs)
            {
               // check that its a dir
               if(!FileHelpers.IsDir(dir))
                  continue;

               // load scripts in that dir
               asset_bank.LoadScriptAssets(dir);
               Engine.UpdateLoadProgress();
            }
         }catch{
         }

         return true;
      }

      // returns false if fails
      public bool Save(string dirname, string name)
      {
         // init
         if(name == null)
            name = this.name;

         // get scene path
         SceneActor actor;
         // Writes <dirname>/<name>/actors[/group]/<actor>.txt and scripts[/group]/<script>.txt,
         // matching what Load reads. Existing files are not removed, so actors dropped from the
         // scene keep their old files.
         string path = dirname + "/" + name;

         // make sure proper dirs exist
         Directory.CreateDirectory(path);
         Directory.CreateDirectory(path + "/actors");
         Directory.CreateDirectory(path + "/scripts");

         // get scene fields
         Type ot = typeof(SceneActor);
         FieldInfo[] ofis = ot.GetFields();

         // loop through all actors and save individually
         ObjFieldSummary ofs = new ObjFieldSummary();
         SceneAsset scene_asset = null;
         // Scripts are looked up under this.name, not the name argument. They are skipped if no
         // scene asset matches.
         Engine.assets.Find(this.name, ref scene_asset);
         foreach(KeyValuePair<string, SceneActor> kvp in this.actors)
         {
            // get needed to build/validate the final path
            string output_path = path + "/actors";
            StringBuilder output = new StringBuilder();
            string str = "";
            actor = kvp.Value;
            if(!String.IsNullOrEmpty(actor.group))
            {
               output_path += "/" + actor.group;
               Directory.CreateDirectory(output_path);
            }
            output_path += "/" + actor.name + ".txt";

            // do scene actor fields. note that this does NOT do the object_fields
            output.Append("# SceneActor Fields\n");
            // name is left out because Load takes it from the file name. object_fields is written
            // separately below as raw key = value lines.
            foreach(FieldInfo fi in ofis)
            {
               // for each field except object_fields, which gets special treatment later
               if(fi.Name.Equals("object_fields"))
                  continue;

               // except name, which gets separated for the save
               if(fi.Name.Equals("name"))
                  continue;

               // get field
               if(ofs.SetField(actor, fi.Name) != true)
                  continue;

               // get field value
               str = "";
               // Fields whose value can't be turned into a string are left out.
               if(ofs.GetValue(ref str))
               {
                  output.Append(fi.Name);
                  output.Append(" = ");
                  output.Append(str);
                  output.Append("\n");
               }
            }

            // do object fields
            output.Append("\n\n# Object Fields\n");
            foreach(KeyValuePair<string, string> objkvp in actor.object_fields)
            {
               output.Append(objkvp.Key);
               output.Append(" = ");
               output.Append(objkvp.Value);
               output.Append("\n");
            }
            File.WriteAllText(output_path, output.ToString());

            // foreach actor, also save its associated script, if any
            if(!String.IsNullOrEmpty(actor.script) && scene_asset != null)
            {
               // find the script
               ScriptAsset script_asset = null;
               // The outer check guarantees a non-empty script, so only 'auto' takes the first
               // branch and looks up the actor's own name.
               if(String.IsNullOrEmpty(actor.script) || (actor.script != null && actor.script.Equals("auto")))
                  scene_asset.Find<ScriptAsset>(actor.name, ref script_asset);
               else
                  scene_asset.Find<ScriptAsset>(actor.script, ref script_asset);

               // if its there, create path to save it in
               if(script_asset != null && script_asset.script != null)
               {
                  output_path = path + "/scripts";
                  if(!String.IsNullOrEmpty(actor.group))
                  {
                     output_path += "/" + actor.group;
                     Directory.CreateDirectory(output_path);
                  }
                  output_path += "/" + actor.script + ".txt";

                  // finally, save the script
                  script_asset.script.Save(output_path);
               }
            }
         }

         // Always returns true; IO errors from CreateDirectory or WriteAllText propagate instead.
         return true;
      }

      // creates a scene actor of the specified name and adds it to the current scene asset
      public static bool CreateSceneActor(string actor_name, out GameObject actor)
      {
         int i = 0;
         SceneObject so = null;

         // Scenes are tried in kid order from index 0, and the first scene that defines the actor
         // creates it.
         while(Engine.objects.FindKid(i, ref so))
         {
            if(Scene.CreateSceneActor(so.id, actor_name, out actor))
               return true;
            i++;
         }
         actor = null;
         return false;
      }

      // creates a scene actor of the specified name in the specified scene object
      public static bool CreateSceneActor(uint scene_object_id, string actor_name, out GameObject actor)
      {
         // init
         actor = null;
         object game_object;
         ScriptObject script_obj = null;
         Type ot;
         GameObject add_obj;

         // scene
         SceneObject scene_obj = null;
         if(!GameObject.FindObject(scene_object_id, ref scene_obj))
            return false;

         // find scene
         SceneAsset scene = scene_obj.scene_asset;
         if(scene == null)
            return false;

         // find scene actor
         SceneActor scene_actor = null;
         if(!scene.scene.actors.TryGetValue(actor_name, out scene_actor))
            return false;

         // defines whether this entity is inserted in subscene or scene
         if(!scene_actor.group.Equals(""))
         {
            // find/create groupobject
            GroupObject group_obj = null;
            // Group objects are made on first use, one per group name per scene. If a later step
            // fails, the group object stays in place.
            scene_obj.FindKid<GroupObject>(scene_actor.group, ref group_obj);
            if(group_obj == null)
            {
               scene_obj.CreateKid<GroupObject>(ref group_obj);
               group_obj.name = scene_actor.group;
            }
            add_obj = group_obj;
         }
         else
         {
            add_obj = scene_obj;
         }

         // find Type of specied game object from string
         ot = aldeTor.Helpers.ObjHelpers.GetType("aldeTor.GameObjects." + scene_actor.ObjectType + "Object");
         // For example ObjectType 'Animation' resolves to aldeTor.GameObjects.AnimationObject. An
         // unknown name fails here, before the actor is added.
         if(ot == null)
            return false;

         // create object and cast to gameobject
         game_object = Activator.CreateInstance(ot);
         // CreateInstance needs a public parameterless constructor, and a type that isn't a
         // GameObject is rejected.
         if(game_object == null || !(game_object is GameObject))
            return false;
         actor = ((GameObject)game_object);

         // insert new object into current scene
         add_obj.AddKid(actor);

         // set fields in game object that are stored in scene file
         aldeTor.Helpers.ObjHelpers.KeyValuePairsToObjFields(scene_actor.object_fields,
                                                                   actor);

         // try to map new entity to a ScriptObject (hey duck typing might be cool)
         if(scene_actor.ObjectType.Equals("Script"))
            script_obj = (ScriptObject)actor;

         // safety net, since ScriptObject is a special access case
         if(actor == null)
            return false;

         // if entity has a script, warp that script entity to it
         // note: force entities that have scripts to be scriptobjects (no reason other than lazy coding)
         if(scene_actor.script != null &&
            !scene_actor.script.Equals(""))
         {
            // An actor whose ObjectType is 'Script' is its own script object; any other type gets
            // a child ScriptObject.
            if(script_obj == null)
               actor.CreateKid(ref script_obj);
            if(script_obj != null)
               script_obj.SetScript(scene_actor.script, scene);
         }

         // set name
         actor.name = scene_actor.name;

         // add velocity component
         if(scene_actor.add_vel)
         {
            VelocityObject fake_velocity = null;
            actor.CreateKid(ref fake_velocity);
         }

         // add animation component
         if(scene_actor.add_anim)
         {
            AnimationObject fake_animation = null;
            actor.CreateKid(ref fake_animation);
         }

         // add collision component
         if(!scene_actor.collision_asset.Equals(""))
         {
            CollisionAsset asset = null;
            if(Engine.assets.Find(scene_actor.collision_asset, ref asset))
            {
               // Only box and box-collection assets add a collision child. Other asset types, or
               // an asset name that isn't found, add nothing.
               if(asset is CollisionBoxAsset)
               {
                  CollisionBoxObject fake_collision = null;
                  actor.CreateKid(ref fake_collision);
                  fake_collision.SetFromAsset((CollisionBoxAsset)asset);
                  fake_collision.use_parent_pos = true;
                  fake_collision.collision_group = scene_actor.collision_group;
               }
               else if(asset is CollisionBoxCollectionAsset)
               {
                  CollisionBoxCollectionObject fake_collision = null;
                  actor.CreateKid(ref fake_collision);
                  fake_collision.SetFromAsset((CollisionBoxCollectionAsset)asset);
                  fake_collision.use_parent_pos = true;
                  fake_collision.collision_group = scene_actor.collision_group;
               }
            }
         }

         return true;
      }

      // looks for existing actor matching the specified name in main scene and sub-scenes
      public static bool FindSceneActor<T>(string actor_name, ref T actor) where T : GameObject
      {
         int i=0;
         SceneObject scene = null;
         GroupObject group = null;
         SceneActor scene_actor = null;
         actor = null;

         // Each scene is checked directly first, then the group named by that scene's actor
         // definition. The first hit across scenes in kid order is returned.
         while(Engine.objects.FindKid(i, ref scene))
         {
            // look for actor in main scene
            if(scene.FindKid<T>(actor_name, ref actor))
               return true;
            i++;

            // look for actor in all sub-scenes, if any
            if(scene.scene_asset != null &&
               scene.scene_asset.scene.actors.TryGetValue(actor_name, out scene_actor) &&
               scene.FindKid<GroupObject>(scene_actor.group, ref group) &&
               group.FindKid<T>(actor_name, ref actor))
               return true;
         }
         actor = null;
         return false;
      }
   }
}
