using System ;

using aldeTor.Assets ;

namespace aldeTor.Render
{
    /// <summary>
    /// One reusable slot in the fixed ring that RenderThreadCommandQueue keeps.
    /// </summary>
    public class RenderThreadCommand
    {
        // Signature control
		public uint id ;								// Commands ID from Queue

		public RenderThreadCommandType type ;			// Command type identified in Command List
		public RenderThreadCommandState state ;			// Command state
    	
    	// Command specific State
    	public Asset asset ;							// asset request by application/creation thread
    	public LoadingProgressCB progress_cb ;			// Progress Callback - only used when loading assets
    	public float progress ;							// Loading state
    	public int ticks ;								// Force Loading Screen to stay up at least ticks time
		public RenderThreadCommand() 
		{
		    state = RenderThreadCommandState.Idle ;		// start in Idle
		}
	
		/// <summary>
		/// Setting state back to Idle is what frees the slot for GetNextCommand. An id of 0 never
		/// matches an issued id, since ids start at 1.
		/// </summary>
		public void Clear() 
		{
		    // reset data - but don't delete assets
		    id = 0 ;
			type = RenderThreadCommandType.None ;
			asset = null ;
			progress_cb = null ;
		    state = RenderThreadCommandState.Idle ;		// return to idle after we're done
		} 
    }
}
