/*
 * Stores per-area music as track-name records keyed by an int. Each record holds three
 * fixed-length arrays and one boss track. Initialization adds nothing beyond the base asset.
 */
using System.Collections.Generic;

using aldeTor;

using GamePlay;

namespace aldeTor.Assets
{
    public class GameLevelMusic
    {
        public string[] baseline_tracks;
        public string[] frill_tracks;
        public string[] suspense_tracks;
        public string boss_track;

        /// <summary>
        /// Arrays get fixed lengths of 2, 5 and 2, but their entries start null, as does
        /// boss_track.
        /// </summary>
        public GameLevelMusic() 
        {
            baseline_tracks = new string[2];
            frill_tracks = new string[5];
            suspense_tracks = new string[2];
        }
    }

    public class GameMusicAsset : Asset
    {
        public Dictionary<int, GameLevelMusic> area_music;

        public GameMusicAsset()
            : base()
        {
            area_music = new Dictionary<int, GameLevelMusic>();
        }

        public override bool Initialize()
        {
            return base.Initialize();
        }
    }
}
