/*
 * Holds one player's mapped input: four axes, four directions and ten buttons, several also
 * reachable by action names. Loop resets the directions and buttons each frame so the input maps
 * can fill them again, while the axes keep their values.
 */
using aldeTor.Helpers;

namespace aldeTor.Input {
	public class PlayerInputRecord {
		public	Analog		x;
		public	Analog		y;
		public	Analog		z;
		public	Analog		r;

		public 	Digital		up;
		public	Digital		down;
		public	Digital		left;
		public	Digital		right;

		public	Digital[]	buttons; 	// 10 currently 1-10
		public	Digital		jump;		// 1
		public	Digital		action;		// -> roll, interact, b, attack, c, etc 2
		public	Digital		run;
		public	Digital		attack;		// attack is in one of the button slots
		public	Digital		shoot;
		public	Digital		dodge;		// also in a button slot
		public	Digital		pause;
		public	Digital		start;
		public	Digital		selectb;

		public PlayerInputRecord() {
			//Needs init
			this.x						= new Analog();
			this.y						= new Analog();
			this.z						= new Analog();
			this.r						= new Analog();

			this.up						= new Digital();
			this.down					= new Digital();
			this.left					= new Digital();
			this.right					= new Digital();

			this.buttons				= ArrayHelpers.InitializeArray<Digital>(10);
			// Action names alias button slots, so jump and buttons[0] are the same object and a
			// write through either is seen by both.
			this.jump					= this.buttons[0];
			this.action					= this.buttons[1];
			this.attack					= this.buttons[2];
			this.run					= this.buttons[3];
			this.dodge					= this.buttons[4];
			this.pause					= this.buttons[5];
			this.start					= this.buttons[6];
			this.selectb				= this.buttons[7];
		}

		/// <summary>
		/// Reset clears held as well as the counts, so held reflects only what the maps write after
		/// this call.
		/// </summary>
		public void Loop(uint time_delta) {
			this.up.Reset();
			this.down.Reset();
			this.left.Reset();
			this.right.Reset();

			// Reset all button presses
			int button_count				= this.buttons.GetLength(0);
			for (int i = 0; i < button_count; i++) {
				this.buttons[i].Reset();
			}
		}
	}
}
