namespace GamePlay
{
    public static class Constants
    {
        // milliseconds in one update at 60 updates a second
        public const uint ticks_per_update = 16;
    }

    /// <summary>
    /// Bit flags, so channels combine with | and test with &amp;.
    /// </summary>
    public enum GameSoundChannels : uint
    {
        WeaponSFX = 1,
        CoinSFX = 1 << 1,
        QuestPointSFX = 1 << 2,
        FanfareSFX = 1 << 3,
        DoorSFX = 1 << 4,
        PickUpSFX = 1 << 5,
        SpellSFX = 1 << 6,
        PlayerSFX = WeaponSFX | CoinSFX | QuestPointSFX | FanfareSFX | DoorSFX | PickUpSFX | SpellSFX,
        
        MonsterSounds = 1 << 7,
        MonsterGrunts = 1 << 8,
        MonsterSFX = MonsterSounds | MonsterGrunts,

        MenuSFX1 = 1 << 9,
        MenuSFX2 = 1 << 10,
        MenuSFX = MenuSFX1 | MenuSFX2,

        /// <summary>
        /// SpecialEffects and Explosions share one mask covering bits 21 to 29, so the two cannot
        /// be told apart.
        /// </summary>
        SpecialEffects = 0x3FE00000,
        Explosions = 0x3FE00000,
        SFXChannels = PlayerSFX | MonsterSFX | MenuSFX | Explosions,


        /// <summary>
        /// Music uses bits 15 to 19, above the menu bits and clear of the SFX masks.
        /// </summary>
        MusicLevel1 = 1 << 15,
        MusicLevel2 = 1 << 16,
        MusicLevel3 = 1 << 17,
        MusicLevel4 = 1 << 18,
        MusicLevel5 = 1 << 19,
        MusicChannels = MusicLevel1 | MusicLevel2 | MusicLevel3 | MusicLevel4 | MusicLevel5,

        Commentary1 = 1 << 20
    }

    /// <summary>
    /// These numeric values may be stored or loaded by number; renumbering would remap existing
    /// data.
    /// </summary>
    public enum PlayMode
    {
        WeakSauce = 0,
        ActionRecipe = 1,
        AdventureMix = 2,
        RescueRelish = 3,
        DarkRoast = 4,
        SoulSuccor = 5,
        BossBlend = 6,
        MaximaMash = 7,
        Practice = 8
    }
    //------------------------------------------------------
    // Game State codes control game flow during gameplay. This change occurs sparingly, 
    // but plays a part in synchronization of updates in the  main loop for game play.
    // Not to be confused with the game object update STATES.
    public enum GameState
    {
        // This is the intro state. Title animations are updated & rendered.
        TitleScreen = 0,
        // This is the game play state. Enemy monsters are updated & rendered.
        PlayingGame = 1,
        // This is the high score entry state.
        HighScoreEntry = 2,
        QuitingGame = 3,
        // When Death's FIREBALL is rendered this allows the Blast to 
        // expand in radius across the map before GameOver
        GameOver = 4,
        // Give credits.
        Credits = 5
    };

    public enum LevelType
    {
        Dungeon = 0,    // First couple levels
        Dragon = 1,     // The dragons are the first boss
        Snake = 2,      // The snake chamber would be the 3rd
        Wizard = 3,      // The wizard should be the 4th boss (but only after all the 
                        // SKELLETONS have been unlocked)
        PumpkinHead = 4, // the PUMPKIN boss floor.
        BlueDragon = 5, // the Blue Dragon Boss.
        StoneGiant = 6  // The Stone Giant Boss Level.
    };

    public enum PowerUpType
    {
        None = 0,
        Knife = 1,
        Sheild = 2,
        Torch = 3,
        Fireball = 4,
        Lightning = 5,
        Teleport = 6,
        Pbomb = 7,
        Axe = 8,
        MagicSheild = 9,
        SuperLight = 10,
        MagicBlast = 11,
        MagicBall = 12,
        IceBlast = 13,
        EspSpell = 14,
        FreezeTimeSpell = 15,
        Armour = 16
    };

    ///---------------------------------------------
    // PlayerState is the player action mode state during gameplay.
    // These values have nothing to do with the generic game STATE codes:
    //      GameState (PLAYING-GAME, TITLE-SCREEN...)
    public enum PlayerState
    {
        Walking = 0,
        Dying = 1,      // A player in TORMENT is DYING, but not yet DEAD.
        Dead = 2,
        Sheilding = 3,       // Player is immune to attacks.
        SuperLighting = 4
    };

    public enum PracticeMonsters
    {
        None = 0,
        Few = 1,
        Normal = 2,
        More = 3
    }

    public enum PracticeLights
    {
        Bright = 0,
        Dim = 1,
        Dark = 2,
        Off = 3
    }
} 
