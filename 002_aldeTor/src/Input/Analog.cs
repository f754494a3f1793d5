using System;

using aldeTor.Mathematics;

namespace aldeTor.Input {
	/// <summary>
	/// Maps a raw axis onto the output range with a deadzone around input_center; each side of the
	/// deadzone fills half of the output.
	/// </summary>
	public class Analog {
		private float		deadzone;	// shares same scale as the input (-1.0f - 1.0f normally)
		private float		input_low_start;
		private float		input_high_start;

		public float		val;
		public float		delta;
		public float		raw_val;
		public float		raw_delta;

		public float		output_min		{ get; private set; }
		public float		output_center	{ get; private set; }
		public float		output_max		{ get; private set; }

		public float		input_min		{ get; private set; }
		public float		input_center	{ get; private set; }
		public float		input_max		{ get; private set; }

		

		// 0 - 0.5f -1 scale is what we want so override the build in range as we need them
		public void cbeAnalogState() {
			this.SetDeadZone(0.05f);
			this.SetOutputRange(0f, 1f);
			this.SetInputRange(0f, 0.5f, 1f);
		}

		public void SetDeadZone(float dzone) {
			this.deadzone = dzone;

			this.update_input_starts();
		}

		public void IncDeadZone(float delta) {
			this.deadzone += delta;

			// Clamped to at least 0 and at most the smaller half of the input range - 0.01 before
			// the edges are recomputed.
			this.deadzone	= Math.Min(Math.Min(this.input_center - this.input_min, this.input_max - this.input_center) - 0.01f, this.deadzone);
			this.deadzone	= Math.Max(0, this.deadzone);

			this.update_input_starts();
		}

		//This is the range that we will output for the analog value.
		public void SetOutputRange(float min, float max) {
			this.output_min		= min;
			this.output_max		= max;
			// Midpoint of the range, e.g. min 1 and max 0 gives 0.5, so a reversed range works
			// too.
			this.output_center	= ((max - min) / 2f) + min;
		}

		//this is the range that we expect the raw value to come in as
		public void SetInputRange(float min, float center, float max) {
			this.input_min		= min;
			this.input_max		= max;
			this.input_center	= center;

			this.update_input_starts();
		}

		private void update_input_starts() {
			this.input_low_start	= this.input_center - this.deadzone;
			this.input_high_start	= this.input_center + this.deadzone;
		}
		
		//this needs to be in the specified analog range (-1f, 1f for 0)
		public void Loop(float input, uint time_delta) {
			float factor;
			float diff;

			this.raw_delta	= input - this.raw_val;
			this.raw_val	= input;

			// Example with input -1..1 and a 0.1 deadzone: raw -0.55 gives a factor of 0.25, so
			// val is a quarter of the way from output_min to output_max.
			if (this.raw_val < this.input_low_start) {
				diff	= this.input_low_start - this.input_min;
				factor	= this.input_low_start - this.raw_val;

				// A zero-width side has diff 0 and gives factor 0.5, which avoids dividing by
				// zero.
				if (diff > 0) {
					factor	/= diff;	// This gives us a value between 0.0 - 1.0
				} else {
					factor	= 0;
				}

				factor	= Math.Max(factor, 0);
				factor	= Math.Min(factor, 1);

				factor	= 1 - factor;	// we want a value of 1.0 at our maximum output
				
				// Due to the way we are coding, we need every influencing analog to effect the final value, not just the single one affecting the final value at the time.
				// If I were to have an active range starting at 0.1, and one analog is at 1.0, causing the final value to be at 1.0 and another is at 0.2 causing the final val to be at 0.2 my active ranges are 0.1 -> 1.0 for the first, and 0.1 -> 0.2 for the second, they are mutually exclusive, out of the output range.
				// This is a simple way, although it may not be the best, to scale the output, so that each analog device influences the output.  I do acknowledge that this is not the theoretical right way to do it, but it works in a practical sense.
				// No linearity is taking place.  This is just an attempt to scale the output.
				factor	*= 0.5f;	// Halves it, so we get an output of 0.5				
			} else if (this.raw_val > this.input_high_start) {
				diff	= this.input_max - this.input_high_start;
				factor	= this.input_max - this.raw_val;

				if (diff > 0) {
					factor	/= diff;
				} else {
					factor	= 0;
				}

				factor	= Math.Max(factor, 0);
				factor	= Math.Min(factor, 1);

				factor	= 1 - factor;
				// See other part of if block for an explanation
				factor	*= 0.5f;	// Halves it, so we get an output of 0.5
				factor	+= 0.5f;	// Starts us at halfway, but we handle up to 1.0, because negative in this block means greater than input_high_start, just the same as 0 in the other block is the max value
				if (factor > 1) {
					factor	= 1;
				}
			} else {
				factor	= 0.5f;
			}

			// Linear blend where factor 0 gives output_min and factor 1 gives output_max, so a
			// reversed output range inverts the axis.
			diff	= (1 - factor) * this.output_min + factor * this.output_max;
			this.delta		= diff - this.val;
			this.val		= diff;
		}

		/// <summary>
		/// Turns the value into button edges; val inside [min_val, max_val], inclusive, counts as
		/// on, unless invert is set.
		/// </summary>
		public void MapTo(Digital dst, InputMapModeEnum mode, AnalogToDigitalMapInfo a2d_info, uint time_delta) {
			bool	status;

			// Within the range counts as on
			if (this.val >= a2d_info.min_val && this.val <= a2d_info.max_val) {
				status	= true;
			} else {
				status	= false;
			}

			if (a2d_info.invert) {
				status	= !status;
			}

			// held tracking
			if (status) {
				// While status stays on, held grows by time_delta per call.
				a2d_info.held		+= time_delta;
			} else {
				a2d_info.held		= 0;
			}

			// Update the digital (status to state)
			if (a2d_info.prev_state != status) {
				if (status) {
					dst.Press();
				} else {
					dst.Release();
				}
			}else if (status) {
				dst.held			= Math.Max(a2d_info.held, dst.held);
			}

			// store off
			a2d_info.prev_state		= status;
		}
	}
}
