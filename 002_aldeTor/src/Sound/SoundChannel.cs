using aldeTor.Helpers;

#if PS3
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
#endif

namespace aldeTor.Sound
{
	public class SoundChannel
	{
		//Game Resources
		public int number { get; private set; }
		public uint mask { get; private set; }

		// if the sound is playing, or not.. ie: available
		public bool active { get; private set; }
		public uint snd_id { get; private set; }
		public int priority { get; private set; }

		public LinearInterpolator volume { get; private set; }
		public LinearInterpolator panning { get; private set; }

		public bool loop { get; private set; }

		public SoundData sound { get; private set; }

		private Sce.PlayStation.Core.Audio.SoundPlayer PSM_SoundPlayer;

		public SoundChannel(int number, uint mask)
		{
			this.number = number;
			this.mask = mask;
			volume = new LinearInterpolator();
			panning = new LinearInterpolator();

		}

		~SoundChannel()
		{
			SoundStop();
		}

		// Update anything that needs an *: *.Loop
		public void Loop(uint time_delta)
		{
			if (active == true)
			{
				volume.Loop(time_delta);
				panning.Loop(time_delta);

				hw_loop(time_delta);
			}
		}

		public void SoundPlay(uint snd_id, int priority, SoundData sound, float volume, float panning, bool loop)
		{
			this.snd_id = snd_id;
			this.priority = priority;
			this.volume.Initialize(0.0f, volume ,0 );
			this.panning.Initialize(0.0f, panning, 0);
			this.loop = loop;
			this.sound = sound;

			hw_play();

			active = true;
		}

		public void SoundStop()
		{
			if (active == true)
			{
				hw_stop();

				this.snd_id = 0;
				this.priority = 0;
				this.volume.Initialize(0.0f, 0.0f, 0);
				this.panning.Initialize(0.0f, 0.0f, 0);
				this.loop = false;
				this.sound = null;
				active = false;
			}
		}

		public void SoundSetVolume(float volume, uint blend_time)
		{
			if (active == true)
			{
				this.volume.Initialize(this.volume.current_val, volume, blend_time);
			}
		}

		public void SoundSetPan(float panning, uint blend_time)
		{
			if (active == true)
			{
				this.panning.Initialize(this.panning.current_val, panning, blend_time);
			}
		}


		private void hw_loop(uint time_delta)
		{
			if (active == true)
			{
				if (PSM_SoundPlayer == null)
				{
					SoundStop();
					return;
				}
				if (PSM_SoundPlayer.Volume != volume.current_val / 100.0f)
				{
					PSM_SoundPlayer.Volume = volume.current_val / 100.0f;
				}
				if (PSM_SoundPlayer.Pan != panning.current_val / 100.0f)
				{
					PSM_SoundPlayer.Pan = panning.current_val / 100.0f;
				}

				// if it stops, then cleanup
				if ((PSM_SoundPlayer.Status ==  Sce.PlayStation.Core.Audio.SoundStatus.Stopped))
				{
					SoundStop();
				}
			}
		}

		private void hw_stop()
		{
			if (PSM_SoundPlayer != null)
			{
				PSM_SoundPlayer.Stop();
				PSM_SoundPlayer.Dispose();
				PSM_SoundPlayer = null;
			}
		}

		private void hw_play()
		{
			hw_stop();
			if (sound != null)
			{
				PSM_SoundPlayer = sound.PSM_Sound.CreatePlayer();
				if (PSM_SoundPlayer != null)
				{
					PSM_SoundPlayer.Volume = volume.current_val / 100.0f;
					PSM_SoundPlayer.Pan = panning.current_val / 100.0f;
					PSM_SoundPlayer.Loop = loop;
					PSM_SoundPlayer.Play();
				}
			}
		}
	}
}
