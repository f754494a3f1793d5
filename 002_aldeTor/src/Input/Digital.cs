/*
 * Tracks one button: counts of presses and releases for this frame, running raw counts, and held,
 * a time counter that is nonzero while the button is down. Press and Release are called as changes
 * arrive, Loop advances held and clears the frame counts once per frame, and MapTo either copies
 * or merges this button into another one or drives an analog value from it.
 */
using System;

namespace aldeTor.Input {
	public class Digital {
		public 	uint		pressed;
		public 	uint		released;
		public 	uint		held;

		public 	uint		raw_presses;
		public 	uint		raw_releases;

		public void Press() {
			raw_presses++;
			pressed++;

			// held starts at 1, not 0, so Loop can tell the button is down; a repeated Press keeps
			// the current held time.
			if (held == 0) {
				held	= 1;
			}
		}

		public void Release() {
			released++;
			raw_releases++;

			if (held > 0) {
				held	= 0;
			}
		}

		public void Reset() {
			held			= 0;
			released		= 0;
			pressed			= 0;
			raw_presses		= 0;
			raw_releases	= 0;
		}

		/// <summary>
		/// For example held 1 and time_delta 16 give 17; pressed and released are cleared so they
		/// count only events since the last Loop.
		/// </summary>
		public void Loop(uint time_delta) {
			if (held > 0) {
				held	+= time_delta;
			}

			pressed		= 0;
			released	= 0;
		}

		public void MapTo(Digital dst, InputMapModeEnum mode) {
			switch (mode) {
			case InputMapModeEnum.ADD :
				// held takes the larger value, so when several sources feed one button the longest
				// held wins.
				dst.held			= Math.Max(this.held, dst.held);
				dst.pressed			+= this.pressed;
				dst.released		+= this.released;
				dst.raw_releases	+= this.released;
				dst.raw_presses		+= this.pressed;
				break;
			case InputMapModeEnum.REPLACE :
				dst.held			= this.held;
				dst.pressed			= this.pressed;
				dst.released		= this.released;
				dst.raw_releases	= this.raw_releases;
				dst.raw_presses		= this.raw_presses;
				break;
			default :

				break;
			}
		}

		public void MapTo(Analog dst, InputMapModeEnum mode, InputMapDigitalToAnalogModeEnum d2a_mode) {
			float old_val		= dst.val;
			float old_raw_val	= dst.raw_val;
			float use_max;
			float use_min;
			float use_in_max;
			float use_in_min;

			// Picks which ends of the target's output and input ranges mean released and pressed;
			// unknown modes fall back to released at min, pressed at max.
			switch (d2a_mode) {
			case InputMapDigitalToAnalogModeEnum.RELEASED_MIN_PRESSED_MAX :
			default:
				use_max			= dst.output_max;
				use_in_max		= dst.input_max;

				use_min			= dst.output_min;
				use_in_min		= dst.input_min;
				break;
			case InputMapDigitalToAnalogModeEnum.RELEASED_CENTER_PRESSED_MAX:
				use_max			= dst.output_max;
				use_in_max		= dst.input_max;

				use_min			= dst.output_center;
				use_in_min		= dst.input_center;
				break;
			case InputMapDigitalToAnalogModeEnum.RELEASED_CENTER_PRESSED_MIN:
				use_max			= dst.output_min;
				use_in_max		= dst.input_min;

				use_min			= dst.output_center;
				use_in_min		= dst.input_center;
				break;
			}

			if (this.held > 0) {
				dst.val		= use_max;
				dst.raw_val	= use_in_max;

			} else {
				dst.val		= use_min;
				dst.raw_val	= use_in_min;
			}

			// The deltas record the jump from the target's previous values.
			dst.delta			= dst.val - old_val;
			dst.raw_delta		= dst.raw_val - old_raw_val;
		}
	}
}
