/*
 * Links one source input to a destination button; Loop pushes the source into the destination with
 * the chosen mode. Digital-to-digital maps default to ADD, and analog-to-digital maps carry their
 * own AnalogToDigitalMapInfo range and state.
 */
namespace aldeTor.Input {
	public class InputMap {
		public	Digital						DigitalSrc;
		public	Analog						AnalogSrc;

		public	Digital						DigitalDst;
		public	Analog						AnalogDst;

		public	InputMapModeEnum			mode;
		public	InputMapDigitalToAnalogModeEnum d2a_mode;

		public	AnalogToDigitalMapInfo		a2d_info;

		public void Loop(uint time_delta) {
			// Map input to other input
			if (DigitalSrc != null && DigitalDst != null) {
				DigitalSrc.MapTo(DigitalDst, mode);
			}

			// Both branches run if a map has both sources set, so the destination is written
			// twice.
			if (AnalogSrc != null && DigitalDst != null) {
				AnalogSrc.MapTo(DigitalDst, mode, this.a2d_info, time_delta);
			}
		}

		public InputMap(Digital Src, Digital Dst) {
			this.DigitalSrc	= Src;
			this.DigitalDst	= Dst;
			this.mode		= InputMapModeEnum.ADD;
		}

		public InputMap(Digital Src, Digital Dst, InputMapModeEnum mode) {
			this.DigitalSrc	= Src;
			this.DigitalDst	= Dst;
			this.mode		= mode;
		}

		public InputMap(Analog Src, Digital Dst, InputMapModeEnum mode, float min, float max, bool invert = false) {
			this.AnalogSrc	= Src;
			this.DigitalDst	= Dst;
			this.mode		= mode;
			this.a2d_info	= new AnalogToDigitalMapInfo(min, max, invert);
		}
	}
}
