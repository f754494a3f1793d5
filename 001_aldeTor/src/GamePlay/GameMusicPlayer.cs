/*
 * Plays layered level music on five channels. A dungeon song is a looping baseline plus frill
 * loops, all started together with the frills silent, and later levels in an area only raise frill
 * volumes. The area's music is chosen from the level number and the game's boss configuration. A
 * boss song replaces everything with the area's boss track on the baseline channel. UpdateVolume
 * sets the final volumes, scaled by the saved music volume and a multiplier.
 */
using aldeTor;
using aldeTor.Helpers;
using aldeTor.Assets;

using aldeTor.Mathematics;

namespace GamePlay
{
	public class GameMusicPlayer
	{
		private DungeonSong dungeon_song;
		private GameMusicAsset music_asset;

		private bool dungeon_song_playing;
		private GameSoundChannels baseline_channel = GameSoundChannels.MusicLevel1;
		private GameSoundChannels[] frill_channels = new GameSoundChannels[] { 
			GameSoundChannels.MusicLevel2, 
			GameSoundChannels.MusicLevel3, 
			GameSoundChannels.MusicLevel4, 
			GameSoundChannels.MusicLevel5, 
		};

		private GameLevelMusic active_music;
		private int active_frill_tracks;

		public GameMusicPlayer(GameMusicAsset asset)
		{
			music_asset = asset;

			dungeon_song = new DungeonSong();

			dungeon_song_playing = false;
		}

		private void StartDungeonSong()
		{
			Engine.sound.SoundStopByChannelMask(
				(uint)GameSoundChannels.MusicLevel1 | 
				(uint)GameSoundChannels.MusicLevel2 | 
				(uint)GameSoundChannels.MusicLevel3 | 
				(uint)GameSoundChannels.MusicLevel4 | 
				(uint)GameSoundChannels.MusicLevel5);

			// Three frill loops start at volume 0 alongside the baseline, using the first three
			// entries of the shuffled frill order.
			Engine.sound.SoundPlay((uint)baseline_channel, active_music.baseline_tracks[dungeon_song.baseline_track], 0, Game.save_data.music_volume, 0.0f, true);

			int t;
			for (t = 0; t < 3; t++)
			{
				Engine.sound.SoundPlay((uint)frill_channels[t], active_music.frill_tracks[dungeon_song.frill_tracks[t]], 0, 0.0f, 0.0f, true);
			}

			dungeon_song_playing = true;
		}

		private void StartBossSong()
		{
			Engine.sound.SoundStopByChannelMask(
				(uint)GameSoundChannels.MusicLevel1 | 
				(uint)GameSoundChannels.MusicLevel2 | 
				(uint)GameSoundChannels.MusicLevel3 | 
				(uint)GameSoundChannels.MusicLevel4 | 
				(uint)GameSoundChannels.MusicLevel5);

			Engine.sound.SoundPlay((uint)baseline_channel, active_music.boss_track, 0, 0.0f, 0.0f, true);

			// Clearing this flag makes the next PlayDungeonMusic call build a fresh song.
			dungeon_song_playing = false;
		}

		/// <summary>
		/// Mutes all five channels, then raises the baseline and the first active_frill_tracks
		/// frill channels to music_volume * mult. Frills stay muted during a boss song.
		/// </summary>
		public void UpdateVolume(float mult)
		{
			Engine.sound.SoundSetVolByChannelMask(
				(uint)GameSoundChannels.MusicLevel1 | 
				(uint)GameSoundChannels.MusicLevel2 | 
				(uint)GameSoundChannels.MusicLevel3 | 
				(uint)GameSoundChannels.MusicLevel4 | 
				(uint)GameSoundChannels.MusicLevel5, 0.0f, 0);

			Engine.sound.SoundSetVolByChannelMask((uint)baseline_channel, Game.save_data.music_volume * mult, 0);

			if (dungeon_song_playing)
			{
				int t;
				for (t = 0; t < active_frill_tracks; t++)
				{
					Engine.sound.SoundSetVolByChannelMask((uint)frill_channels[t], Game.save_data.music_volume * mult, 0);
				}
			}
		}

		public void PlayDungeonMusic(int level)
		{
			int boss_index;

			// Example with boss_levels_every 5 and boss_count 3: level 7 becomes 6, giving area
			// 6/5%3 = 1 and 6%5 = 1 frill. Level 16 becomes 15, giving area 0 again and 0 frills.
			--level;

			boss_index = ((level / Game.conf.boss_levels_every) % Game.conf.boss_count);
			active_frill_tracks = level % Game.conf.boss_levels_every;
			
			// Keeps the running song when the area is unchanged, so moving to the next level only
			// raises frills without restarting the loops.
			if (((!dungeon_song_playing) || (active_music != music_asset.area_music[boss_index])))
			{
				active_music = music_asset.area_music[boss_index];

				dungeon_song.GenerateNewSong();

				StartDungeonSong();
			}

			UpdateVolume(1.0f);
		}

		public void PlayBossMusic(int level)
		{
			int boss_index;

			--level;
			boss_index = ((level / Game.conf.boss_levels_every) % Game.conf.boss_count);

			active_music = music_asset.area_music[boss_index];
			StartBossSong();

			UpdateVolume(1.0f);
		}

		public void StopMusic()
		{
			Engine.sound.SoundStopByChannelMask((uint)GameSoundChannels.MusicLevel1 | (uint)GameSoundChannels.MusicLevel2 | (uint)GameSoundChannels.MusicLevel3 | (uint)GameSoundChannels.MusicLevel4 | (uint)GameSoundChannels.MusicLevel5);

			dungeon_song_playing = false;
			active_frill_tracks = 0;
			active_music = null;
		}
	}
}
