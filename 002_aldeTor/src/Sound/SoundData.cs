using System;
using System.IO;

#if PS3
using Sce.PlayStation.Core.Audio;
#endif

namespace aldeTor.Sound
{
	public class SoundData
	{
		public string name;

        //Game Resources
        public Sce.PlayStation.Core.Audio.Sound PSM_Sound;

		public SoundData()
		{
			hw_initialize();
		}

		public int Load(string filename)
		{
			int ret = 0;
			this.name = Path.GetFileNameWithoutExtension(filename);
			this.name = this.name.ToLower();

			try
			{
				Engine.DebugConsoleWriteLine("Loading sound file: " + name.ToString());
				hw_load(filename);
			}
			catch (Exception e)
			{
				Engine.ConsoleWriteLine("Sound load failed: " + e.ToString());
				ret = -1;
				name = "";
			}

			return ret;
		}

		public int Unload()
		{
			hw_release();
			return 0;
		}

		~SoundData()
		{
			hw_release();
		}

        private void hw_initialize()
        {
        }

        private void hw_load(string filename)
        {
			if (PSM_Sound != null) {
				PSM_Sound.Dispose();
			}
			try
			{
				PSM_Sound = new Sce.PlayStation.Core.Audio.Sound(filename);
			}
			catch
			{
				throw new Exception("Error loading sound file: " + filename);
			}
        }

        private void hw_release()
        {
			if (PSM_Sound != null) {
				PSM_Sound.Dispose();
			}
        }
	}
}
