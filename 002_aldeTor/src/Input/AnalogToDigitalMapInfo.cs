/*
 * Holds per-mapping state for turning an analog value into a button: its on range, inversion, last
 * state and held time.
 */
namespace aldeTor.Input {
	public class AnalogToDigitalMapInfo {
		public	float		min_val;
		public	float		max_val;
		public	bool		invert;
		public	bool		prev_state;
		public	uint		held;

		public AnalogToDigitalMapInfo(float min, float max, bool invert) {
			this.held		= 0;
			this.prev_state	= false;
			this.min_val	= min;
			this.max_val	= max;
			this.invert		= invert;
		}
	}
}
