/*
 * Keeps each achievement's progress keyed by achievement name and writes it out as key/value text.
 * RetrieveData creates a zeroed entry on first use, so SyncOnlineData and the dispatchers in
 * AchievementDefinitions can rely on an entry existing for every name they ask for.
 */
using System.Collections.Generic;
using aldeTor;
using Online;

namespace Achievements
{
    public class AchievementProgressData
    {
        public bool achieved;
        public int count;

        /// <summary>
        /// A new entry is not achieved and has a count of zero, which SerializeProgress leaves out.
        /// </summary>
        public AchievementProgressData()
        {
            this.achieved = false;
            this.count = 0;
        }
    }

    public class AchievementsProgress
    {
        public Dictionary<string, AchievementProgressData> data;
        private OnlineSystem online;
        public bool dirty;

        public AchievementsProgress(OnlineSystem online_system)
        {
            data = new Dictionary<string, AchievementProgressData>();
            this.dirty = false;
            this.online = online_system;
        }

        /// <summary>
        /// Writes one line for each entry that has progress; an achieved entry gets only its
        /// achieved line, such as data[name].achieved = true, while a count of 3 gives
        /// data[name].count = 3. A null output, or append false, starts from an empty string.
        /// </summary>
        public void SerializeProgress(ref string output, bool append, string prepend)
        {
            if (output == null || append == false)
                output = "";

            if (prepend == null)
                prepend = "";

            foreach (KeyValuePair<string, AchievementProgressData> itr in this.data)
            {
                string key = itr.Key;
                AchievementProgressData val = itr.Value;

                if (val.achieved == true)
                    output += prepend + "data[" + key + "].achieved = true\n";
                else if (val.count > 0)
                    output += prepend + "data[" + key + "].count = " + val.count.ToString() + "\n";
            }
        }

        /// <summary>
        /// Adds a fresh entry for an unknown name, then hands back the stored entry; the result is
        /// always true.
        /// </summary>
        public bool RetrieveData(string name, out AchievementProgressData pdata)
        {
            if (this.data.TryGetValue(name, out pdata) == false)
            {
                this.data[name] = new AchievementProgressData();
            }

            pdata = this.data[name];

            return true;
        }

        /// <summary>
        /// Makes sure an entry exists for every loaded definition; always returns true.
        /// </summary>
        public bool SyncOnlineData(AchievementDefinitions defs)
        {
            foreach (KeyValuePair<string, AchievementDefinition> itr in defs.definitions_by_name)
            {
                string name = itr.Key;
                AchievementDefinition achdef = itr.Value;

                AchievementProgressData pdata;
                RetrieveData(name, out pdata);
            }

            return true;
        }

        public void UpdateOnlineData(AchievementDefinition adef, AchievementProgressData aprogress)
        {
        }

        public void UploadOnlineData()
        {
            if (GamePlay.Game.online.enabled == false)
                return;
        }
    }
}
