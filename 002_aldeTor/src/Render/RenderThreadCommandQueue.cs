using System ;
using System.Threading;

using aldeTor.Helpers ;
using Sce.PlayStation.Core.Environment ;
using aldeTor.GameObjects ;
using aldeTor.Assets ;
using aldeTor.Render ;


namespace aldeTor.Render
{
    /// <summary>
    /// Ring buffer of 64 commands. Slots are produced at next_command and consumed after
    /// last_command_processed.
    /// </summary>
    public class RenderThreadCommandQueue
    {
    	// Command control
    	// And Default Loading Screen Counter
        RenderThreadCommand[] commands ;		// Main Command loop
        int commands_count ;					// Number of commands in queue
        int next_command ;						// Next available command
		int last_command_processed ;			// Last process command
        uint next_id; 							// command id we are using
        readonly object command_lock = new object() ;	// guards slot claiming and ids
    
		public RenderThreadCommandQueue() 
		{
			// a static control list 
			commands = ArrayHelpers.InitializeArray<RenderThreadCommand>(64) ;
			commands_count = commands.GetLength(0) ;
			next_command = 0 ;				// start with the first command even though is free
			last_command_processed = -1 ;
            next_id = 0 ;					// 0 is invalid - start with 1 - use GetNextID() ;
		}

		/*
		* returns true if we're able to enqueue a command
		* 
		* allows for caller to wait for queue space if command buffer is full.
		* 
		* command will be populated with a pointer to the next available command structure
		* id will contain the Queue ID for this command
		*/
		bool GetNextCommand(bool wait, out RenderThreadCommand command, out uint id)
		{
		    command = null ;
		    id = 0 ;

		    // A Submitted slot is still waiting for the render thread. With wait set, this spins
		    // until that thread clears it.
		    while(true) {
		        lock (command_lock) {
		            if (commands[next_command].state != RenderThreadCommandState.Submitted) {
		                // found command - claim the slot before releasing the lock
		                command = commands[next_command] ;
		                command.id = GetNextID() ;
		                id = command.id ;
		                next_command = (next_command + 1) % commands_count ;
		                return true ;
		            }
		        }
		        if (wait) {
		            Thread.Sleep(1) ;
		        }
		        else {
		            return false ;
		        }
		    }
		}

		/// <summary>
		/// On the render thread, a blocking wait could never end, because no one else drains the
		/// queue. So it is drained right here.
		/// </summary>
		void AdvanceNextCommand()
		{
			// if this was queue on render thread then. We must have gone to a blocking queue because we ran
			// out of space, so take the time to process the commands now
		    if (Thread.CurrentThread.ManagedThreadId == Engine.render.render_thread_id) {
		    	ProcessCommands(Engine.render) ;
		    }
		}
		/// <summary>
		/// ids increase forever. After the uint wraps, 0 and duplicate ids can reappear.
		/// </summary>
		uint GetNextID()
		{
			next_id++ ;
			return next_id ;
		}
		/// <summary>
		/// Called from the render thread, this never returns, because only that thread completes
		/// commands.
		/// </summary>
		public void WaitForCommand(uint id)
		{
		    while(!CheckCommand(id)) {
		        Thread.Sleep(1) ;
		    }
		}
		
		/*
		* Add commands to the command queue
		* 
		* returns true if succesfully added command to queue
		* 
		* wait_for_queue - true - this function will wait until there is space in the queue
		* 					and may 'not return'
		* 				   false - this function will just return if queues is full
		* 
		* wait_for_complete - caller can specify if it wantst to wait until command completes. 
		* 					true - must. this function will block until command is complete
		* 					false - caller will need to check with id when command is complete
		* 
		* type - render thread command type
		* 
		* Any added commands will be processed by the render thread
		*/
		public Boolean AddCommand(out uint id, Boolean wait_for_queue, Boolean wait_for_complete, RenderThreadCommandType type, Asset asset)
		{
		    RenderThreadCommand command ;
		    if (!GetNextCommand(wait_for_queue, out command, out id)) {
		        return false ; 
		    }

			// now populate new command with 
			// type - command type
			// asset - asset to process
			// State - Ready to process
		    command.type = type ;
		    command.asset = asset ;
		    // The state must be written last. The render thread takes Submitted as the signal that
		    // the other fields are ready.
		    command.state = RenderThreadCommandState.Submitted ;
		    AdvanceNextCommand() ;

		    if (wait_for_complete) {
		        WaitForCommand(command.id) ;
		    }

		    return true ;
		}

		/*
		 * Add loading screen commands to the command queue
		* 
		* returns true if succesfully added command to queue
		* 
		* wait_for_queue - true - this function will wait until there is space in the queue
		* 					and may 'not return'
		* 				   false - this function will just return if queues is full
		* 
		* wait_for_complete - caller can specify if it wantst to wait until command completes. 
		* 					true - must. this function will block until command is complete
		* 					false - caller will need to check with id when command is complete
		* 
		* progress_cb - callback set by game that will tell us how to draw our loading screen
		* 
		* progress - 0 to 100 - percentage complete
		* 
		* ticks - amount of time to force a not return
		*/
		public Boolean AddCommand(out uint id, Boolean wait_for_queue, Boolean wait_for_complete, LoadingProgressCB progress_cb, float progress, int ticks)
		{
		    RenderThreadCommand command ;
		    if (!GetNextCommand(wait_for_queue, out command, out id)) {
		        return false ; 
		    }
		    
		    command.type = RenderThreadCommandType.DoLoadingProgressCB ;
		    command.progress_cb = progress_cb ;
		    command.progress = progress ;
		    command.ticks = ticks ;		    
		    command.state = RenderThreadCommandState.Submitted ;
		    AdvanceNextCommand() ;
		    
		    if (wait_for_complete) {
		        WaitForCommand(command.id) ;
		    }
		    
		    return true ;
		}

		// same as above - but for commands with no extra data
		public Boolean AddCommand(out uint id, Boolean wait_for_queue, Boolean wait_for_complete, RenderThreadCommandType type)
		{
		    RenderThreadCommand command ;
		    if (!GetNextCommand(wait_for_queue, out command, out id)) {
		        return false ; 
		    }
		    
		    command.type = type ;
		    command.state = RenderThreadCommandState.Submitted ;
		    AdvanceNextCommand() ;
		    
		    if (wait_for_complete) {
		        WaitForCommand(command.id) ;
		    }
		    
		    return true ;
		}
		/*
		* Check to see if a command has completed based on the id value returned by AddCommand
		*/
		public Boolean CheckCommand(uint id) 
		{
		    int i ;
			for(i = 0; i < commands_count; i++) {
			    if (commands[i].id == id) {
			        if (commands[i].state != RenderThreadCommandState.Submitted) {
			            return true ;
			        }
			        return false;
			    }
			}
		    return true ;
		}
		
		/*
		* used by render thread to loop command structures and process them based on type
		*/
		public void ProcessCommands(RenderSystem render_system) 
		{
		    // last_command_processed starts at -1, so the first pass begins at slot 0.
		    int next = ((last_command_processed+1));
		
		    while (commands[next].state == RenderThreadCommandState.Submitted) {
		        int loop_next = ((next+1)) % commands_count ;
	
		        // Special case loading progress callback - only process the most recent one
		        // never process last command processed - it has already been processed
		        if (commands[next].type != RenderThreadCommandType.DoLoadingProgressCB || commands[loop_next].type != RenderThreadCommandType.DoLoadingProgressCB || loop_next == last_command_processed) {
		            // render thread process command based on command type
		            render_system.DoRenderThreadCommand(commands[next]);
		        }

		        commands[next].Clear();
	
		        // process next command until we have no more commands in the buffer
		        next = loop_next ;
		        // Stops after a full loop so a ring that is entirely Submitted cannot loop
		        // forever.
		        if (next == last_command_processed) {
		            break ;
		        }
		    }
		    
			// Records the slot before the first unprocessed one. Slot 0 gives -1, which keeps the
			// next pass starting at 0.
			last_command_processed = next-1 ;
		}
	
    }
}
