/*
 * Script command that plays a sound, using three arguments: a channel name parsed into the channel
 * enum, the sound name, and a bool string passed as the last play flag. Fewer than three arguments
 * skips it, and Enum.Parse throws on an unknown name. Volume comes from the channel's bits: the
 * first mask picks the sfx volume and the second the music volume, which wins when both match
 * because it is checked last. A channel matching neither mask plays at volume 0.
 */
using System;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Mathematics;

namespace aldeTor.Scripting
{
    public class SoundScriptEngine : GameScriptEngine
    {
        public eScriptReturnCode game_sound_play(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            if (args.GetLength(0) < 3)
            {
                return eScriptReturnCode.NextInstruction;
            }
            GamePlay.GameSoundChannels gameSoundChannels = (GamePlay.GameSoundChannels)Enum.Parse(typeof(GamePlay.GameSoundChannels), args[0]);
            float volume = 0f;
            if (((uint)gameSoundChannels & 0x3FE007FFu) != 0u)
            {
                volume = GamePlay.Game.save_data.sfx_volume;
            }
            if (((uint)gameSoundChannels & 0x000F8000u) != 0u)
            {
                volume = GamePlay.Game.save_data.music_volume;
            }
            Engine.sound.SoundPlay((uint)gameSoundChannels, args[1], 0, volume, 0f, Convert.ToBoolean(args[2]));
            return eScriptReturnCode.NextInstruction;
        }
    }
}
