/*
 * Groups one pad's inputs: four axes, four direction buttons and ten buttons. Loop advances every
 * direction and button but not the axes, which InputSystem feeds with fresh readings.
 */
using aldeTor.Helpers;

namespace aldeTor.Input {
	public class Joystick {
		public 			Analog[]	axis;
		public			Digital[]	dpad;
		public			Digital[]	buttons;
		
		public Joystick() {
			this.axis		= ArrayHelpers.InitializeArray<Analog>(4);
			this.dpad		= ArrayHelpers.InitializeArray<Digital>(4);
			this.buttons	= ArrayHelpers.InitializeArray<Digital>(10);
		}
		
		public void Loop(uint time_delta) {
			int dpad_count		= this.dpad.GetLength(0);
			int button_count	= this.buttons.GetLength(0);

			for (int i = 0; i < dpad_count; i++) {
				this.dpad[i].Loop(time_delta);
			}

			for (int i = 0; i < button_count; i++) {
				this.buttons[i].Loop(time_delta);
			}
		}
	}
}
