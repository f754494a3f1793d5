/*
 * Holds two axes and four buttons for a mouse; Loop advances only the buttons, leaving axis values
 * as last set.
 */
using aldeTor.Helpers;

namespace aldeTor.Input {
	public class Mouse {
		public 		Analog[]	axis;
		public		Digital[]	buttons;
		
		
		public Mouse() {
			this.axis		= ArrayHelpers.InitializeArray<Analog>(2);
			this.buttons	= ArrayHelpers.InitializeArray<Digital>(4);
		}
		
		public void Loop(uint time_delta) {
			int	button_count	= this.buttons.GetLength(0);

			for (int i = 0; i < button_count; i++) {
				this.buttons[i].Loop(time_delta);
			}
		}
	}
}
