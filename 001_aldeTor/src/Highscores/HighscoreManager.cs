/*
 * Keeps ranked score tables per play mode, persists them to files and mirrors network scoreboards
 * into tables of their own. Highscore entries are ordered by HighscoreTable, which caps its size,
 * ranks new scores, and turns entries into comma-separated text and back. The encoded text is what
 * Save writes and Load reads. HighscoreManager owns two static dictionaries of tables, one local
 * and one for the network, and drives a PSM_ScoreboardInterface on a separate thread. Its Loop
 * pulls finished scoreboards into the network tables and sends personal bests once a connection
 * exists. Call Init before Load, so that saved player scores merge into the seeded defaults.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

using aldeTor;
using aldeTor.Helpers;

using GamePlay;

using Sce.PlayStation.HighLevel.JsonHelper;

namespace Highscores
{
    /// <summary>
    /// One ranked entry; its sort order is highest score first, and among equal scores the entry
    /// with the lower id comes first.
    /// </summary>
    public class Highscore : IComparable<Highscore>
    {
        public uint id;
        public string name;
        public int score;
        /// <summary>
        /// Marks entries that came from a player rather than the seeded defaults; ExportToString
        /// and the filtered GetScoreByRank select on it.
        /// </summary>
        public bool player_score;

        /// <summary>
        /// Shared by every Highscore instance, so ids stay distinct across all tables in the
        /// process.
        /// </summary>
        static uint next_id = 0;

        /// <summary>
        /// Increments before assigning, so the first id handed out is 1 and no entry gets 0.
        /// </summary>
        void assignid()
        {
            next_id++;
            this.id = next_id;
        }

        public Highscore()
        {
            assignid();
            name = "";
            score = 0;
        }

        public Highscore(string name, int score, bool player_score)
        {
            assignid();
            this.name = name;
            this.score = score;
            this.player_score = player_score;
        }

        /// <summary>
        /// Changes the contents but leaves id unchanged, so an entry reused this way keeps its old
        /// place among equal scores.
        /// </summary>
        public void Set( string name, int score, bool player_score )
        {
            this.name = name;
            this.score = score;
            this.player_score = player_score;
        }

        /// <summary>
        /// Lets List.Sort order a table; a negative result puts this entry earlier.
        /// </summary>
        public int CompareTo(Highscore hscore)
        {
            int toreturn;

            // A null argument counts as equal, so it does not move during sorting.
            if (hscore == null)
                return 0;

            toreturn = score.CompareTo(hscore.score);

            // Reverses the score comparison so larger scores sort first: 900 against 500 gives 1,
            // which becomes -1.
            toreturn *= -1;

            // On equal scores the older (smaller) id wins, so for two 500 entries with ids 3 and
            // 7, id 3 ranks above.
            if (toreturn == 0)
            {
                toreturn = id.CompareTo(hscore.id);
            }

            return toreturn;
        }
    }

	/// <summary>
	/// A bounded, descending list of Highscore entries with text import/export and file save/load.
	/// </summary>
	public class HighscoreTable
	{
        /// <summary>
        /// Capacity limit; 0 means the table counts as full as soon as it is checked, because
        /// AddScore and CheckRank test Count &gt;= max_entries.
        /// </summary>
        public int max_entries { get; private set; }
        public int current_entries { get { return scores.Count;} }
        public string label;
        public DateTime last_update;

        static string highscore_key = "HIGHSCORE_KEY_PLACEHOLDER";

        /// <summary>
        /// Selects the file encoding: XOR through EncryptionHelpers when true, a prepended CRC
        /// through DataHelpers when false. Save and Load read the same flag, so a file only reads
        /// back under the setting it was written with.
        /// </summary>
        bool xor_save_data;

        /// <summary>
        /// Shared by both constructors; it leaves max_entries at 0 until SetMaxEntries is called.
        /// </summary>
        void init()
        {
            scores = new List<Highscore>();
            max_entries = 0;
            label = "HIGH SCORES";
            last_update = DateTime.Now;
            // The platform string picks the save encoding once, at construction.
            if (Engine.platform.Equals("PSM"))
            {
                xor_save_data = false;
            }
            else
            { 
                xor_save_data = true;
            }
        }

        public HighscoreTable()
        {
            init();
        }

        /// <summary>
        /// init must run first because SetMaxEntries reads the scores list that init creates.
        /// </summary>
        public HighscoreTable(int max_entries, string label)
		{
            init();
            this.label = label;
            SetMaxEntries(max_entries);
		}

        public void Clear()
        {
            scores.Clear();
        }

        /// <summary>
        /// Shrinking drops entries from the bottom: 10 entries with max 6 removes ranks 6 through
        /// 9. A max of 0 or less removes nothing. The return value is always true.
        /// </summary>
        public bool SetMaxEntries(int max)
        {
            this.max_entries = max;
            if (max_entries > 0 && max_entries < scores.Count)
            {
                scores.RemoveRange(max_entries, (scores.Count-max_entries));
            }

            return true;
        }

        /// <summary>
        /// Returns the 0-based rank of the new score, or -1 when it does not beat the lowest entry
        /// of a full table.
        /// </summary>
        public int AddScore( string name, int score, bool player_score )
        {
            int rank = 0;
            Highscore new_entry;

            // When the table is full, the new score replaces the current last entry in place
            // instead of growing the list.
            if ( scores.Count >= this.max_entries )
            {
                // A score that only ties the lowest entry is rejected, so the entries already
                // present win ties at the bottom.
                if (scores[scores.Count - 1].score >= score)
                {
                    return -1;
                }
                // The evicted entry's object is reused, so the new score inherits that entry's id
                // for tie-breaking.
                new_entry = scores[scores.Count - 1];
                new_entry.Set(name, score, player_score);
            }
            else
            { 
                new_entry = new Highscore(name, score, player_score);
                scores.Add(new_entry);
            }

            // The list stays sorted after every insert, which CheckRank and the rank lookups rely
            // on.
            scores.Sort();

            // Sorting has moved the entry, so its position is looked up by id.
            rank = GetRankByID(new_entry.id);
            return rank;
        }

        /// <summary>
        /// Linear search; if the id is absent the loop runs out and scores.Count is returned.
        /// </summary>
        int GetRankByID(uint id)
        {
            int rank;
            for ( rank = 0; rank < scores.Count; rank++ )
            {
                if (scores[rank].id == id)
                {
                    break;
                }
            }

            return rank;
        }

        /// <summary>
        /// Predicts where a score would land without inserting it: the first index holding a
        /// strictly lower score. With 1000, 750 and 500 stored, 600 gives 2 and 400 gives 3.
        /// </summary>
        public int CheckRank( int score )
        {
            int rank;

            for (rank = 0; rank < scores.Count; rank++)
            {
                if ( scores[rank].score < score )
                { 
                    return rank;
                }
            }

            // Below every entry of a full table there is no place, so -1; in a table with room the
            // result is Count, the append position.
            if ( scores.Count >= this.max_entries )
            {
                rank = -1;
            }

            return rank;
        }

        /// <summary>
        /// Rank 0 is the top score. Out-of-range ranks return false with score 0 and an empty name.
        /// </summary>
        public bool GetScoreByRank( int rank, out int score, out string name )
        {
            score = 0;
            name = "";

            if (rank < 0 || rank >= scores.Count)
                return false;

            score = scores[rank].score;
            name = scores[rank].name;

            return true;
        }

        /// <summary>
        /// Finds the rank-th entry (0-based) whose player_score flag matches, and reports its
        /// position in the whole table. With flags F,T,F,T and rank 1 for player entries, the count
        /// reaches -1 at index 3, so table_rank is 3.
        /// </summary>
        public bool GetScoreByRank(int rank, bool player_score, out int score, out string name, out int table_rank )
        {
            table_rank = -1;

            score = 0;
            name = "";

            // The bounds check is against the whole table, so a rank can pass here and still find
            // no match, falling through to false.
            if (rank < 0 || rank >= scores.Count)
                return false;

            score = 0;
            for ( int i = 0; i < scores.Count; i++ )
            {
                if (scores[i].player_score == player_score)
                    rank--;

                if (rank < 0)
                {
                    score = scores[i].score;
                    name = scores[i].name;
                    table_rank = i;
                    return true;
                }
            }

		    return false;
        }

        /// <summary>
        /// Returns the first, highest-ranked entry whose name matches exactly (case-sensitive).
        /// </summary>
        public bool GetScoreByName( string name, out int rank, out int score )
        {
            rank = -1;
            score = 0;

            for (int i = 0; i < scores.Count; i++)
            {
                if ( scores[i].name.Equals( name ) )
                {
                    rank = i;
                    score = scores[i].score;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Raises an existing named entry only when force is set or the new score is higher. A
        /// missing name is added as a player score. It returns false only when that add fails to
        /// make the table.
        /// </summary>
        public bool SetScoreByName( string name, int score, bool force )
        {
            int i;

            for ( i = 0; i < scores.Count; i++ )
            {
                if (scores[i].name.Equals(name))
                {
                    if ( force || score > scores[i].score )
                        scores[i].score = score;
                    // Sorts even when the score was not changed; true is returned either way.
                    scores.Sort();
                    return true;
                }
            }

            int rank = AddScore(name, score, true);
            if (rank < 0)
            {
                return false;
            }
            return true;
        }

	    /// <summary>
	    /// Each exported entry becomes one line: name, score and the bool's ToString
	    /// ("True"/"False"), separated by commas. The result is always true.
	    /// </summary>
	    public bool ExportToString( out string output, bool player_scores_only )
	    {
            output = "";
            for (int i = 0; i < scores.Count; i++)
            {
                // With player_scores_only set, seeded default entries are left out.
                if (player_scores_only && !scores[i].player_score)
                    continue;

                output += scores[i].name;
                output += ",";
                output += scores[i].score.ToString();
                output += ",";
                output += scores[i].player_score.ToString();
                output += "\n";
            }

		    return true;
	    }

	    /// <summary>
	    /// Reads the ExportToString format and adds each line through AddScore. Entries merge with
	    /// those already present and stay subject to max_entries; the table is not cleared first.
	    /// </summary>
	    public bool ImportFromString( string input )
	    {
            string[] line_delimiters = { "\n" };
            string[] delimiters = { "," };
            string[] lines = input.Split(line_delimiters, StringSplitOptions.None);
            string[] split_string;

            for (int i = 0, len = lines.GetLength(0); i < len; ++i)
            {
                string s = lines[i];
                s = s.Trim();

                // Blank lines and lines starting with '#' or '/' are skipped as comments.
                if (s.Length >= 1 && s[0] != '#' && s[0] != '/')
                {

                    split_string = s.Split(delimiters, StringSplitOptions.None);

                    int string_count = split_string.GetLength(0);
                    // Lines with fewer than three comma-separated fields are ignored.
                    if ( string_count >= 3)
                    {
                        string name = "";
                        // Score and flag come from the last two fields, so the name can itself
                        // contain commas.
                        string score = split_string[string_count-2];
                        string player_score = split_string[string_count-1];

                        name = split_string[0];
                        // Rejoins the leading fields with commas: "A,B,1200,True" yields the name
                        // "A,B".
                        for (int j=1; j < (string_count-2); j++)
                        {
                            name += delimiters[0];
                            name += split_string[j];
                        }

                        name.Trim();
                        score.Trim();
                        player_score.Trim();

                        // Convert.ToInt32 and Convert.ToBoolean throw on text they cannot parse,
                        // and the exception leaves this method and Load.
                        AddScore(name, Convert.ToInt32(score), Convert.ToBoolean(player_score));
                    }
                }
            }

            return true;
        }

	    /// <summary>
	    /// Encodes the player entries and writes them to filename. It returns false only when the
	    /// write throws.
	    /// </summary>
	    public bool Save ( string filename )
	    {
		    string save_data;
            byte[] bytes;

		    // Only player entries are written, so the seeded defaults are never saved and cannot
		    // be duplicated when a file is loaded over them.
		    ExportToString(out save_data, true);

            if (xor_save_data)
            {
                EncryptionHelpers.XorBytes(HighscoreTable.highscore_key, save_data, out bytes, true, false);
            }
            else
            {
                DataHelpers.prepend_crc(save_data, out bytes);
            }

            try
            {
                System.IO.File.WriteAllBytes(filename, bytes);
            }
            catch
            {
                return false;
            }

		    return true;
	    }

	    /// <summary>
	    /// Reads, decodes and merges a file written by Save. It returns false if the read fails or
	    /// the XOR/CRC helper rejects the data, and in those cases the table is left unchanged.
	    /// </summary>
	    public bool Load( string filename )
	    {
            string read_data="";
            byte[] bytes;

            try
            {
                bytes = System.IO.File.ReadAllBytes(filename);
            }
            catch
            {
                return false;
            }

            if (xor_save_data)
            {
                if (!EncryptionHelpers.XorBytes(HighscoreTable.highscore_key, bytes, out read_data, false, true))
                {
                    return false;
                }
            }
            else
            { 
                if (!DataHelpers.unprepend_crc( ref bytes, out read_data))
                {
                    return false;
                }
            }

            // Merges rather than replaces, as ImportFromString adds to the existing entries.
            ImportFromString(read_data);
		    return true;
	    }

        /// <summary>
        /// Kept in descending order by every method that adds to or changes it.
        /// </summary>
        List<Highscore> scores;
	}

    /// <summary>
    /// Pairs a score with the last confirmed one; a submission is needed only while the score is
    /// strictly greater.
    /// </summary>
    public class ScoreSubmission
    {
        public int score;
        public int confirmed_score;
        public bool needs_submitting()
        {
            if (this.score > this.confirmed_score)
                return true;

            return false;
        }
    }

    /// <summary>
    /// Owns every local and network table and routes network work through the scoreboard interface.
    /// </summary>
    public class HighscoreManager
    {
        /// <summary>
        /// Refresh, push and initial-submit loops visit only these five modes, although the
        /// dictionaries hold eight.
        /// </summary>
        static PlayMode[] modes = new PlayMode[] { PlayMode.ActionRecipe, PlayMode.AdventureMix, PlayMode.BossBlend, PlayMode.DarkRoast, PlayMode.WeakSauce } ;
        /// <summary>
        /// Static and reassigned by each constructor, so the newest HighscoreManager's tables
        /// replace any earlier ones.
        /// </summary>
        public static Dictionary<PlayMode, HighscoreTable> highscores;
        public static Dictionary<PlayMode, HighscoreTable> network_highscores;
        /// <summary>
        /// GetFilename combines these as save_path + "/" + [net_prefix] + mode name + post_fix.
        /// </summary>
        string post_fix = ".scr";
        string net_prefix = "n";
        string save_path;

        PSM_ScoreboardInterface psm_scoreboard_interface;
        Thread psn_thread;

        /// <summary>
        /// Set once the personal bests have been sent after connecting; hw_init clears it.
        /// </summary>
        bool initial_score_submit_done = false;

        public HighscoreManager()
        {
            HighscoreManager.highscores = new Dictionary<PlayMode,HighscoreTable>();

            // Local tables hold 10 entries; the network tables below hold 100.
            HighscoreManager.highscores[PlayMode.ActionRecipe] = new HighscoreTable(10, "ACTION RECIPE\nHIGH SCORES");
            HighscoreManager.highscores[PlayMode.BossBlend] = new HighscoreTable(10, "BOSS BLEND\nHIGH SCORES");
            HighscoreManager.highscores[PlayMode.AdventureMix] = new HighscoreTable(10, "ADVENTURE MIX\nHIGH SCORES");
            HighscoreManager.highscores[PlayMode.DarkRoast] = new HighscoreTable(10, "DARK ROAST\nHIGH SCORES");
            HighscoreManager.highscores[PlayMode.WeakSauce] = new HighscoreTable(10, "WEAK SAUCE\nHIGH SCORES");
            HighscoreManager.highscores[PlayMode.SoulSuccor] = new HighscoreTable(10, "SOUL SUCCOR\nHIGH SCORES");
            HighscoreManager.highscores[PlayMode.MaximaMash] = new HighscoreTable(10, "MAXIMA MASH\nHIGH SCORES");
            HighscoreManager.highscores[PlayMode.RescueRelish] = new HighscoreTable(10, "RESCUE RELISH\nHIGH SCORES");

            HighscoreManager.network_highscores = new Dictionary<PlayMode, HighscoreTable>();

            HighscoreManager.network_highscores[PlayMode.ActionRecipe] = new HighscoreTable(100, "ACTION RECIPE\nSTEAM LEADERBOARD");
            HighscoreManager.network_highscores[PlayMode.BossBlend] = new HighscoreTable(100, "BOSS BLEND\nSTEAM LEADERBOARD");
            HighscoreManager.network_highscores[PlayMode.AdventureMix] = new HighscoreTable(100, "ADVENTURE MIX\nSTEAM LEADERBOARD");
            HighscoreManager.network_highscores[PlayMode.DarkRoast] = new HighscoreTable(100, "DARK ROAST\nSTEAM LEADERBOARD");
            HighscoreManager.network_highscores[PlayMode.WeakSauce] = new HighscoreTable(100, "WEAK SAUCE\nSTEAM LEADERBOARD");
            HighscoreManager.network_highscores[PlayMode.SoulSuccor] = new HighscoreTable(100, "SOUL SUCCOR\nSTEAM LEADERBOARD");
            HighscoreManager.network_highscores[PlayMode.MaximaMash] = new HighscoreTable(100, "MAXIMA MASH\nSTEAM LEADERBOARD");
            HighscoreManager.network_highscores[PlayMode.RescueRelish] = new HighscoreTable(100, "RESCUE RELISH\nSTEAM LEADERBOARD");

            // A starting value only; hw_init replaces it.
            save_path = "./";
        }

        /// <summary>
        /// hw_init must come first because it sets save_path, which Load and Save then use.
        /// </summary>
        public void Init()
        {
            hw_init();
            InitialPopulate();
        }

        /// <summary>
        /// Seeds every local table with ten non-player entries, which fills each 10-entry table. A
        /// player score must beat the tenth entry to appear until saved player scores are loaded.
        /// </summary>
        public void InitialPopulate()
        {
            PlayMode mode;

            mode = PlayMode.ActionRecipe;
            HighscoreManager.highscores[mode].AddScore("ABE", 10000, false );
            HighscoreManager.highscores[mode].AddScore("WSH", 7500, false );
            HighscoreManager.highscores[mode].AddScore("HST", 5000, false );
            HighscoreManager.highscores[mode].AddScore("JQA", 3000, false );
            HighscoreManager.highscores[mode].AddScore("USG", 2500, false );
            HighscoreManager.highscores[mode].AddScore("TRJ", 2000, false );
            HighscoreManager.highscores[mode].AddScore("FDR", 1500, false );
            HighscoreManager.highscores[mode].AddScore("DDE", 1000, false );
            HighscoreManager.highscores[mode].AddScore("LBJ", 750, false );
            HighscoreManager.highscores[mode].AddScore("RWR", 500, false );

            mode = PlayMode.WeakSauce;
            HighscoreManager.highscores[mode].AddScore("ABE", 20000, false );
            HighscoreManager.highscores[mode].AddScore("WSH", 15000, false );
            HighscoreManager.highscores[mode].AddScore("HST", 10000, false );
            HighscoreManager.highscores[mode].AddScore("JQA", 5000, false );
            HighscoreManager.highscores[mode].AddScore("USG", 2500, false );
            HighscoreManager.highscores[mode].AddScore("TRJ", 2000, false );
            HighscoreManager.highscores[mode].AddScore("FDR", 1750, false );
            HighscoreManager.highscores[mode].AddScore("DDE", 1500, false );
            HighscoreManager.highscores[mode].AddScore("LBJ", 1250, false );
            HighscoreManager.highscores[mode].AddScore("RWR", 1000, false );

            mode = PlayMode.BossBlend;
            HighscoreManager.highscores[mode].AddScore("ABE", 7500, false );
            HighscoreManager.highscores[mode].AddScore("WSH", 5000, false );
            HighscoreManager.highscores[mode].AddScore("HST", 4000, false );
            HighscoreManager.highscores[mode].AddScore("JQA", 3000, false );
            HighscoreManager.highscores[mode].AddScore("USG", 2500, false );
            HighscoreManager.highscores[mode].AddScore("TRJ", 2000, false );
            HighscoreManager.highscores[mode].AddScore("FDR", 1500, false );
            HighscoreManager.highscores[mode].AddScore("DDE", 1250, false );
            HighscoreManager.highscores[mode].AddScore("LBJ", 1000, false );
            HighscoreManager.highscores[mode].AddScore("RWR", 750, false );

            mode = PlayMode.AdventureMix;
            HighscoreManager.highscores[mode].AddScore("ABE", 100, false );
            HighscoreManager.highscores[mode].AddScore("WSH", 75, false );
            HighscoreManager.highscores[mode].AddScore("HST", 50, false );
            HighscoreManager.highscores[mode].AddScore("JQA", 40, false );
            HighscoreManager.highscores[mode].AddScore("USG", 30, false );
            HighscoreManager.highscores[mode].AddScore("TRJ", 25, false );
            HighscoreManager.highscores[mode].AddScore("FDR", 20, false );
            HighscoreManager.highscores[mode].AddScore("DDE", 18, false );
            HighscoreManager.highscores[mode].AddScore("LBJ", 15, false );
            HighscoreManager.highscores[mode].AddScore("RWR", 10, false );

            mode = PlayMode.DarkRoast;
            HighscoreManager.highscores[mode].AddScore("ABE", 10000, false );
            HighscoreManager.highscores[mode].AddScore("WSH", 7500, false );
            HighscoreManager.highscores[mode].AddScore("HST", 5000, false );
            HighscoreManager.highscores[mode].AddScore("JQA", 3000, false );
            HighscoreManager.highscores[mode].AddScore("USG", 2500, false );
            HighscoreManager.highscores[mode].AddScore("TRJ", 2000, false );
            HighscoreManager.highscores[mode].AddScore("FDR", 1500, false );
            HighscoreManager.highscores[mode].AddScore("DDE", 1000, false );
            HighscoreManager.highscores[mode].AddScore("LBJ", 750, false );
            HighscoreManager.highscores[mode].AddScore("RWR", 500, false );

            mode = PlayMode.SoulSuccor;
            HighscoreManager.highscores[mode].AddScore("ABE", 7500, false );
            HighscoreManager.highscores[mode].AddScore("WSH", 5000, false );
            HighscoreManager.highscores[mode].AddScore("HST", 4000, false );
            HighscoreManager.highscores[mode].AddScore("JQA", 3000, false );
            HighscoreManager.highscores[mode].AddScore("USG", 2500, false );
            HighscoreManager.highscores[mode].AddScore("TRJ", 2000, false );
            HighscoreManager.highscores[mode].AddScore("FDR", 1500, false );
            HighscoreManager.highscores[mode].AddScore("DDE", 1250, false );
            HighscoreManager.highscores[mode].AddScore("LBJ", 1000, false );
            HighscoreManager.highscores[mode].AddScore("RWR", 750, false );

            mode = PlayMode.MaximaMash;
            HighscoreManager.highscores[mode].AddScore("BMX", 10000, false );
            HighscoreManager.highscores[mode].AddScore("WSH", 7500, false );
            HighscoreManager.highscores[mode].AddScore("HST", 5000, false );
            HighscoreManager.highscores[mode].AddScore("JQA", 3000, false );
            HighscoreManager.highscores[mode].AddScore("USG", 2500, false );
            HighscoreManager.highscores[mode].AddScore("TRJ", 2000, false );
            HighscoreManager.highscores[mode].AddScore("FDR", 1500, false );
            HighscoreManager.highscores[mode].AddScore("DDE", 1000, false );
            HighscoreManager.highscores[mode].AddScore("LBJ", 750, false );
            HighscoreManager.highscores[mode].AddScore("RWR", 500, false );

            mode = PlayMode.RescueRelish;
            HighscoreManager.highscores[mode].AddScore("ABE", 10000, false );
            HighscoreManager.highscores[mode].AddScore("WSH", 7500, false );
            HighscoreManager.highscores[mode].AddScore("HST", 5000, false );
            HighscoreManager.highscores[mode].AddScore("JQA", 3000, false );
            HighscoreManager.highscores[mode].AddScore("USG", 2500, false );
            HighscoreManager.highscores[mode].AddScore("TRJ", 2000, false );
            HighscoreManager.highscores[mode].AddScore("FDR", 1500, false );
            HighscoreManager.highscores[mode].AddScore("DDE", 1000, false );
            HighscoreManager.highscores[mode].AddScore("LBJ", 750, false );
            HighscoreManager.highscores[mode].AddScore("RWR", 500, false );
        }

        /// <summary>
        /// Once hw_init has run, ActionRecipe with network set gives
        /// "/Documents/nActionRecipe.scr".
        /// </summary>
        public string GetFilename(PlayMode mode, bool network)
        {
            string filename = mode.ToString();
            filename += this.post_fix;
            if (network)
                filename = this.net_prefix + filename;

            filename = save_path + "/" + filename;

            return filename;
        }

        /// <summary>
        /// Only the local tables are loaded; network tables are refilled from the scoreboard
        /// interface.
        /// </summary>
        public void Load()
        {
            HighscoreManager.highscores[PlayMode.ActionRecipe].Load(GetFilename(PlayMode.ActionRecipe, false));
            HighscoreManager.highscores[PlayMode.AdventureMix].Load( GetFilename(PlayMode.AdventureMix, false) );
            HighscoreManager.highscores[PlayMode.BossBlend].Load(GetFilename(PlayMode.BossBlend, false));
            HighscoreManager.highscores[PlayMode.DarkRoast].Load(GetFilename(PlayMode.DarkRoast, false));
            HighscoreManager.highscores[PlayMode.WeakSauce].Load(GetFilename(PlayMode.WeakSauce, false));
            HighscoreManager.highscores[PlayMode.SoulSuccor].Load(GetFilename(PlayMode.SoulSuccor, false));
            HighscoreManager.highscores[PlayMode.MaximaMash].Load(GetFilename(PlayMode.MaximaMash, false));
            HighscoreManager.highscores[PlayMode.RescueRelish].Load(GetFilename(PlayMode.RescueRelish, false));
        }

        /// <summary>
        /// Saves the local tables and the network tables, each to its own file.
        /// </summary>
        public void Save()
        {
            HighscoreManager.highscores[PlayMode.ActionRecipe].Save(GetFilename(PlayMode.ActionRecipe, false));
            HighscoreManager.highscores[PlayMode.AdventureMix].Save( GetFilename(PlayMode.AdventureMix, false) );
            HighscoreManager.highscores[PlayMode.BossBlend].Save(GetFilename(PlayMode.BossBlend, false));
            HighscoreManager.highscores[PlayMode.DarkRoast].Save(GetFilename(PlayMode.DarkRoast, false));
            HighscoreManager.highscores[PlayMode.WeakSauce].Save(GetFilename(PlayMode.WeakSauce, false));
            HighscoreManager.highscores[PlayMode.SoulSuccor].Save(GetFilename(PlayMode.SoulSuccor, false));
            HighscoreManager.highscores[PlayMode.MaximaMash].Save(GetFilename(PlayMode.MaximaMash, false));
            HighscoreManager.highscores[PlayMode.RescueRelish].Save(GetFilename(PlayMode.RescueRelish, false));

            HighscoreManager.network_highscores[PlayMode.ActionRecipe].Save(GetFilename(PlayMode.ActionRecipe, true));
            HighscoreManager.network_highscores[PlayMode.AdventureMix].Save(GetFilename(PlayMode.AdventureMix, true));
            HighscoreManager.network_highscores[PlayMode.BossBlend].Save(GetFilename(PlayMode.BossBlend, true));
            HighscoreManager.network_highscores[PlayMode.DarkRoast].Save(GetFilename(PlayMode.DarkRoast, true));
            HighscoreManager.network_highscores[PlayMode.WeakSauce].Save(GetFilename(PlayMode.WeakSauce, true));
            HighscoreManager.network_highscores[PlayMode.SoulSuccor].Save(GetFilename(PlayMode.SoulSuccor, true));
            HighscoreManager.network_highscores[PlayMode.MaximaMash].Save(GetFilename(PlayMode.MaximaMash, true));
            HighscoreManager.network_highscores[PlayMode.RescueRelish].Save(GetFilename(PlayMode.RescueRelish, true));
        }

        /// <summary>
        /// If network is requested but the mode has no network table, the local table is saved
        /// instead.
        /// </summary>
        public void SaveHighscoreTable(PlayMode mode, bool network = false)
        {
            HighscoreTable this_table;

            if (network && HighscoreManager.network_highscores.TryGetValue(mode, out this_table))
            {
                this_table.Save( GetFilename( mode, true ) );
            }
            else
            { 
                if ( HighscoreManager.highscores.TryGetValue(mode, out this_table) )
                {
                    this_table.Save( GetFilename( mode, false ) );
                }
            }

        }

        public bool GetHighscoreTable(PlayMode mode, bool network, out HighscoreTable table )
        {
            bool found_table;
            if( network )
                found_table = HighscoreManager.network_highscores.TryGetValue(mode, out table);
            else
                found_table = HighscoreManager.highscores.TryGetValue(mode, out table);

            return found_table;
        }
        
        /// <summary>
        /// Scores of 0 or less and unknown modes give -1; otherwise the result follows
        /// HighscoreTable.CheckRank.
        /// </summary>
        public int CheckLocalRank(PlayMode mode, int score)
        {
            int rank=-1;
            HighscoreTable local_highscores=null;

            if (score > 0 && HighscoreManager.highscores.TryGetValue(mode, out local_highscores))
            {
                rank = local_highscores.CheckRank(score);
            }

            return rank;
        }

        /// <summary>
        /// The score is stored as a player entry. It returns -1 for an unknown mode or a score that
        /// does not make the table.
        /// </summary>
        public int AddScore( PlayMode mode, string name, int score )
        {
            int rank = -1;
            HighscoreTable local_highscores=null;

            if (HighscoreManager.highscores.TryGetValue(mode, out local_highscores))
            {
                rank = local_highscores.AddScore(name, score, true);
            }

            return rank;
        }

        /// <summary>
        /// Updates the local copy of the network table under the saved network id, then queues the
        /// score with the interface.
        /// </summary>
        public bool SubmitNetworkScore(PlayMode mode, int score)
        {
            bool success = false;
            HighscoreTable network_scoreboard = null;

            if (HighscoreManager.network_highscores.TryGetValue(mode, out network_scoreboard))
            {
                success = network_scoreboard.SetScoreByName( Game.save_data.network_id, score, false );

                // Sent whether or not the local table accepted the score; the return value
                // reflects only the local table.
                this.hw_submit_network_score(mode, score);
            }

            return success;
        }

        public void RefeshNetworkHighscoreTable( PlayMode mode )
        {
            hw_retrieve_network_scores(mode);
        }

        public bool CheckNetworkHighscoreTableRefeshing( PlayMode mode )
        {
            bool still_refreshing = false;

            hw_check_network_refresh(mode, ref still_refreshing);

            return still_refreshing;
        }

        public string GetNetworkHighscoreStatus( PlayMode mode )
        {
            string status = "";
            hw_get_network_status( mode, ref status );
            return status;
        }

        /// <summary>
        /// The mode is not used; the current clock time is returned.
        /// </summary>
        public DateTime GetNewtworkHighscoreLastUpdateTime( PlayMode mode )
        {
            DateTime the_time;

            the_time = DateTime.Now;
            return the_time;
        }


        /// <summary>
        /// Call each frame; time_delta is passed straight to hw_loop.
        /// </summary>
        public void Loop( uint time_delta )
        {
            hw_loop(time_delta);
        }

		public void Final()
		{
		}

        /// <summary>
        /// Always creates the interface, but starts its Init and worker thread only when network
        /// scoreboards are enabled.
        /// </summary>
        void hw_init()
        {
            psm_scoreboard_interface = new PSM_ScoreboardInterface();

            if (Game.conf.use_network_scoreboards)
            { 
                psm_scoreboard_interface.Init();
                this.psn_thread = new Thread(psm_scoreboard_interface.Go);
                this.psn_thread.Start();
            }

            this.save_path = "/Documents";

            // A refresh is requested for each listed mode even when the worker thread was not
            // started.
            foreach (PlayMode mode in HighscoreManager.modes)
            {
                psm_scoreboard_interface.RequestRefresh(mode);
            }

            initial_score_submit_done = false;
        }

        void hw_submit_network_score( PlayMode mode, int score )
        {
            psm_scoreboard_interface.UpdateScore			( mode,		score	);

        }

        /// <summary>
        /// Authenticates first when the interface is not yet authed, then requests the refresh.
        /// </summary>
        void hw_retrieve_network_scores( PlayMode mode )
        {
            if (!psm_scoreboard_interface.authed)
            {
                psm_scoreboard_interface.DoNetworkAuth();
            }

            psm_scoreboard_interface.RequestRefresh(mode);
        }

        void hw_check_network_refresh( PlayMode mode, ref bool still_refreshing )
        {
            still_refreshing = psm_scoreboard_interface.CheckRefreshing( mode );
        }

        /// <summary>
        /// Status checks run in priority order: no connection, a pending submit for this same mode,
        /// a refresh in progress, a stored error, and only then "Connected.".
        /// </summary>
        void hw_get_network_status( PlayMode mode, ref string status )
        {
            if (!psm_scoreboard_interface.connected)
            {
                status = "Network Unavailable.";
                return;
            }

            if (psm_scoreboard_interface.submit_pending &&
                 psm_scoreboard_interface.submit_mode == mode)
            {
                status = "Submitting score...";
                return;
            }

            if (psm_scoreboard_interface.CheckRefreshing(mode))
            {
                status = "Refreshing scores...";
                return;
            }

            if (!String.IsNullOrEmpty(psm_scoreboard_interface.error))
            {
                status = "Error: " + psm_scoreboard_interface.error;
                return;
            }

            status = "Connected.";
        }

        /// <summary>
        /// Network syncing runs only on the title screen and high score entry states. The one-time
        /// submit of personal bests is checked on every call.
        /// </summary>
        void hw_loop(uint time_delta)
        {
            if (Game.state == GameState.TitleScreen || Game.state == GameState.HighScoreEntry)
            {
                if (psm_scoreboard_interface.psn_userid != null && psm_scoreboard_interface.psn_userid.Length > 0)
                {
                    // Writes the save data only when the interface's user id differs from the
                    // stored one, so it is not saved every frame.
                    if (Game.save_data.network_id == null || (!Game.save_data.network_id.Equals(psm_scoreboard_interface.psn_userid)))
                    {
                        Game.save_data.network_id = psm_scoreboard_interface.psn_userid;
                        Game.save_data.Save();
                    }
                }

                foreach (PlayMode mode in HighscoreManager.modes)
                {
                    if (psm_scoreboard_interface.CheckScoreboardUpdateReady(mode))
                    {
                        // A finished scoreboard replaces the matching network table and is written
                        // to disk straight away.
                        psm_scoreboard_interface.PushScoreboard(mode, HighscoreManager.network_highscores[mode]);
                        SaveHighscoreTable(mode, true);
                    }
                }
            }

            int best_score;

            // Runs once after connection: every stored personal best is sent through
            // SubmitNetworkScore, and modes without a best are skipped.
            if ( (!initial_score_submit_done) && psm_scoreboard_interface.connected && psm_scoreboard_interface.psn_userid != null )
            {
                Engine.DebugConsoleWriteLine("Doing initial score submit");
                foreach ( PlayMode mode in HighscoreManager.modes )
                {
                    if( Game.save_data.pbests.TryGetValue( mode, out best_score ) )
                    {
                        SubmitNetworkScore(mode, best_score);
                    }
                }

                initial_score_submit_done = true;
            }
        }
    }

    /// <summary>
    /// A fixed 100-slot buffer of ranked scores for one scoreboard token, copied into a
    /// HighscoreTable by Push.
    /// </summary>
    public class PSM_Scoreboard
    {
        const int max_scores = 100;
        public string scoreboardToken;

        Highscore[] scores;
        /// <summary>
        /// One past the highest rank ever set; slots below it that were never set are still
        /// counted.
        /// </summary>
        int active_scores;

        public DateTime last_update;
        public DateTime last_push;

        public PSM_Scoreboard( string token )
        {
            scores = ArrayHelpers.InitializeArray<Highscore>(max_scores);
            last_update = DateTime.Now;
            last_push = last_update;
            active_scores =0;
            scoreboardToken = token;
        }

        /// <summary>
        /// Ranks 0 through 99 are accepted. Setting rank 4 on an empty board makes active_scores 5.
        /// </summary>
        public bool SetScore(int rank, string name, int score)
        {
            if (rank < 0 || rank > (max_scores - 1))
                return false;

            scores[rank].Set(name, score, true);
            if ((rank + 1) > active_scores)
                active_scores = rank + 1;

            return true;
        }


        /// <summary>
        /// Searches only the active slots and returns the first exact name match.
        /// </summary>
        public bool GetScore(string name, out int rank, out int score)
        {
            rank = -1;
            score = 0;

            for (int i = 0; i < active_scores; i++)
            {
                if (scores[i].name.Equals(name))
                {
                    rank = i;
                    score = scores[i].score;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the destination and re-adds each active score as a player entry. The destination
        /// re-sorts by score and applies its own max_entries, so its order can differ from the slot
        /// order here.
        /// </summary>
        public void Push( HighscoreTable dest )
        {
            dest.Clear();
            for (int i = 0; i < active_scores; i++)
            {
                dest.AddScore( scores[i].name, scores[i].score, true );
                Engine.DebugConsoleWrite("Pushed score " + scores[i].name + " " + scores[i].score.ToString()  );
            }
            last_push = DateTime.Now;
        }
    }

}
