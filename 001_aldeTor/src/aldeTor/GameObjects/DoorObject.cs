/*
 * Drives a maze door sprite for player 0 each frame. It loads the door sprite sheet on the first
 * update. In RescueRelish mode outside dungeons, it hides or shows the door, its collision box and
 * its light, depending on whether the rescue is done. Once the player holds a key, it opens a
 * single time and swaps the map tile under it for an exit tile. From then on the open flag picks
 * the open or closed art from the maze material every frame.
 */
using aldeTor;
using aldeTor.Scenes;
using aldeTor.Mathematics;
using GamePlay;

namespace aldeTor.GameObjects
{
public class DoorObject : GameSpriteObject
{
	public iVec2 map_pos;
	public MoveDir face_dir;
	public bool open;

	public DoorObject()
	{
		map_pos = new iVec2();
	}

	public override void Loop(uint time_delta)
	{
		PlayerRecord player = Game.GetPlayerRecord(0);

		if (updates == 0)
		{
			SetSpriteSheet(player.maze_material.door_spritesheet);
		}

		base.Loop(time_delta);

		if (player.play_mode == PlayMode.RescueRelish &&
			player.level_type != GamePlay.LevelType.Dungeon)
		{
			PointLightObject door_light = null;
			GameObject.FindObject<PointLightObject>(this.light_id, ref door_light);

			if (!player.rescue_relish_rescue_done)
			{
				this.hide = true;

				if (this.colbox != null)
				{
					this.colbox.active = false;
				}

				if (door_light != null)
				{
					door_light.diffuse.intensity = 0f;
					door_light.diffuse.bake();
				}
			}
			else
			{
				// Finishing the rescue grants a key, which makes the check below open the door in
				// this same frame.
				player.keys = 1;
				this.hide = false;

				if (this.colbox != null)
				{
					this.colbox.active = true;
				}

				if (door_light != null)
				{
					door_light.diffuse.intensity = 1f;
					door_light.diffuse.bake();
				}
			}
		}

		if (player.keys > 0 && open == false)
		{
			open = true;

			image.Set<MoveDir>(player.maze_material.open_doors, face_dir);

			switch (face_dir)
			{
				case MoveDir.Left:
				case MoveDir.Right:
					map.tilemap_asset.map.SetTile(map_pos.x, map_pos.y, player.maze_material.exit_horz);
				break;
				case MoveDir.Up:
				case MoveDir.Down:
					map.tilemap_asset.map.SetTile(map_pos.x, map_pos.y, player.maze_material.exit_vert);
				break;
			}
		}

		mat.z = 50f;

		if (open == true)
		{
			image.Set<MoveDir>(player.maze_material.open_doors, face_dir);
		}
		else
		{
			image.Set<MoveDir>(player.maze_material.closed_doors, face_dir);
		}
	}
}
}
