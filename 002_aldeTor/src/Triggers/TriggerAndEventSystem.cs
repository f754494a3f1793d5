using System;
using System.Collections.Generic;

namespace aldeTor.Triggers
{
   /// <summary>
   /// Triggers are keyed by lowercased name. Each event sits in both events_by_id and
   /// events_by_trigger, so removal must drop it from both.
   /// </summary>
   public class TriggerAndEventSystem
   {
      // data
      public Dictionary<string, Trigger> triggers;
      public Dictionary<uint, TriggerEvent> events_by_id;
      public Dictionary<string, List<TriggerEvent>> events_by_trigger;
      private uint next_event_id;
      private bool have_dead_events;

      // constructor
      public TriggerAndEventSystem()
      {
         this.triggers = new Dictionary<string, Trigger>();
         this.events_by_id = new Dictionary<uint, TriggerEvent>();
         this.events_by_trigger = new Dictionary<string, List<TriggerEvent>>();
         this.next_event_id = 1;
      }

      // lets trigger events check themselves against the trigger counts
      public void DoTriggerEvent(TriggerEvent trigger_event)
      {
         Trigger trigger = null;
         if(!this.triggers.TryGetValue(trigger_event.trigger_name, out trigger))
            return;
         this.DoTriggerEvent(trigger, trigger_event);
      }

      // checks trigger events
      public void DoTriggerEvent(Trigger trigger, TriggerEvent trigger_event)
      {
         // skip events marked for removal
         if(trigger_event.dead)
            return;

         // if a repeat count has been specified (this is not dependent on
         //  proper deleting gremlins)
         if(trigger_event.repeat_count > 0 &&
            trigger_event.fired_count >= trigger_event.repeat_count)
            return;
         
         // event has occured
         trigger_event.callback(trigger, trigger_event, trigger_event.args);
         // The count is raised after the callback returns, so the first call sees fired_count 0. A
         // callback that throws is not counted.
         trigger_event.fired_count++;
      }

      // sets a trigger and does relevant events
      public void SetTrigger(string name)
      {
         Trigger trigger = null;
         List<TriggerEvent> trigger_events;

         if(String.IsNullOrEmpty(name))
            return;
         name = name.ToLower();

         // create trigger if it doesn't exist
         if(!this.triggers.TryGetValue(name, out trigger))
         {
            // Only a new trigger is switched on here. Setting an existing trigger again leaves it
            // as it is and re-runs its events.
            trigger = new Trigger();
            trigger.name = name;
            trigger.on = true;
            this.triggers[name] = trigger;
         }

         // do trigger events, if any
         if(!this.events_by_trigger.TryGetValue(name, out trigger_events))
            return;
         // Callbacks must not add events for this same trigger, because the list would change
         // during the foreach and List enumeration throws. RemoveTriggerEvent only marks events,
         // so it leaves the list unchanged.
         foreach(TriggerEvent trigger_event in trigger_events)
            this.DoTriggerEvent(trigger, trigger_event);
      }

      // resets all triggers for easier level rebuilding
      public void ClearAllTriggers()
      {
         // Events stay registered, so they fire again when the trigger is next set.
         this.triggers.Clear();
      }

      // clears a trigger
      public void ClearTrigger(string name)
      {
         if(String.IsNullOrEmpty(name))
            return;
         this.triggers.Remove(name.ToLower());
      }

      // returns true or false if named trigger is on or not
      public bool CheckTrigger(string name)
      {
         Trigger trigger = null;
         if(String.IsNullOrEmpty(name))
            return false;
         // Like SetTrigger, this lowercases the name before the lookup.
         if(!this.triggers.TryGetValue(name.ToLower(), out trigger))
            return false;
         return trigger.on;
      }

      // returns the id of the trigger added
      public uint AddTriggerEvent(string trigger_name, int repeat_count,
                                  TriggerEventDelegate callback, TriggerEventArgs args)
      {
         List<TriggerEvent> trigger_events = null;

         // init
         TriggerEvent new_trigger = new TriggerEvent();
         new_trigger.trigger_name = trigger_name.ToLower();
         new_trigger.repeat_count = repeat_count;
         new_trigger.callback = callback;
         new_trigger.args = args;
         new_trigger.id = this.next_event_id;
         new_trigger.dead = false;

         // add it
         this.events_by_id[new_trigger.id] = new_trigger;
         if(!this.events_by_trigger.TryGetValue(new_trigger.trigger_name, out trigger_events))
         {
            trigger_events = new List<TriggerEvent>();
            this.events_by_trigger[new_trigger.trigger_name] = trigger_events;
         }
         trigger_events.Add(new_trigger);

         // next time
         this.next_event_id++;

         // maybe now would be a good time to do it?
         if(this.CheckTrigger(new_trigger.trigger_name))
            this.DoTriggerEvent(new_trigger);

         // By this point the event has already fired once if its trigger was on.
         return new_trigger.id;
      }

      // sets a trigger event to be removed from all collections
      public void RemoveTriggerEvent(uint id)
      {
         TriggerEvent trigger;
         if(!this.events_by_id.TryGetValue(id, out trigger))
            return;
         // This only marks the event; the lists are pruned later in Loop. A callback may therefore
         // call it while SetTrigger is iterating.
         trigger.dead = true;
         this.have_dead_events = true;
      }

      // automatically called at specific times
      private void RemoveDeadTriggerEvents()
      {
         if(!this.have_dead_events)
            return;
         List<TriggerEvent> dead_triggers = new List<TriggerEvent>();
         // Dead events are gathered first because a Dictionary cannot be changed while it is being
         // enumerated.
         foreach(KeyValuePair<uint, TriggerEvent> tri in this.events_by_id)
         {
            if(tri.Value.dead)
               dead_triggers.Add(tri.Value);
         }
         List<TriggerEvent> triggers = null;
         foreach(TriggerEvent tri in dead_triggers)
         {
            this.events_by_id.Remove(tri.id);
            if(this.events_by_trigger.TryGetValue(tri.trigger_name, out triggers))
               triggers.Remove(tri);
         }
         dead_triggers.Clear();
      }

      // called once per loop to update times and do events if timed used
      public void Loop(uint time_delta)
      {
         foreach(KeyValuePair<string, Trigger> tri in this.triggers)
            tri.Value.elapsed_time += time_delta;
         this.RemoveDeadTriggerEvents();
      }
   }
}
