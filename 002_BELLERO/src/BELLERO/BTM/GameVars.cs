/*
 * Holds game settings and runtime flags as static fields, so every caller reads and writes one
 * shared copy. Each field is exposed either as a same-named method pair (no argument reads, one
 * argument writes) or as a static property. Most members only pass values through. The logic sits
 * in three places: GameCommunityMode derives a flag from the stored mode, TileStep keeps its
 * reciprocal in step, and three player progression values can be copied aside, changed, cleared by
 * ResetPlayerGameVars and brought back by RestorePlayerProperties.
 */
using Microsoft.Xna.Framework;

namespace BELLERO.BTM
{
    /// <summary>
    /// Not declared static, and its fields are protected, so a derived class can reach the backing
    /// fields directly instead of going through the accessors.
    /// </summary>
    public class GameVars
    {
        protected static bool _ChocolatePinkStick = false;
        protected static float _ChocolateDestroyDelay = 0.1f;

        protected static bool _ChocolateBlockCanDoLines = true;
        protected static bool _ChocolateBlockCanBeCollected = true;

		protected static bool _CanGoCameraMode = true;

        /// <summary>
        /// Starts null, so the getter returns null until a setter call stores a name.
        /// </summary>
        protected static string _NextCommunityAutoplayLevelName = null;

        protected static bool _LastCommunityPlayedLevelBTMChestFound = false;
        protected static int _LastCommunityPlayedLevelParValue = 0;

        /// <summary>
        /// The enum is reached through its namespace because, inside this class, the bare name
        /// GameMode would resolve to the methods below rather than to the type.
        /// </summary>
        protected static GameMode _GameMode = BELLERO.BTM.GameMode.GameMode_Unknown;
        /// <summary>
        /// Reading and writing use overloads of one name: with no argument the method returns the
        /// field, and with an argument it replaces the field without any check.
        /// </summary>
        public static bool ChocolatePinkStick()
        {
            return _ChocolatePinkStick;
        }

        public static void ChocolatePinkStick(bool value)
        {
            _ChocolatePinkStick = value;
        }

        public static float ChocolateDestroyDelay()
        {
            return _ChocolateDestroyDelay;
        }

        public static void ChocolateDestroyDelay(float value)
        {
            _ChocolateDestroyDelay = value;
        }

        public static bool ChocolateBlockCanDoLines()
        {
            return _ChocolateBlockCanDoLines;
        }

        public static void ChocolateBlockCanDoLines(bool value)
        {
            _ChocolateBlockCanDoLines = value;
        }

        public static bool ChocolateBlockCanBeCollected()
        {
            return _ChocolateBlockCanBeCollected;
        }

        public static void ChocolateBlockCanBeCollected(bool value)
        {
            _ChocolateBlockCanBeCollected = value;
        }


		public static bool CanGoCameraMode()
		{
			return _CanGoCameraMode;
		}
		
		public static void CanGoCameraMode(bool value)
		{
			_CanGoCameraMode = value;
		}

        public static string NextCommunityAutoplayLevelName()
        {
            return _NextCommunityAutoplayLevelName;
        }

        public static void NextCommunityAutoplayLevelName(string value)
        {
            _NextCommunityAutoplayLevelName = value;
        }

        public static bool LastCommunityPlayedLevelBTMChestFound()
        {
            return _LastCommunityPlayedLevelBTMChestFound;
        }

        public static void LastCommunityPlayedLevelBTMChestFound(bool value)
        {
            _LastCommunityPlayedLevelBTMChestFound = value;
        }

        public static int LastCommunityPlayedLevelParValue()
        {
            return _LastCommunityPlayedLevelParValue;
        }

        public static void LastCommunityPlayedLevelParValue(int value)
        {
            _LastCommunityPlayedLevelParValue = value;
        }


        public static GameMode GameMode()
        {
            return _GameMode;
        }

        public static void GameMode(GameMode value)
        {
            _GameMode = value;
        }

        /// <summary>
        /// Derived on each call from the stored mode. It is true only for GameMode_LocalLevelEditor
        /// or GameMode_OnlineContent, so it is false under the default GameMode_Unknown and under
        /// every other mode.
        /// </summary>
        public static bool GameCommunityMode()
        {
            return (_GameMode == BELLERO.BTM.GameMode.GameMode_LocalLevelEditor || _GameMode == BELLERO.BTM.GameMode.GameMode_OnlineContent);
        }

        /// <summary>
        /// Both level-edit strings start null and are stored as given, null included.
        /// </summary>
        protected static string _LastLevelFakeEdit = null;
        public static string LastLevelFakeEdit
        {
            get { return _LastLevelFakeEdit; }
            set { _LastLevelFakeEdit = value; }
        }

        protected static string _LastLevelFakeEditContent = null;
        public static string LastLevelFakeEditContent
        {
            get { return _LastLevelFakeEditContent; }
            set { _LastLevelFakeEditContent = value; }
        }

        protected static bool _UserEditAllowed = false;

        public static bool UserEditAllowed
        {
            get { return _UserEditAllowed; }
            set { _UserEditAllowed = value; }
        }

        /// <summary>
        /// An int, not a bool; it starts at 0 and ResetPlayerGameVars sets it back to 0.
        /// </summary>
        protected static int _CheatedSave = 0;
        public static int CheatedSave
        {
            get { return _CheatedSave; }
            set { _CheatedSave = value; }
        }

        protected static bool _CheatCanFly = false;
        public static bool CheatCanFly
        {
            get { return _CheatCanFly; }
            set { _CheatCanFly = value; }
        }

        protected static bool _CheatCanSelectLockedContent = false;
        public static bool CheatCanSelectLockedContent
        {
            get { return _CheatCanSelectLockedContent; }
            set { _CheatCanSelectLockedContent = value; }
        }

        /// <summary>
        /// Clears the cheat flags and the three live progression values, restoring the same
        /// defaults their fields start with. It leaves CheatCanSelectLockedContent, the backup
        /// copies and the backup-done flag alone, so a RestorePlayerProperties after a pending
        /// backup brings back the values from before this reset.
        /// </summary>
        public static void ResetPlayerGameVars()
        {
            CheatedSave = 0;
            CheatCanFly = false;
            PlayerCanDoPuzzle = 0;
            PlayerCanDoLines = 0;
            MaxDrillableMatId = -1;
        }

        /// <summary>
        /// Settable at run time, so the shown default holds only until a setter call replaces it.
        /// </summary>
        protected static string _GameVersion = "1.2.0.0";
        public static string GameVersion
        {
            get { return _GameVersion; }
            set { _GameVersion = value; }
        }

        protected static int _GameLoadSaveVersion = 1;
        public static int GameLoadSaveVersion
        {
            get { return _GameLoadSaveVersion; }
            set { _GameLoadSaveVersion = value; }
        }


        /// <summary>
        /// There is no setter, so this stays 2. GameLoadSaveVersion starts at 1 and can be changed.
        /// </summary>
        protected static int _GameSaveVersion = 2;
        public static int GameSaveVersion
        {
            get { return _GameSaveVersion; }
        }

        /// <summary>
        /// Changed only by the one-argument AvoidSavePlayerProperties, which ignores calls that
        /// repeat the current value.
        /// </summary>
        private static bool m_bAvoidSavePlayerProperties = false;

        /// <summary>
        /// These snapshot fields have no initializer, so they read 0 until the flag is first
        /// switched on. That includes the drillable id, whose live default is -1.
        /// </summary>
        protected static int _PlayerCanDoLinesToSave;
        protected static int _PlayerCanDoPuzzleToSave;
        protected static int _MaxDrillableMatIdToSave;

        /// <summary>
        /// Acts only when the value changes. Switching on takes a backup and fills the ToSave
        /// snapshots. Switching off only clears the flag: the live values are not restored, and the
        /// snapshots keep their last contents. Example: with PlayerCanDoLines at 3, calling true
        /// stores 3 in both the backup and the snapshot. Calling true again does nothing.
        /// </summary>
        public static void AvoidSavePlayerProperties(bool value)
        {
            if (m_bAvoidSavePlayerProperties != value)
            {
                m_bAvoidSavePlayerProperties = value;
                if (value)
                {
                    // The backup is skipped if one is already pending, but the snapshots below
                    // always take the current live values. The two can therefore differ when a
                    // backup from an earlier call is still held.
                    BackUpPlayerProperties();
                    _PlayerCanDoLinesToSave = PlayerCanDoLines;
                    _PlayerCanDoPuzzleToSave = PlayerCanDoPuzzle;
                    _MaxDrillableMatIdToSave = MaxDrillableMatId;
                }
            }
        }

        public static int PlayerCanDoLinesToSave()
        {
            return _PlayerCanDoLinesToSave;
        }
        
        public static int PlayerCanDoPuzzleToSave()
        {
            return _PlayerCanDoPuzzleToSave;
        }
        
        public static int MaxDrillableMatIdToSave()
        {
            return _MaxDrillableMatIdToSave;
        }

        public static bool AvoidSavePlayerProperties()
        {
            return m_bAvoidSavePlayerProperties;
        }


        /// <summary>
        /// Set by BackUpPlayerProperties and cleared by RestorePlayerProperties, so at most one
        /// backup is pending at a time.
        /// </summary>
        private static bool m_bBackupDone = false;
		
		public static void BackUpPlayerProperties()
		{
			if (m_bBackupDone == false)
			{
				PlayerCanDoLinesBackUp(PlayerCanDoLines);
				PlayerCanDoPuzzleBackup(PlayerCanDoPuzzle);
				MaxDrillableMatIdBackup(MaxDrillableMatId);
				m_bBackupDone = true;
			}
		}

        /// <summary>
        /// Does nothing unless a backup is pending. The flag is cleared before the values are
        /// copied back, so a second call is a no-op and the next BackUpPlayerProperties takes a
        /// fresh copy.
        /// </summary>
        public static void RestorePlayerProperties()
        {
            if (m_bBackupDone == true)
            {
                m_bBackupDone = false;
                PlayerCanDoLines = PlayerCanDoLinesBackUp();
                PlayerCanDoPuzzle = PlayerCanDoPuzzleBackup();
                MaxDrillableMatId = MaxDrillableMatIdBackup();
            }
        }
        #region player runtime properties

        /// <summary>
        /// Backup fields are written by BackUpPlayerProperties and read by RestorePlayerProperties;
        /// the public pair lets callers set them directly too.
        /// </summary>
        protected static int _PlayerCanDoPuzzleBackup = 0;
        public static int PlayerCanDoPuzzleBackup()
        {
            return _PlayerCanDoPuzzleBackup;
        }

        public static void PlayerCanDoPuzzleBackup(int value)
        {
            _PlayerCanDoPuzzleBackup = value;
        }

        public static int PlayerCanDoPuzzle
        {
            get { return _PlayerCanDoPuzzle; }
            set { _PlayerCanDoPuzzle = value; }
        }

        protected static int _PlayerCanDoPuzzle = 0;
        protected static int _PlayerCanDoLinesBackUp = 0;
        public static int PlayerCanDoLinesBackUp()
        {
            return _PlayerCanDoLinesBackUp;
        }

        public static void PlayerCanDoLinesBackUp(int value)
        {
            _PlayerCanDoLinesBackUp = value;
        }

        public static int PlayerCanDoLines
        {
            get { return _PlayerCanDoLines; }
            set { _PlayerCanDoLines = value; }
        }

        protected static int _PlayerCanDoLines = 0;
        /// <summary>
        /// Starts at -1, the same default as the live value and the value ResetPlayerGameVars
        /// writes.
        /// </summary>
        protected static int _MaxDrillableMatIdBackup = -1;

        public static int MaxDrillableMatIdBackup()
        {
            return _MaxDrillableMatIdBackup;
        }

        public static void MaxDrillableMatIdBackup(int value)
        {
            _MaxDrillableMatIdBackup = value;
        }

        public static int MaxDrillableMatId
        {
            get { return _MaxDrillableMatId; }
            set { _MaxDrillableMatId = value; }
        }

        protected static int _MaxDrillableMatId = -1;
        #endregion


        #region Perfect
        /// <summary>
        /// Zero until set; the getter hands back a copy of the struct, so changing the returned
        /// value does not change the stored one.
        /// </summary>
        protected static Vector2 _BlueScanShakeAmplitudeDuration = Vector2.Zero;
        protected static float _GreenScanSpeed = 1f;

        protected static Vector4 _CameraBoundMarginsTBLR = Vector4.Zero;

        /// <summary>
        /// The working offset and the init offset are separate fields. Vector2 is a struct, so
        /// assigning one to the other copies it, and later changes to one leave the other as it
        /// was.
        /// </summary>
        protected static Vector2 _CameraPercOffsetXY = new Vector2(0, 0);
        protected static Vector2 _CameraPercOffsetXYinit = new Vector2(0, 0);

        protected static bool _UseHudAroundCursor = true;
        /// <summary>
        /// Defaults are 0.55 on X and 0.9 on Y.
        /// </summary>
        protected static Vector2 _HudAroundCursorDistFactorXY = new Vector2(0.55f, 0.9f);

        protected static Color _PuzzleModeColorAroundCursorGrid = Color.White;
        protected static Color _PuzzleModeColorFullscreenGrid = Color.White;

        /// <summary>
        /// The three-int XNA Color constructor sets alpha to 255, so both colours are fully opaque.
        /// </summary>
        protected static Color _PuzzleColorStain = new Color(15, 250, 15);
        protected static Color _PuzzleColorLine = new Color(34, 159, 255);

        protected static bool _UseHologramZone = true;

        protected static int _TileStep = 64;
        /// <summary>
        /// Static initializers run in textual order, and _TileStep is declared first, so this
        /// starts at 1/64 = 0.015625.
        /// </summary>
        protected static float _OneOverTileStep = 1f / _TileStep;

        protected static float _LineBlinkingTime = 1f;
        /// <summary>
        /// Default settings: a tick of 5, 1 second for blinking and shaking, and 4 blocs per piece.
        /// </summary>
        protected static int _BlocManagerTick = 5;
        protected static float _TimeShakingBeforeFalling = 1f;
        protected static int _BlocCountToFormPiece = 4;
        protected static string _LevelSequence = "";

        protected static int _NumSecondBeforeTntExplode = 3;

        public static Vector2 BlueScanShakeAmplitudeDuration
        {
            get { return _BlueScanShakeAmplitudeDuration; }
            set { _BlueScanShakeAmplitudeDuration = value; }
        }

        public static float GreenScanSpeed
        {
            get { return _GreenScanSpeed; }
            set { _GreenScanSpeed = value; }
        }

        public static Vector4 CameraBoundMarginsTBLR
        {
            get { return _CameraBoundMarginsTBLR; }
            set { _CameraBoundMarginsTBLR = value; }
        }

        public static Vector2 CameraPercOffsetXY
        {
            get { return _CameraPercOffsetXY; }
            set { _CameraPercOffsetXY = value; }
        }

        public static Vector2 CameraPercOffsetXYinit
        {
            get { return _CameraPercOffsetXYinit; }
            set { _CameraPercOffsetXYinit = value; }
        }

        public static bool UseHudAroundCursor
        {
            get { return _UseHudAroundCursor; }
            set { _UseHudAroundCursor = value; }
        }

        public static Vector2 HudAroundCursorDistFactorXY
        {
            get { return _HudAroundCursorDistFactorXY; }
            set { _HudAroundCursorDistFactorXY = value; }
        }

        public static Color PuzzleModeColorAroundCursorGrid
        {
            get { return _PuzzleModeColorAroundCursorGrid; }
            set { _PuzzleModeColorAroundCursorGrid = value; }
        }

        public static Color PuzzleModeColorFullscreenGrid
        {
            get { return _PuzzleModeColorFullscreenGrid; }
            set { _PuzzleModeColorFullscreenGrid = value; }
        }

        public static Color PuzzleColorStain
        {
            get { return _PuzzleColorStain; }
            set { _PuzzleColorStain = value; }
        }

        public static Color PuzzleColorLine
        {
            get { return _PuzzleColorLine; }
            set { _PuzzleColorLine = value; }
        }

        public static bool UseHologramZone
        {
            get { return _UseHologramZone; }
            set { _UseHologramZone = value; }
        }

        /// <summary>
        /// Setting the step also recomputes the reciprocal, keeping OneOverTileStep consistent: 32
        /// gives 0.03125. Because the division is in float, a step of 0 gives positive infinity
        /// rather than throwing.
        /// </summary>
        public static int TileStep
        {
            get { return _TileStep; }
            set 
            { 
                _TileStep = value;
                _OneOverTileStep = 1f / _TileStep;
            }
        }
        /// <summary>
        /// Read-only; it changes only through the TileStep setter or the static initializer.
        /// </summary>
        public static float OneOverTileStep
        {
            get { return _OneOverTileStep; }
        }
        /// <summary>
        /// Turns a colour byte into a 0..1 alpha.
        /// </summary>
        public const float OneOver255 = 1f / 255f;

        public static float LineBlinkingTime
        {
            get { return _LineBlinkingTime; }
            set { _LineBlinkingTime = value; }
        }

        public static int BlocManagerTick
        {
            // Stored as an int and returned as stored; no range is enforced.
            get { return _BlocManagerTick; }
            set { _BlocManagerTick = value; }
        }

        public static float TimeShakingBeforeFalling
        {
            get { return _TimeShakingBeforeFalling; }
            set { _TimeShakingBeforeFalling = value; }
        }

        public static int BlocCountToFormPiece
        {
            get { return _BlocCountToFormPiece; }
            set { _BlocCountToFormPiece = value; }
        }


        public static string LevelSequence
        {
            get { return _LevelSequence; }
            set { _LevelSequence = value; }
        }

        public static int NumSecondBeforeTntExplode
        {
            get { return _NumSecondBeforeTntExplode; }
            set { _NumSecondBeforeTntExplode = value; }
        }

        #endregion

        public static int HologramBlocWidth
        {
            get { return _BlocManagerTick; }
        }

        /// <summary>
        /// Starts at 4 and is stored and set independently of every other field.
        /// </summary>
        protected static int _HologramBlocHeight = 4;
        public static int HologramBlocHeight
        {
            get { return _HologramBlocHeight; }
            set { _HologramBlocHeight = value; }
        }

    }
}
