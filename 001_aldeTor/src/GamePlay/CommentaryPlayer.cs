/*
 * Plays randomized voice commentary on a single sound channel. CommentaryPlayer owns one
 * CommentaryCategory per event name, and each category finds its numbered sounds in the sound bank
 * at Init and hands them out in shuffled order. Game code calls Init once with a sound prefix,
 * LevelStart at each level, Death and Action on events, and Loop every frame with the elapsed
 * time. Loop runs down a level-start delay, a backoff after each line and an idle countdown. It
 * also lowers the game's volume to 10% while commentary is playing.
 */
using System;
using System.Collections.Generic;
using aldeTor;
using aldeTor.Helpers;

using aldeTor.Mathematics;

namespace GamePlay
{
    public class CommentaryCategory
	{
		string[] sounds;
		int next_sound;
		int sound_count;

		public CommentaryCategory()
        {
			next_sound = 0;
		}

		/// <summary>
		/// Probes the names prefix_category_1, prefix_category_2 and so on until SoundCheck fails
		/// or 1000 are found, so numbering must start at 1 with no gaps. For example, with p_kill_1
		/// to p_kill_3 present and no p_kill_4, sound_count ends at 3. It returns false and leaves
		/// sounds unset when not even the first name exists.
		/// </summary>
		public bool Init(string prefix, string category)
        {
			string search_string;
			int t;

			next_sound = 0;
			sound_count = 0;

			prefix = prefix + "_" + category + "_";

			for (; ; )
			{
				if (sound_count >= 1000) break;

				search_string = prefix + (sound_count + 1).ToString();
				if (Engine.sound.SoundCheck(search_string) == false)
				{
					break;
				}
				++sound_count;
			}

			if (sound_count <= 0)
			{
				return false;
			}

			sounds = new string[sound_count];
			for (t = 0; t < sound_count; t++)
			{
				sounds[t] = prefix + (t + 1).ToString();
			}

			ArrayHelpers.ShuffleArray(sounds, Engine.random);

			return true;
		}

		/// <summary>
		/// Returns the sound at the cursor and advances the cursor. After the last sound it
		/// reshuffles and wraps to 0, so no sound repeats within a pass. With no sounds it returns
		/// an empty string on each call.
		/// </summary>
		public string GetNextSound()
		{
			string ret_sound = "";

			if (next_sound < sound_count)
			{
				ret_sound = sounds[next_sound];
			}

			++next_sound;

			if (next_sound >= sound_count)
			{
				//shuffle
				if (sounds != null)
				{
					ArrayHelpers.ShuffleArray(sounds, Engine.random);
				}

				//start over.
				next_sound = 0;
			}

			return ret_sound;
		}
    }
	
	public class CommentaryPlayer
	{
		/// <summary>
		/// Used as a channel mask for play, stop and is-playing checks alike.
		/// </summary>
		uint channel;
		/// <summary>
		/// countdown, backoff and do_lvl_start are decreased by Loop's time_delta. countdown_min
		/// and countdown_max bound the idle countdown, and backoff_time is reloaded after each
		/// line.
		/// </summary>
		int countdown;
		int backoff;
		int backoff_time;
		int countdown_min, countdown_max;
		int do_lvl_start;

        Dictionary<string, CommentaryCategory> categories;

		public CommentaryPlayer()
        {
            categories = new Dictionary<string, CommentaryCategory>();
            categories["death"] = new CommentaryCategory();
            categories["lvlstart"] = new CommentaryCategory();
            categories["gamestart"] = new CommentaryCategory();
            categories["idle"] = new CommentaryCategory();
            categories["kill"] = new CommentaryCategory();
            categories["pickup_key"] = new CommentaryCategory();
            categories["pickup_treasure"] = new CommentaryCategory();

            categories["lvlstart_dragon"] = new CommentaryCategory();
            categories["lvlstart_snake"] = new CommentaryCategory();
            categories["lvlstart_wizard"] = new CommentaryCategory();

            // Adds one category per PowerUpType name in lower case, so Action("pickup_" +
            // lowercased name) finds it.
            foreach (string ptype in Enum.GetNames(typeof(PowerUpType)))
            {
                string s = "pickup_" + ptype.ToLower();
                categories[s] = new CommentaryCategory();
            }

            channel = (uint)GameSoundChannels.Commentary1;
			backoff_time = 1500;
			countdown_min = 15000;
			countdown_max = 20000;
		}

		/// <summary>
		/// Loads the sound bank named by prefix unless it is already present, zeroes the timers and
		/// rescans every category. A category with no sounds is still kept and yields empty names.
		/// Returns true in every case.
		/// </summary>
		public bool Init(string prefix)
        {
            if (Engine.sound.SoundBankCheck(prefix) == false)
            {
                Engine.sound.SoundBankLoad(prefix);
            }

            countdown = 0;
			backoff = 0;

            foreach (KeyValuePair<string, CommentaryCategory> p in categories)
            {
                p.Value.Init(prefix, p.Key);
            }

            return true;
		}

		/// <summary>
		/// Refuses while the backoff from the previous line is still running or anything is playing
		/// on the commentary channel.
		/// </summary>
		public bool CheckOkToPlay()
        {
			if (backoff > 0)
            {
				return false;
            }

            if (Engine.sound.SoundIsPlayingByChannelMask(channel))
            {
				return false;
            }

			return true;
        }

		public void CountdownReset()
        {
			countdown = Engine.random.Rand(countdown_min, countdown_max);
		}

		/// <summary>
		/// Cuts off any current line and plays name. It then starts the backoff and a fresh idle
		/// countdown, so an idle line needs a quiet stretch after any commentary.
		/// </summary>
		public void PlayCommentary(string name)
        {
            Engine.sound.SoundStopByChannelMask(channel);

            Engine.sound.SoundPlay(channel, name, 1, 100.0f, 0.0f, false);

			backoff = backoff_time;

			CountdownReset();
		}
		
		/// <summary>
		/// Resets the idle timer even when a line is still playing or backing off. Only when play
		/// is allowed does it arm the delayed intro: 250 on the first level, 1000 on later ones,
		/// counted down in Loop.
		/// </summary>
		public void LevelStart()
        {
			CountdownReset();
			if (CheckOkToPlay() == false)
            {
				return;
            }

			PlayerRecord prec = Game.GetPlayerRecord(0);

			if (prec.levels_cleared <= 1) //first level.
            {
				do_lvl_start = 250;
            }
            else
            {
				do_lvl_start = 1000;
			}
		}

		/// <summary>
		/// Skips CheckOkToPlay, so a death line always interrupts whatever is playing.
		/// </summary>
		public void Death()
        {
            string sound_name = categories["death"].GetNextSound();

            PlayCommentary(sound_name);
        }
		       

		/// <summary>
		/// Unknown action names are ignored, so callers can pass any event key.
		/// </summary>
		public void Action(string action)
        {
            if (CheckOkToPlay() == false)
            {
                return;
            }

            //pickup_dragonfire //for commentating about powerup ids.

            if (!categories.ContainsKey(action))
            {
                return;
            }

            //Half chance of playing.
			if (Engine.random.CoinFlipWeighted(1000, 500))
            {
				return;
            }


            string sound_name = categories[action].GetNextSound();

            PlayCommentary(sound_name);

        }

		/// <summary>
		/// While do_lvl_start is pending, backoff and countdown are frozen. Once the delay reaches
		/// zero the intro plays, and normal ticking resumes on the next call.
		/// </summary>
		public void Loop(uint time_delta)
        {
			//clock
			if (Game.state == GameState.PlayingGame)
			{

				if (do_lvl_start > 0)
				{
					do_lvl_start -= (int)time_delta;
					if (do_lvl_start <= 0)
					{
						PlayerRecord prec = Game.GetPlayerRecord(0);

						if (prec.levels_cleared <= 1) //first level.
						{
							string sound_name = categories["gamestart"].GetNextSound();

							PlayCommentary(sound_name);
						}
						else
						{
							// Check for Monster Intro
							//dragon, snake, wizard
							if (prec.level_type != LevelType.Dungeon)
							{
                                // For example, a level type whose name is Dragon gives
                                // "lvlstart_dragon". Types without a matching category play
                                // nothing.
                                string monster = "lvlstart_" + prec.level_type.ToString().ToLower();
                                if (categories.ContainsKey(monster))
                                {
                                    string sound_name = categories[monster].GetNextSound();
                                    PlayCommentary(sound_name);
                                }
							}
							else
							{
                                if (Engine.random.CoinFlipWeighted(1000, 500))
                                {
                                    string sound_name = categories["lvlstart"].GetNextSound();
                                    PlayCommentary(sound_name);
                                }                                
							}
						}

						do_lvl_start = 0;
					}
				}
				else
				{

					if (backoff > 0)
					{
						backoff -= (int)time_delta;
					}
					if (countdown > 0)
					{
						countdown -= (int)time_delta;
					}

					// Fires once the countdown has run out and nothing blocks. PlayCommentary then
					// rearms the countdown to a value between 15000 and 20000.
					if ((countdown <= 0) && (CheckOkToPlay()) )
                    {
						string sound_name = categories["idle"].GetNextSound();

						PlayCommentary(sound_name);
                    }
				}

			}


			// Runs in every game state, so the volume drop is lifted as soon as the channel goes
			// quiet.
			if (Engine.sound.SoundIsPlayingByChannelMask(channel))
			{
				Game.UpdateVolumes(0.10f);
			}
			else
			{
				Game.UpdateVolumes(1.0f);
			}
            
        }
    }
}
