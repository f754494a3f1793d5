/*
 * Plays a keyframed animation asset and writes its sampled values onto a target object's fields.
 * Loop advances the clock and calls Update, which finds the current key, blends toward the next
 * key into current_vals and copies string values into current_svals. Apply then pushes those
 * values by name to the object whose id is target_id, caching one field accessor per name in
 * fields. SetAnimation clears all of this state, looks up the asset and samples once so values
 * take effect at once. target_id falls back to the parent id on the first Loop where it is still
 * zero.
 */
using System;
using System.Collections.Generic;
using aldeTor;
using aldeTor.Assets;
using aldeTor.Time;
using aldeTor.Helpers;

namespace aldeTor.GameObjects
{
	public class AnimationObject : GameObject
	{
		public TimeAccumulator time_accum;
		public string animation;
		public AnimationAsset animation_asset;
		public bool loop;
		public bool done;
		public uint target_id;
		public Dictionary<string, float> current_vals;
		public Dictionary<string, string> current_svals;
		public Dictionary<string, ObjFieldSummary> fields;

		public uint anim_time;
		public uint loop_time;
		public int current_key;

		public AnimationObject()
			: base()
		{
			time_accum = new TimeAccumulator();
			current_vals = new Dictionary<string, float>();
			current_svals = new Dictionary<string, string>();
			fields = new Dictionary<string, ObjFieldSummary>();
		}

		public override void Dispose()
		{
			animation_asset = null;
		}

		public void SetSpeed(float speed)
		{
			time_accum.SetSpeed(speed);
		}

		public float GetSpeed()
		{
			return time_accum.GetSpeed();
		}

		public void Update(uint time, bool add_time)
		{
			if (animation_asset == null) return;

			if (add_time) time_accum.Loop(time);
			else time_accum.SetTotalTime(time);

			anim_time = time_accum.GetTotalTime();

			// Past the end, a non-looping animation is clamped to its length and flagged done; a
			// looping one keeps its running total and is wrapped by the modulo below.
			if (anim_time > animation_asset.length)
			{
				if (loop == false)
				{
					anim_time = animation_asset.length;
					time_accum.SetTotalTime(anim_time);
					done = true;
				}
			}
			else done = false;

			// The modulo uses length + 1 so a time equal to length stays in range; with length
			// 100, anim_time 150 gives loop_time 49.
			loop_time = anim_time % (animation_asset.length + 1);


			AnimationChannelProperties channel_props;
			float valA, valB, lerp_t;

			uint current_key_time;
			animation_asset.GetKeyNum(loop_time, out current_key, out current_key_time);

			// lerp_t is the fraction through the current key: 25 ms into a 100 ms key gives 0.25.
			// A zero-length key uses 0 to avoid dividing by zero.
			if (animation_asset.keys[current_key].length > 0) lerp_t = (float)current_key_time / (float)animation_asset.keys[current_key].length;
			else lerp_t = 0;

			foreach (var kvp in animation_asset.keys[current_key].values)
			{
				// Channels with no entry in channel_properties are skipped and keep their last
				// value.
				if (animation_asset.channel_properties.TryGetValue(kvp.Key, out channel_props))
				{
					valA = kvp.Value;
					// The target is the next key's value; after the last key it wraps to key 0
					// when looping, otherwise it holds the current value.
					if (current_key < animation_asset.key_count - 1) valB = animation_asset.keys[current_key + 1].values[kvp.Key];
					else if (loop) valB = animation_asset.keys[0].values[kvp.Key];
					else valB = valA;

					// Discrete channels snap to the current key instead of blending.
					if (channel_props.discrete == false) current_vals[kvp.Key] = MathHelpers.LinearInterp(valA, valB, lerp_t);
					else current_vals[kvp.Key] = valA;
				}
			}
			// String channels are never blended; they always take the current key's value.
			foreach (var kvp in animation_asset.keys[current_key].svalues)
			{
				current_svals[kvp.Key] = kvp.Value;
			}
		}

		public void Apply()
		{
			GameObject obj = null;
			// With no target found, nothing is written and the accessor cache is left as it is.
			if (FindObject<GameObject>(target_id, ref obj) == false) return;

			ObjFieldSummary field_sum;

			foreach (var kvp in current_vals)
			{
				field_sum = null;
				// Accessors are built on first use per field name and reused. ClearAnimation
				// empties the cache, so a new animation binds fresh ones.
				if (fields.TryGetValue(kvp.Key, out field_sum) == false)
				{
					field_sum = new ObjFieldSummary(obj, kvp.Key);
					fields[kvp.Key] = field_sum;
				}

				// Numbers go through the string-based setter, so they are formatted with ToString
				// first.
				field_sum.SetValue(kvp.Value.ToString());
			}

			foreach (var kvp in current_svals)
			{
				field_sum = null;
				if (fields.TryGetValue(kvp.Key, out field_sum) == false)
				{
					field_sum = new ObjFieldSummary(obj, kvp.Key);
					fields[kvp.Key] = field_sum;
				}

				field_sum.SetValue(kvp.Value);
			}
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			// An unset target means the animation drives its own parent.
			if (target_id == 0) target_id = parent_id;

			Update(time_delta, true);
			Apply();
		}

		public bool ClearAnimation()
		{
			loop = false;
			done = false;
			animation_asset = null;
			animation = "";
			current_vals.Clear();
			current_svals.Clear();
			fields.Clear();
			return true;
		}

		public bool SetAnimation(string animation)
		{
			return SetAnimation(animation, false, true);
		}

		public bool SetAnimation(string animation, bool loop, bool reset_clock)
		{
			// Clearing first drops the values and cached accessors of any previous animation, so
			// none of them are applied to the new one.
			ClearAnimation();

			// A null or empty name just stops the current animation and counts as success.
			if (String.IsNullOrEmpty(animation)) return true;

			this.animation = animation;

			if (Engine.assets.Find<AnimationAsset>(animation, ref animation_asset) == false) return false;

			done = false;

			this.loop = loop;

			// With reset_clock the total time is set to 0. Without it, a zero delta is added, so
			// the clock is not overwritten.
			Update(0, !reset_clock);
			Apply();

			return true;
		}
	}
}
