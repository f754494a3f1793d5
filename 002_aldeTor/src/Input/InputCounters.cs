namespace aldeTor.Input {
	public class InputCounters {
		public	uint				loops;
		public	uint				event_polls;
		public	int					input_events_processed;

		public void Clear() {
			this.loops++;	// Loops being processed, although may not be the same speed as the event polling, events are processed however.
			this.event_polls			= 0;
			this.input_events_processed	= 0;
		}

		// This is so we can copy a value for processing, and then clear ourselves out, because we are clearing and reading in different threads.
		// Also used so when pushing input threading things aren't censored by grabbing the values and resetting in the same pass.
		public void Copy(InputCounters dest) {
			dest.loops					= this.loops;
			dest.event_polls			= this.event_polls;
			dest.input_events_processed	= this.input_events_processed;					
		}
	}
}
