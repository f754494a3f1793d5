using aldeTor.Mathematics;
using aldeTor.GameObjects;

namespace aldeTor.Triggers
{
   // the args for this specific delegate
   public class CreateSpriteEventArgs : TriggerEventArgs
   {
      public string name;
      public string spritesheet;
      public string script;

      // constructor
      public CreateSpriteEventArgs()
      {
      }
   }

   // the args for this specific delegate
   public class DoScriptTriggerEventArgs : TriggerEventArgs
   {
      public uint script_object_id;

      // constructor
      public DoScriptTriggerEventArgs()
      {
      }
   }

   // the args for this specific delegate
   public class CreateActorEventArgs : TriggerEventArgs
   {
      public uint scene_object_id;
      public string actor_name;

      // constructor
      public CreateActorEventArgs()
      {
      }
   }

   // holders for all pre-defined trigger delegates
   public static class TriggerEventDelegates
   {
      // callback used to create sprite
      public static void CreateSpriteTriggerEventDelegate(Trigger trigger, TriggerEvent trigger_event, TriggerEventArgs args)
      {
         // The cast throws InvalidCastException if the event was registered with another args
         // type.
         CreateSpriteEventArgs custom_args = (CreateSpriteEventArgs)args;
         SpriteObject sprite = null;

         Engine.objects.CreateKid(ref sprite, -1);
         sprite.name = custom_args.name;
         sprite.spritesheet = custom_args.spritesheet;

         VelocityObject velocity = null;
         sprite.CreateKid(ref velocity);
         velocity.trans.val.z = -10;
         // fired_count % 5 cycles x through -1.0, -0.6, -0.2, 0.2 and 0.6, so successive sprites
         // spread out.
         velocity.trans.val.x = -1.0f + (trigger_event.fired_count % 5) * 0.4f;

         ScriptObject script = null;
         sprite.CreateKid(ref script);
         script.SetScript(custom_args.script);
      }

      // callback used to do a script trigger event
      public static void DoScriptTriggerEventDelegate(Trigger trigger, TriggerEvent trigger_event, TriggerEventArgs args)
      {
         DoScriptTriggerEventArgs custom_args = (DoScriptTriggerEventArgs)args;
         ScriptObject obj = null;
         aldeTor.GameObjects.GameObject.FindObject(custom_args.script_object_id, ref obj);
         // A script object that no longer exists is ignored.
         if(obj == null)
            return;
         // Triggers shown are only created by SetTrigger, which lowercases the name.
         obj.DoTriggerEvents(trigger.name);
      }

      // callback used to create scene actor, which is defined in a scene description file
      public static void CreateActorTriggerEventDelegate(Trigger trigger, TriggerEvent trigger_event, TriggerEventArgs args)
      {
         CreateActorEventArgs custom_args = (CreateActorEventArgs)args;
         GameObject ins;

         // The result is not checked, so a missing scene or actor name does nothing.
         Scenes.Scene.CreateSceneActor(custom_args.scene_object_id, custom_args.actor_name, out ins);
      }
   }
}
