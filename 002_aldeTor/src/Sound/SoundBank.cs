using System;
using System.Collections.Generic;
using System.IO;

#if PS3
using Sce.PlayStation.Core.Audio;
#endif

namespace aldeTor.Sound
{
	public class SoundBank
	{
		public string name;

		//Game Resources
		// Owned!
		private Dictionary<string, SoundData> data;

        // Methods
		public SoundBank()
		{
			data = new Dictionary<string, SoundData>();
		}

		~SoundBank()
		{
			Unload();
		}

		// Loads sounds into data but doesn't set name
		private bool LoadSounds(string dirname)
		{
			bool ret = true;
			try
			{
				string[] file_list = Directory.GetFiles(dirname);
				foreach (var filename in file_list)
				{
					SoundData soundData = new SoundData();
					if (soundData.Load(filename) >= 0)
					{
						data[soundData.name] = soundData;
					}
					Engine.UpdateLoadProgress(0.0f);
				}
			}
			catch
			{
				ret = false;
			}
			return ret;
		}

		// Loads sound into data AND sets name
		public bool Load(string dirname)
		{
			bool ret = true;
			string sub_dir = dirname + "/sounds";
			name = Path.GetFileName(dirname);
			name = name.ToLower();
			ret = LoadSounds(sub_dir);

			try
			{
				string[] dir_list = Directory.GetDirectories(sub_dir);
				foreach (var dir in dir_list)
				{
					LoadSounds(dir);
				}
			}
			catch (Exception e)
			{
				ret = false;
				Engine.DebugConsoleWriteLine("Sound Bank load failed: " + e.ToString());
			}
			return ret;
		}

		public bool Unload()
		{
			foreach (var snd in data)
			{
				snd.Value.Unload();
			}
			this.data.Clear();
			return true;
		}

		public bool GetSound(string name, out SoundData sound)
		{
			sound = null;
			if (String.IsNullOrEmpty(name))
			{
				return false;
			}
			return this.data.TryGetValue(name, out sound);
		}

		public List<string> GetSounds()
		{
			List<string> ret = new List<string>();
			foreach (var snd in data)
			{
				ret.Add(String.Copy(snd.Key));
			}
			return ret;
		}
	}
}
