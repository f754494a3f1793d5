using aldeTor.Helpers;

namespace aldeTor.Input {
	public class HardwareInputRecord {
		public	Digital		quit;

		// Raw Devices
		public	Mouse		mouse;
		public	Keyboard	keyboard;
		public	Joystick[]	joysticks;
		public	int			joysticks_count;

		/// <summary>
		/// The four joysticks are created up front; Loop steps every one of them.
		/// </summary>
		public HardwareInputRecord() {
			//Needs init
			this.quit				= new Digital();

			// Raw Devices
			this.mouse				= new Mouse();			// we don't currently need to store off dx, dy, time_delta, etc pulled from the tick.
			this.keyboard			= new Keyboard();		// Quick access to keyboard key and events
			this.joysticks			= ArrayHelpers.InitializeArray<Joystick>(4);
			this.joysticks_count	= this.joysticks.GetLength(0);
		}

		public void Loop(uint time_delta) {
			this.mouse.Loop(time_delta);
			this.keyboard.Loop(time_delta);
			for(int i = 0; i < this.joysticks_count; i++) {
				this.joysticks[i].Loop(time_delta);
			}
		}
	}
}
