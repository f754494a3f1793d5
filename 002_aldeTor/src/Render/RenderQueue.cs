/*
 * Collects game objects for a frame and reuses list slots between frames. Add overwrites slots
 * below total before growing the list, and AddToRenderFrame hands the first active objects to a
 * frame.
 */
using System.Collections.Generic;
using aldeTor.GameObjects ;

namespace aldeTor.Render
{
	public class RenderQueue
	{
		List<aldeTor.GameObjects.GameObject> queue ;
		int active ;
		int total ;
		
		public RenderQueue() 
		{
			queue = new List<aldeTor.GameObjects.GameObject>() ;
			total = 0 ;
			active = 0 ;
		}
		
		public void Add(aldeTor.GameObjects.GameObject obj) 
		{
            if (active < total)
            {
                queue[active] = obj ;
                active++ ;
            }
            else
            {
                queue.Add(obj) ;
                active++ ;
                total++ ;
            }
		}
		
		public void Clear() 
		{
			 // Only rewinds the count, so old references stay in the list and later Add calls
			 // overwrite them. Purge is what empties the list.
			 active = 0 ;
		}
		public void Purge() 
		{
			active = 0 ;
			total = 0 ;
			queue.Clear() ;
		}
		
		public void AddToRenderFrame(RenderFrame frame) 
		{
			for(int i = 0, len = active; i < len; i++) {
				frame.Add(queue[i]) ;
			}
		}
		
	} ;
} ;
