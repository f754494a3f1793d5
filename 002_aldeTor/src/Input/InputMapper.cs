/*
 * Stores input maps under ids, starting at 1 and going up by one per Add, and runs every map on
 * each Loop; removing an unknown id does nothing.
 */
using System.Collections.Generic;

namespace aldeTor.Input {
	public class InputMapper {

		// Private
		uint											next_id;
		private	Dictionary<uint, InputMap>				mappings;		// map of id -> input map

		public InputMapper() {
			next_id		= 0;
			mappings	= new Dictionary<uint, InputMap>();
		}

		public uint Add(InputMap map) {
			next_id++;

			mappings.Add(next_id, map);

			return next_id;
		}

		public void Remove(uint id) {
			mappings.Remove(id);
		}

		public void Loop(uint time_delta) {
			foreach (KeyValuePair<uint, InputMap> pair in mappings) {
				pair.Value.Loop(time_delta);
			}
		}
	}
}
