/*
 * Holds one actor definition read from a scene's actor text file. The reserved keys are typed
 * fields, and every other key stays as a raw string in object_fields. Copy duplicates the reserved
 * fields and builds a new dictionary for dst, so editing a clone's object_fields leaves the source
 * untouched. Clone is Copy applied to a fresh instance.
 */
using System.Collections.Generic;

namespace aldeTor.Scenes
{
   public class SceneActor
   {
      // key values in text file
      public string name;
      public string group;
      public string create_trigger;
      public string script;
      public string collision_asset;
      public string collision_group;
      public int create_count;
      public bool add_vel;
      public bool add_anim;
      public string ObjectType;

      // fields for the objects associated with this actor template
      public Dictionary<string, string> object_fields;

      // constructor
      public SceneActor()
      {
         // Empty strings let Scene test group and collision_asset with Equals("") without a null
         // check; collision_group, ObjectType and object_fields stay null here.
         this.name = "";
         this.group = "";
         this.create_trigger = "";
         this.script = "";
         this.collision_asset = "";
      }

      // copies itself into dst
      public void Copy(SceneActor dst)
      {
         // reserved words
         dst.name = this.name;
         dst.group = this.group;
         dst.create_trigger = this.create_trigger;
         dst.script = this.script;
         dst.collision_asset = this.collision_asset;
         dst.collision_group = this.collision_group;
         dst.create_count = this.create_count;
         dst.add_vel = this.add_vel;
         dst.add_anim = this.add_anim;
         dst.ObjectType = this.ObjectType;

         // key value pairs
         dst.object_fields = new Dictionary<string, string>();
         foreach(KeyValuePair<string, string> kvp in this.object_fields)
            dst.object_fields[kvp.Key] = kvp.Value;
      }

      // handy clone function
      public SceneActor Clone()
      {
         SceneActor dst = new SceneActor();
         this.Copy(dst);
         return dst;
      }
   }
}
