/*
 * Manages 32 sound channels and the sound banks loaded by name. SoundPlay finds the sound in the
 * loaded banks, takes a free channel allowed by the caller's bit mask or preempts one, and returns
 * a nonzero play id. The id-based setters and queries use that id to find the channel again. The
 * name-based and mask-based variants act on each active matching channel instead. Loop advances
 * all channels by the elapsed time.
 */
using System.Collections.Generic;

namespace aldeTor.Sound
{
  public class SoundSystem
  {
    public int num_channels { get; private set; }
    /// <summary>
    /// Keyed by the name each bank reports after Load.
    /// </summary>
    private Dictionary<string, SoundBank> sound_banks;
    private SoundChannel[] channels;
    string root_path;
    float master_volume;
    /// <summary>
    /// Last play id handed out; it is incremented before use, so the first sound gets 1 and 0 can
    /// mean failure.
    /// </summary>
    uint next_id;

    public SoundSystem()
    {
      // Channel i gets mask bit i (1, 2, 4, up to 2^31 for channel 31), so a caller mask picks
      // eligible channels by OR-ing bits.
      uint mask = 1;

      sound_banks = new Dictionary<string, SoundBank>();
      channels = new SoundChannel[32];
      for (int i = 0; i < 32; i++)
      {
        channels[i] = new SoundChannel(i, mask);
        mask *= 2;
      }
      master_volume = 1.0f;
      root_path = ".";
    }

    public int Initialize()
    {

      return 0;
    }

    public void SetRootPath(string path)
    {
      root_path = path;
    }

    public void SoundBankLoad(string name)
    {
      SoundBank sb;
      sound_banks.TryGetValue(name, out sb);
      if (sb != null)
        return; // already loaded

      // load it from disk
      sb = new SoundBank();
      sb.Load(root_path + "/" + name);
      // Stored under sb.name as set by Load; that key is what the early return above,
      // SoundBankCheck and SoundBankUnLoad look up.
      sound_banks[sb.name] = sb;
    }

    public void SoundBankUnLoad(string name)
    {
      SoundBank sb;
      sound_banks.TryGetValue(name, out sb);
      if (sb == null)
        return; // already unloaded

      // stop any sounds before unloading
      List<string> sounds = sb.GetSounds();
      // Stops by sound name, so a channel playing a same-named sound from another bank is stopped
      // too.
      foreach (string s in sounds)
      {
        SoundStop(s);
      }
      sounds.Clear();

      // unload it from memory
      sb.Unload();
      sound_banks.Remove(name);
    }

    public bool SoundBankCheck(string name)
    {
      SoundBank sb;
      sound_banks.TryGetValue(name, out sb);
      if (sb == null)
        return false;
      return true;
    }

    public bool SoundCheck(string name)
    {
      SoundData sd;
      if (FindSoundData(name, out sd) == false)
        return false;

      return true;
    }

    public void SetMasterVolume(float volume)
    {
      // Takes a percentage, so 50 gives a factor of 0.5. Only later SoundPlay and SoundSetVol
      // calls apply it; channels already playing keep the volume they were given.
      master_volume = volume / 100;
    }

    public void Loop(uint time_delta)
    {
      int i;

      for (i = 0; i < channels.GetLength(0); i++)
      {
        channels[i].Loop(time_delta);
      }
    }

    bool FindSoundData(string name, out SoundData sound)
    {
      // find by name in each loaded sound bank
      sound = null;
      // Banks are searched in dictionary enumeration order, and the first bank holding the name
      // wins.
      foreach (KeyValuePair<string,SoundBank> sbp in sound_banks)
      {
        if (sbp.Value.GetSound(name, out sound))
          return true;
      }
      return false;
    }

    /// <summary>
    /// The first pass takes the lowest-indexed inactive channel sharing a bit with channel_mask.
    /// Otherwise, when priority &gt;= 0, it preempts a matching channel whose priority is not above
    /// the request: the lowest priority first, with ties going to the smallest snd_id. Example: a
    /// request at 5 against channels at 3, 1 (id 9) and 1 (id 4) stops and returns the channel at 1
    /// with id 4.
    /// </summary>
    bool FindSoundChannel(uint channel_mask, int priority, out SoundChannel channel)
    {
      int i;
      channel = null;

      // find a free channel
      for (i = 0; i < channels.GetLength(0); i++)
      {
        if (
          (channels[i].active == false) &&
          ((channels[i].mask & channel_mask) > 0)
          )
        {
          channel = channels[i];
          return true;
        }
      }

      // can we preempt any channels?
      if (priority < 0)
        return false;

      // find an active channel to preempt and we are allowed to, and we are lower priority
      for (i = 0; i < channels.GetLength(0); i++)
      {
        // No active check is needed here, because every matching channel is active once the first
        // pass has failed.
        if (
          ((channels[i].mask & channel_mask) > 0) &&
          (channels[i].priority <= priority)
          )
        {
          if (channel == null)
          {
            // always use the first found
            channel = channels[i];
          }
          else if (channels[i].priority < channel.priority)
          {
            channel = channels[i];
          }
          else if ((channels[i].priority == channel.priority) && (channels[i].snd_id < channel.snd_id))
          {
            // same priority,use earliest  active sound if more than one (closer to finishing)
            channel = channels[i];
          }
        }
      }

      // The chosen channel is stopped before it is returned, so the caller always receives an
      // inactive channel.
      if (channel != null)
      {
        // kill it and send it back
        channel.SoundStop();
        return true;
      }

      return false;
    }

    public uint SoundPlay(uint channel_mask, string name, int priority, float volume, float panning = 0.0f, bool loop = false)
    {
      SoundData sound;
      if (FindSoundData(name, out sound) == false)
        return 0;

      SoundChannel sc;
      if (FindSoundChannel(channel_mask, priority, out sc) == false)
        return 0;

      // play the sound on cell sc
      next_id++;
      // Ids rise with play order, which is what the smallest-snd_id tie-break in preemption relies
      // on.
      sc.SoundPlay(next_id, priority, sound, volume * master_volume, panning, loop);
      return next_id;
    }

    /// <summary>
    /// Id 0 is rejected at once, since no play gets it. Only active channels match, so the id of a
    /// stopped or preempted sound no longer resolves.
    /// </summary>
    bool FindSoundChannel(uint snd_id, out SoundChannel channel)
    {
      int i;
      channel = null;

      if (snd_id == 0)
        return false;

      for (i = 0; i < channels.GetLength(0); i++)
      {
        if (
          (channels[i].active == true) &&
          (channels[i].snd_id == snd_id)
          )
        {
          channel = channels[i];
          return true;
        }
      }

      return false;
    }

    public bool SoundIsPlaying(uint snd_id)
    {
      SoundChannel sc;

      return FindSoundChannel(snd_id, out sc) && sc.active;
    }

    public void SoundStop(uint snd_id)
    {
      SoundChannel sc;
      if (FindSoundChannel(snd_id, out sc))
      {
        sc.SoundStop();
      }
    }

    public void SoundSetVol(uint snd_id, float vol, uint blend_time)
    {
      SoundChannel sc;
      if (FindSoundChannel(snd_id, out sc))
      {
        // Scaled like in SoundPlay: a vol of 1 at a master setting of 50 reaches the channel as
        // 0.5.
        sc.SoundSetVolume(vol * master_volume, blend_time);
      }
    }

    public void SoundSetPan(uint snd_id, int panning, uint blend_time)
    {
      SoundChannel sc;
      if (FindSoundChannel(snd_id, out sc))
      {
        sc.SoundSetPan(panning, blend_time);
      }
    }

    /// <summary>
    /// True if any channel selected by the mask is active; a mask of 0 matches nothing.
    /// </summary>
    public bool SoundIsPlayingByChannelMask(uint channel_mask)
    {
      int i;
      for (i = 0; i < channels.GetLength(0); i++)
      {
        if (
          (channels[i].active == true) &&
          ((channels[i].mask & channel_mask) > 0)
          )
        {
          return true;
        }
      }

      return false;
    }

    public void SoundStopByChannelMask(uint channel_mask)
    {
      int i;
      for (i = 0; i < channels.GetLength(0); i++)
      {
        if (
          (channels[i].active == true) &&
          ((channels[i].mask & channel_mask) > 0)
          )
        {
          channels[i].SoundStop();
        }
      }
    }

    public void SoundSetVolByChannelMask(uint channel_mask, float vol, uint blend_time)
    {
      int i;
      for (i = 0; i < channels.GetLength(0); i++)
      {
        if (
          (channels[i].active == true) &&
          ((channels[i].mask & channel_mask) > 0)
          )
        {
          channels[i].SoundSetVolume(vol * master_volume, blend_time);
        }
      }
    }

    public void SoundSetPanByChannelMask(uint channel_mask, int panning, uint blend_time)
    {
      int i;
      for (i = 0; i < channels.GetLength(0); i++)
      {
        if (
          (channels[i].active == true) &&
          ((channels[i].mask & channel_mask) > 0)
          )
        {
          channels[i].SoundSetPan(panning, blend_time);
        }
      }
    }

    public bool SoundIsPlaying(string name)
    {
      int i;
      for (i = 0; i < channels.GetLength(0); i++)
      {
        if (channels[i].active == true)
        {
          if (channels[i].sound.name == name)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Stops every active channel playing a sound with this name, not just the latest play.
    /// </summary>
    public void SoundStop(string name)
    {
      int i;
      for (i = 0; i < channels.GetLength(0); i++)
      {
        if (channels[i].active == true)
        {
          if (channels[i].sound.name == name)
          {
            channels[i].SoundStop();
          }
        }
      }
    }

    public void SoundSetVol(string name, float vol, uint blend_time)
    {
      int i;
      for (i = 0; i < channels.GetLength(0); i++)
      {
        if (channels[i].active == true)
        {
          if (channels[i].sound.name == name)
          {
            channels[i].SoundSetVolume(vol * master_volume, blend_time);
          }
        }
      }
    }

    public void SoundSetPan(string name, int panning, uint blend_time)
    {
      int i;
      for (i = 0; i < channels.GetLength(0); i++)
      {
        if (channels[i].active == true)
        {
          if (channels[i].sound.name == name)
          {
            channels[i].SoundSetPan(panning, blend_time);
          }
        }
      }
    }
  }
}
