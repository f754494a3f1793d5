/*
 * Holds 323 key buttons and a text buffer; Loop advances every key's held time and clears its
 * frame counts.
 */
using aldeTor.Helpers;

namespace aldeTor.Input {
	public class Keyboard {
		public		Digital[]	keys;
		public		string		keybuffer;
		
		public Keyboard() {
			this.keys = ArrayHelpers.InitializeArray<Digital>(323);
		}
		
		public void Loop(uint time_delta) {
			int key_count	= this.keys.GetLength(0);

			for (int i = 0; i < key_count; i++) {
				this.keys[i].Loop(time_delta);
			}
		}
	}
}
