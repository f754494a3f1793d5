/*
 * Runs a script engine on a game object and connects it to triggers. The SetScript overloads find
 * a script asset by global name or within a scene and all end in SetScript(Script). That overload
 * builds the engine, registers one trigger event per enabled trigger name and records the ids.
 * Dispose and every later SetScript remove those events. Loop re-links the engine to this object
 * and its parent each frame before running it.
 */
using System;
using System.Collections.Generic;

using aldeTor.Helpers;
using aldeTor.Triggers;
using aldeTor.Scenes;
using aldeTor.Scripting;

namespace aldeTor.GameObjects
{
    public class ScriptObject : GameObject
    {
        public Scripting.GameScriptEngine script_engine;

        /// <summary>
        /// Ids of the trigger events this object registered; ClearTriggerEvents removes them from
        /// Engine.triggers.
        /// </summary>
        public List<uint> trigger_event_ids;

        public ScriptObject()
        {
            trigger_event_ids = new List<UInt32>();
        }

        public override void Dispose()
        {
            ClearTriggerEvents();
        }

        public bool SetScript(string name)
        {
            Assets.ScriptAsset script_asset = null;

            Engine.assets.Find<Assets.ScriptAsset>(name, ref script_asset);

            // A name that is not found leaves script_asset null, and the next overload returns
            // false.
            return SetScript(script_asset);
        }

        public bool SetScript(string name, Assets.SceneAsset scene)
        {
            Assets.ScriptAsset script_asset = null;

            // The scene must not be null; the script is looked up only within that scene.
            if (!scene.GetScript(name, out script_asset))
            {
                return false;
            }

            return SetScript(script_asset);
        }

        public bool SetScript(Assets.ScriptAsset script_asset)
        {
            if (script_asset == null)
            {
                return false;
            }
            return SetScript(script_asset.script);
        }

        public void ClearTriggerEvents()
        {
            foreach (var id in trigger_event_ids)
            {
                Engine.triggers.RemoveTriggerEvent(id);
            }
            trigger_event_ids.Clear();
        }

        /// <summary>
        /// The engine type comes from the script name under aldeTor.Scripting and falls back to
        /// GameScriptEngine when it is not found. Earlier trigger events are removed first so
        /// handlers are never registered twice.
        /// </summary>
        public bool SetScript(Scripting.Script script)
        {
            Type ScriptEngineType = null;
            if (script.ScriptEngine != null)
            {
                ScriptEngineType = ObjHelpers.GetType("aldeTor.Scripting." + script.ScriptEngine);
            }
            if (ScriptEngineType == null)
            {
                ScriptEngineType = typeof(Scripting.GameScriptEngine);
            }
            // The cast throws InvalidCastException if the named type does not derive from
            // GameScriptEngine.
            script_engine = (Scripting.GameScriptEngine)Activator.CreateInstance(ScriptEngineType);
            // linked now as well, for trigger events that fire before the first loop
            script_engine.script_object = this;
            GameObject.FindObject<GameObject>(parent_id, ref script_engine.parent_object);

            name = script.name;
            ClearTriggerEvents();

            uint trigger_event_id;
            // Holds the trigger names already registered, so each name gets one trigger event even
            // if several entries share it.
            Dictionary<string, int> setup_triggers = new Dictionary<string, int>();

            // The engine receives the script before any trigger event that could call it is
            // registered.
            script_engine.SetScript(script);

            for (int x = 0; x < script.trigger_events.Count; x++)
            {
                int value = 0;
                // Disabled entries are skipped, as are later entries whose trigger name is already
                // registered.
                if (script.trigger_events[x].disabled || setup_triggers.TryGetValue(script.trigger_events[x].trigger_name, out value))
                {
                    continue;
                }

                Triggers.DoScriptTriggerEventArgs dse = new Triggers.DoScriptTriggerEventArgs();

                dse.script_object_id = id;

                trigger_event_id = Engine.triggers.AddTriggerEvent(script.trigger_events[x].trigger_name, 0, Triggers.TriggerEventDelegates.DoScriptTriggerEventDelegate, dse);

                setup_triggers[script.trigger_events[x].trigger_name] = 1;

                trigger_event_ids.Add(trigger_event_id);
            }

            return true;
        }

        /// <summary>
        /// Does nothing until a script has been set.
        /// </summary>
        public void DoTriggerEvents(string trigger_name)
        {
            if (script_engine == null)
            {
                return;
            }

            script_engine.DoTriggerEvents(trigger_name);
        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);

            if (script_engine == null)
            {
                return;
            }

            // The links are set every frame, so parent_object follows the current parent_id.
            script_engine.script_object = this;
            GameObject.FindObject<GameObject>(parent_id, ref script_engine.parent_object);

            script_engine.Loop(time_delta);
        }
    }
}
