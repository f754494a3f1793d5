/*
 * Plays a scene asset by tying the creation of its actors to triggers. SetScene loads the asset by
 * name. Play registers one create-actor trigger event per actor and fires a start trigger unique
 * to this object. Stop, which Dispose also runs, removes those trigger events and kills every kid.
 */
using System;
using System.Collections.Generic;

using aldeTor.Helpers;
using aldeTor.Triggers;
using aldeTor.Scenes;
using aldeTor.Scripting;

namespace aldeTor.GameObjects
{
    public class SceneObject : GameObject
    {
        public Dictionary<string, List<uint>> actors_created;

        public int scene_state;
        
        public string scene_name;
        public Assets.SceneAsset scene_asset;

        /// <summary>
        /// Ids returned by AddTriggerEvent in Play; Stop removes them and empties the list.
        /// </summary>
        public List<uint> trigger_event_ids;

        public SceneObject()
        {
            actors_created = new Dictionary<string, List<uint>>();
            trigger_event_ids = new List<UInt32>();
        }

        public override void Dispose()
        {
            Stop();

            scene_asset = null;
        }

        public bool SetScene(string name)
        {
            if (!Engine.assets.Find<Assets.SceneAsset>(name, ref scene_asset))
            {
                return false;
            }

            // The object takes the asset name only when it has no name of its own.
            if (this.name == null || this.name.Equals(""))
            {
                this.name = name;
            }
            scene_name = scene_asset.scene.name;

            return true;
        }

        public bool Play()
        {
            if (scene_asset == null)
            {
                return false;
            }

            string create_trigger;
            uint trigger_event_id;
            string base_trigger_name;

            Scene scene = scene_asset.scene;

            // The id makes the trigger unique to this object. For example, scene "intro" on object
            // 7 gives "start_intro.7", so two instances of one scene do not start each other's
            // actors.
            base_trigger_name = "start_" + scene_name + "." + id;

            foreach (var entry in scene.actors)
            {
                SceneActor src_actor = entry.Value;

                Triggers.CreateActorEventArgs cae = new Triggers.CreateActorEventArgs();

                cae.actor_name = src_actor.name;
                cae.scene_object_id = id;

                create_trigger = src_actor.create_trigger;
                // Actors marked "scene_start" wait on this object's start trigger; any other actor
                // keeps its own trigger name.
                if (create_trigger.Equals("scene_start"))
                {
                    create_trigger = base_trigger_name;
                }

                trigger_event_id = Engine.triggers.AddTriggerEvent(create_trigger, 0, Triggers.TriggerEventDelegates.CreateActorTriggerEventDelegate, cae);

                trigger_event_ids.Add(trigger_event_id);
            }

            //fire the trigger
            Engine.triggers.SetTrigger(base_trigger_name);

            return true;
        }

        public bool Stop()
        {
            for (int x = 0; x < trigger_event_ids.Count; x++)
            {
                Engine.triggers.RemoveTriggerEvent(trigger_event_ids[x]);
            }
            trigger_event_ids.Clear();

            foreach (var entry in kids)
            {
                entry.Kill();
            }

            return true;
        }
    }
}
