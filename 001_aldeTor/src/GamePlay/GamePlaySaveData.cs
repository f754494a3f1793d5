/*
 * Holds the persistent save state and turns it into a text file of "name = value" lines. Save
 * builds the text by reflection from the public scalar fields, then continue_data's scalar fields
 * and the rescue data in RescueRelish mode. It adds the two per-mode dictionaries and achievement
 * progress, encodes the text and writes it to disk. Load reads the bytes back, decodes them and
 * hands the text to ObjHelpers.KeyValuePairsToObjFields to fill the fields in again.
 * rescue_contine_data moves per-level rescue state between a PlayerRecord's lists and its own
 * index-keyed dictionaries.
 */
using System;
using System.Collections.Generic;

using aldeTor;
using Achievements;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.GameObjects;

namespace GamePlay
{
    /// <summary>
    /// Rescue-mode progress kept so a game can be continued. The five dictionaries are keyed by
    /// level index 0..Count-1, mirroring the PlayerRecord lists.
    /// </summary>
    public class rescue_contine_data
    {
        public int rescue_relish_round;
        public int rescue_relish_level;
        public int rescue_relish_current_character;
        public int[] rescue_relish_characters;
        public Dictionary<int, int> level_seeds;

        public Dictionary<int, iVec2> level_doors;
        public Dictionary<int, MoveDir> level_door_dirs;
        public Dictionary<int, iVec2> level_entrance;
        public Dictionary<int, MoveDir> level_entrance_dirs;

        public rescue_contine_data()
        {
            level_seeds = new Dictionary<int, int>();
            level_doors = new Dictionary<int, iVec2>();
            level_door_dirs = new Dictionary<int, MoveDir>();
            level_entrance = new Dictionary<int, iVec2>();
            level_entrance_dirs = new Dictionary<int, MoveDir>();
            // Fixed at 10 slots. SetFromPrec and CopyToPrec both index it by the length of the
            // PlayerRecord's array.
            rescue_relish_characters = new int[10];
        }
        /// <summary>
        /// Clears only the five dictionaries. The three counters and the characters array keep
        /// their values.
        /// </summary>
        public void Reset()
        {
            level_seeds.Clear();
            level_doors.Clear();
            level_door_dirs.Clear();
            level_entrance.Clear();
            level_entrance_dirs.Clear();
        }

        /// <summary>
        /// Replaces the dictionaries with the record's lists, storing entry t under key t. Door and
        /// entrance positions are stored as Clone results, so this object and the record hold
        /// separate iVec2 instances.
        /// </summary>
        public void SetFromPrec(PlayerRecord prec)
        {
            Reset();

            int t;

            for (t = 0; t < prec.rescue_relish_characters.GetLength(0); t++)
            {
                this.rescue_relish_characters[t] = prec.rescue_relish_characters[t];
            }
            for (t = 0; t < prec.level_seeds.Count; t++)
            {
                this.level_seeds[t] = prec.level_seeds[t];
            }
            for (t = 0; t < prec.level_door_dirs.Count; t++)
            {
                this.level_door_dirs[t] = prec.level_door_dirs[t];
            }
            for (t = 0; t < prec.level_entrance_dirs.Count; t++)
            {
                this.level_entrance_dirs[t] = prec.level_entrance_dirs[t];
            }
            for (t = 0; t < prec.level_doors.Count; t++)
            {
                this.level_doors[t] = prec.level_doors[t].Clone();
            }
            for (t = 0; t < prec.level_entrance.Count; t++)
            {
                this.level_entrance[t] = prec.level_entrance[t].Clone();
            }

            this.rescue_relish_level = prec.rescue_relish_level;
            this.rescue_relish_round = prec.rescue_relish_round;
            this.rescue_relish_current_character = prec.rescue_relish_current_character;
        }
        /// <summary>
        /// Appends with Add, so the saved entries land after anything already in the record's
        /// lists. Source entries are read by keys 0..Count-1.
        /// </summary>
        public void CopyToPrec(PlayerRecord prec)
        {
            prec.rescue_relish_level = this.rescue_relish_level;
            prec.rescue_relish_round = this.rescue_relish_round;
            prec.rescue_relish_current_character = this.rescue_relish_current_character;

            int t;

            for (t = 0; t < prec.rescue_relish_characters.GetLength(0); t++)
            {
                prec.rescue_relish_characters[t] = this.rescue_relish_characters[t];
            }
            for (t = 0; t < this.level_seeds.Count; t++)
            {
                prec.level_seeds.Add(this.level_seeds[t]);
            }
            for (t = 0; t < this.level_door_dirs.Count; t++)
            {
                prec.level_door_dirs.Add(this.level_door_dirs[t]);
            }
            for (t = 0; t < this.level_entrance_dirs.Count; t++)
            {
                prec.level_entrance_dirs.Add(this.level_entrance_dirs[t]);
            }
            for (t = 0; t < this.level_doors.Count; t++)
            {
                prec.level_doors.Add(this.level_doors[t].Clone());
            }
            for (t = 0; t < this.level_entrance.Count; t++)
            {
                prec.level_entrance.Add(this.level_entrance[t].Clone());
            }
        }

        /// <summary>
        /// Writes one "prefix + name = value" line per value, starting with a blank line. List
        /// entries appear as name[index], and positions are split into .x and .y lines. For
        /// example, prefix "continue_data.rescue_data." gives
        /// "continue_data.rescue_data.level_seeds[0] = 1234".
        /// </summary>
        public string to_text(string prefix)
        {
            string outtext = "";

            outtext += "\n";

            int t;

            outtext += prefix + "rescue_relish_level = " + this.rescue_relish_level.ToString() + "\n";
            outtext += prefix + "rescue_relish_round = " + this.rescue_relish_round.ToString() + "\n";
            outtext += prefix + "rescue_relish_current_character = " + this.rescue_relish_current_character.ToString() + "\n";

            for (t = 0; t < this.rescue_relish_characters.GetLength(0); t++)
            {
                outtext += prefix + "rescue_relish_characters[" + t.ToString() + "] = " + this.rescue_relish_characters[t].ToString() + "\n";
            }
            for (t = 0; t < this.level_seeds.Count; t++)
            {
                outtext += prefix + "level_seeds[" + t.ToString() + "] = " + this.level_seeds[t].ToString() + "\n";
            }
            for (t = 0; t < this.level_door_dirs.Count; t++)
            {
                outtext += prefix + "level_door_dirs[" + t.ToString() + "] = " + this.level_door_dirs[t].ToString() + "\n";
            }
            for (t = 0; t < this.level_entrance_dirs.Count; t++)
            {
                outtext += prefix + "level_entrance_dirs[" + t.ToString() + "] = " + this.level_entrance_dirs[t].ToString() + "\n";
            }
            for (t = 0; t < this.level_doors.Count; t++)
            {
                outtext += prefix + "level_doors[" + t.ToString() + "].x = " + this.level_doors[t].x.ToString() + "\n";
                outtext += prefix + "level_doors[" + t.ToString() + "].y = " + this.level_doors[t].y.ToString() + "\n";
            }
            for (t = 0; t < this.level_entrance.Count; t++)
            {
                outtext += prefix + "level_entrance[" + t.ToString() + "].x = " + this.level_entrance[t].x.ToString() + "\n";
                outtext += prefix + "level_entrance[" + t.ToString() + "].y = " + this.level_entrance[t].y.ToString() + "\n";
            }


            return outtext;
        }
    }

    /// <summary>
    /// Snapshot of a game in progress. Only its primitive, string and enum fields reach the save
    /// text directly; rescue_data is added only in RescueRelish mode.
    /// </summary>
    public class continue_data
    {
        public bool valid;
        public PlayMode mode;
        public int score;
        public int levels_cleared;
        public int current_level;
        public int character;
        public PowerUpType current_powerup;
        public int lives;
        public int quests_completed;
        public int quest_points;
        public bool wearing_armour;
        public int magic_sheild_count;
        public rescue_contine_data rescue_data;

        public continue_data()
        {
            rescue_data = new rescue_contine_data();
        }
    }

    public class GameSaveData
    {
        private const int Int32Size = 4;
        
        public continue_data continue_data;

        /// <summary>
        /// Per-mode best scores and deepest levels. Load gives deepest_levels an entry of 0 for
        /// every mode it lacks.
        /// </summary>
        public Dictionary<PlayMode, int> pbests;
        public Dictionary<PlayMode, int> deepest_levels;
        public AchievementsProgress ap;
        public float sfx_volume;
        public float music_volume;
        public float border_pad;
        public float deadzone;
        public AchievementNotificationStyle achievement_notification_style;
        
        public int character_select;

        /// <summary>
        /// Key handed to the XOR step. As a private static field it is not among the fields that
        /// the reflection pass writes out.
        /// </summary>
        private static string savedata_key = "SAVEDATA_KEY_PLACEHOLDER";
        private bool xor_save_data;
        private string save_error = "";
        private string load_error = "";
        public string network_id;


        public GameSaveData()
        {
            continue_data = new continue_data();
            pbests = new Dictionary<PlayMode, int>();

            music_volume = 70.0f;
            sfx_volume = 100.0f;

            network_id = "networkid";
            border_pad = 0f;
            deepest_levels = new Dictionary<PlayMode, int>();
            character_select = 0;
           
            deadzone = 4.0f;
            achievement_notification_style = AchievementNotificationStyle.Chime;

            ap = new AchievementsProgress(Game.online);

            // The platform string picks the encoding used by both PrepData and ReadData:
            // EncryptionHelpers.XorBytes with savedata_key, or a CRC prepended to the text.
            if (Engine.platform.Equals("PSM"))
            {
                xor_save_data = false;
            }
            else
            {
                xor_save_data = true;
            }
        }

        /// <summary>
        /// Only public fields of primitive, string or enum type are written in the first pass.
        /// Class and dictionary fields such as continue_data, pbests, deepest_levels and ap are
        /// skipped there and written by the dedicated steps below. For example, music_volume at its
        /// default becomes "music_volume = 70".
        /// </summary>
        private void PrepData(out byte[] data)
        {
            string text = "";

            System.Type t = (typeof(GameSaveData));
            object obj;

            System.Reflection.FieldInfo[] fields;
            fields = t.GetFields();

            foreach (System.Reflection.FieldInfo f in fields)
            {
                if (f.IsPublic)
                {
                    Type mt = f.FieldType;
                    if (mt.IsPrimitive || (mt == typeof(String))  || mt.IsEnum)
                    {
                        obj = f.GetValue(this);
                        // A string field such as network_id can be null, and null fields are left
                        // out of the text.
                        if (obj != null)
                        {
                            text += f.Name + " = " + obj.ToString() + "\n";
                        }
                    }
                }
            }

            t = (typeof(continue_data));
            fields = t.GetFields();
            foreach (System.Reflection.FieldInfo f in fields)
            {
                if (f.IsPublic)
                {
                    Type mt = f.FieldType;
                    if (mt.IsPrimitive || (mt == typeof(String)) || mt.IsEnum)
                    {
                        obj = f.GetValue(continue_data);
                        text += "continue_data." +f.Name + " = " + obj.ToString() + "\n";
                    }
                }
            }

            // Rescue data is written only in this mode, so other modes leave it out of the file
            // entirely.
            if (this.continue_data.mode == PlayMode.RescueRelish)
            {
                text += this.continue_data.rescue_data.to_text("continue_data.rescue_data.");
            }

            foreach (KeyValuePair<PlayMode, int> p in this.pbests)
            {
                text += "pbests[" + p.Key.ToString() + "] = " + p.Value.ToString() + "\n";
            }
            foreach (KeyValuePair<PlayMode, int> p in this.deepest_levels)
            {
                text += "deepest_levels[" + p.Key.ToString() + "] = " + p.Value.ToString() + "\n";
            }

            // Appends achievement progress to the same text, passing "ap." as the prefix.
            this.ap.SerializeProgress(ref text, true, "ap.");

            if (xor_save_data)
            {
                EncryptionHelpers.XorBytes(savedata_key, text, out data, true, false);
            }
            else
            {
                DataHelpers.prepend_crc(text, out data);
            }
        }

        /// <summary>
        /// Returns true only when hw_save reports no error; the log lines run either way.
        /// </summary>
        public bool Save()
        {
            bool retval = false;
            byte[] data;

            Engine.DebugConsoleWriteLine("Prepping game save data\n");
            PrepData(out data);

            save_error = "";
            Engine.DebugConsoleWriteLine("Saving game save data.\n");
            hw_save(data, ref save_error);

            if (string.IsNullOrEmpty(save_error))
            {
                retval = true;
            }
            Engine.DebugConsoleWriteLine("Saved game save data.\n");
            return retval;
        }

        /// <summary>
        /// Returns false when decoding fails. Otherwise it returns the result of matching each
        /// "name = value" line to this object's fields.
        /// </summary>
        private bool ReadData(byte[] data)
        {
            string text = null;
            if (xor_save_data)
            {
                if (!EncryptionHelpers.XorBytes(savedata_key, data, out text, false, true))
                {
                    return false;
                }
            }
            else
            {
                if (!DataHelpers.unprepend_crc(ref data, out text))
                {
                    return false;
                }
            }

            return ObjHelpers.KeyValuePairsToObjFields(text, "=", this);
        }

        /// <summary>
        /// When the file cannot be read, ReadData is skipped and false is returned, but the
        /// constructor defaults stay in place. Achievement sync and the deepest_levels fill-in
        /// still run in either case.
        /// </summary>
        public bool Load()
        {
            bool retval = false;

            byte[] data = null;

            load_error = "";

            Engine.ConsoleWriteLine("Loading game save data.");
            hw_load(ref data, ref load_error);

            Engine.ConsoleWriteLine("Parsing game save data.");
            if (String.IsNullOrEmpty(load_error))
            {
                retval = ReadData(data);
            }

            Engine.ConsoleWriteLine("Loaded game save data.");

            ap.SyncOnlineData(Game.achievements);

            int count;

            foreach (PlayMode mode in Enum.GetValues(typeof(PlayMode)))
            {
                if (deepest_levels.TryGetValue(mode, out count) == false)
                {
                    deepest_levels[mode] = 0;
                }
            }

            return retval;
        }

        //return out data and out error
        void hw_load(ref byte[] data, ref string error)
        {
            var path = "/Documents/save.dat";

            try
            {
                data = System.IO.File.ReadAllBytes(path);
            }
            catch
            {
                data = null;
                error = "Load failed.";
            }
        }

        /// <summary>
        /// Leaves error untouched on success, which is why Save clears it beforehand.
        /// </summary>
        void hw_save(byte[] data, ref string error)
        {
            var path = "/Documents/save.dat";
            try
            {
                System.IO.File.WriteAllBytes(path, data);
            }
            catch
            {
                error = "Save failed.";
            }
        }
    }
}
