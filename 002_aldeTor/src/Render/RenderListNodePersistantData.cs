/*
 * Keeps per-object render data across frames, keyed by the render object's id. GetData creates an
 * entry on first request and stamps it with the current GPU frame id. Clean disposes every entry
 * whose stamp is older than the current frame id, so only entries fetched during the current frame
 * survive it.
 */
using System.Collections.Generic;

namespace aldeTor.Render
{
	public class RenderListNodePersistantData
	{
		public uint last_used_render_frame_id ;
		
		public TileMapRenderBox prev_renderbox ;
		
		public QuadBatch quad_batch ;
		
		public RenderListNodePersistantData (RenderListNode node)
		{
			switch (node.type)
			{
			case RenderListNodeType.TileMap :
				prev_renderbox = new TileMapRenderBox () ;
				quad_batch = new QuadBatch () ;
				// Starts with room for 32 quads; RenderList.drawtilemap grows it to fit the
				// visible tile box.
				quad_batch.InitForSprites (32) ;
				break ;
			default :
				break ;
			}
		}
		
		public void Dispose ()
		{
			if (quad_batch != null)
				quad_batch.Dispose () ;
		}
	}
	
	public class RenderListNodePersistantDataStore
	{
		Dictionary<uint, RenderListNodePersistantData> store ;
		List<uint> dead ;
		
		public RenderListNodePersistantDataStore ()
		{
			store = new Dictionary<uint, RenderListNodePersistantData> () ;
			dead = new List<uint> () ;
		}
		
		public bool GetData (RenderListNode node, out RenderListNodePersistantData data)
		{
			if (store.TryGetValue (node.object_id, out data) == false)
			{
				data = new RenderListNodePersistantData (node) ;
				store[node.object_id] = data ;
			}
			data.last_used_render_frame_id = Engine.render.gpu_frame.id ;
			return true ;
		}
		
		public void Clean ()
		{
			uint frame_id ;
			
			frame_id = Engine.render.gpu_frame.id ;
			foreach (KeyValuePair<uint, RenderListNodePersistantData> entry in store)
				if (entry.Value.last_used_render_frame_id < frame_id)
					dead.Add (entry.Key) ;
					
			// Expired ids are collected first because a dictionary can't be modified while it is
			// being enumerated.
			foreach(uint id in dead)
			{
				store[id].Dispose () ;
				store.Remove (id) ;
			}
				
			dead.Clear () ;
		}
		
		public void Purge ()
		{
			foreach (KeyValuePair<uint, RenderListNodePersistantData> entry in store)
				entry.Value.Dispose () ;
				
			store.Clear () ;
			dead.Clear () ;
		}
	}
}
