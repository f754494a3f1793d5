using aldeTor.Helpers;

namespace aldeTor.Input {
	/// <summary>
	/// Four player records; Loop resets every one of them.
	/// </summary>
	public class GameInputRecord {
		public	Digital					quit;
		// Each player has a separate input record, non shared.  They share a device, but we shouldn't modify other device and player input in the same pass.
		public	PlayerInputRecord[]		player_input;

		public GameInputRecord() {
			//Needs init
			this.quit				= new Digital();

			// Should all have separate records, but default to all using player 1's input but being able to use previously set player inputs
			this.player_input		= ArrayHelpers.InitializeArray<PlayerInputRecord>(4);
		}

		public void Loop(uint time_delta) {
			int player_count	= this.player_input.GetLength(0);

			for (int i = 0; i < player_count; i++) {
				this.player_input[i].Loop(time_delta);
			}
		}
	}
}
