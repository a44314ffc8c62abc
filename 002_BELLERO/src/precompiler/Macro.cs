/*
 * Holds program-wide switches and names as public static fields on one class, so code reads them
 * as MACRO.NAME with no instance. The fields are neither const nor readonly, so their values can
 * be changed while the program runs. Most flags start false, including all four debug flags.
 */
using System;

namespace precompiler
{
    class MACRO
    {
        public static bool DEBUG = false;
        public static bool DEBUG_DONT_LOAD_SOUND = false;
        public static bool DEBUG_DONT_LOAD_SAVEGAME = false;
        public static bool DEBUG_CAMERA_TEST_STATE = false;

        public static bool ALLOW_EDIT_FORCE = false;
        
        public static bool TRIAL = false;

        public static bool USE_ENCRYPTED_SAVE = false;

        /// <summary>
        /// Of these three, LOAD_SOUND_ASYNC and USE_THREAD_FOR_SOUND_UPDATE start true and USE_RT
        /// starts false.
        /// </summary>
        public static bool LOAD_SOUND_ASYNC = true;
        public static bool USE_THREAD_FOR_SOUND_UPDATE = true;
        public static bool USE_RT = false;

        public static bool USE_FLIXEL_STUFF = false;

        public static bool USE_BF = false;
        public static String BF_NAME = "BTM.bf";

        public static String MAIN_AVENTURE_NAME = "Main";
        public static String MAIN_BONUS_CHAPTER_NAME = "Bonus01";

        public static bool USE_DISCLAMER = false;

        public static bool ACTIVATE_COMMUNITY = false;
        public static bool USE_COMMUNITY_SECTION = false;

        public static bool USE_LOGIN_AND_SLOT = true;

        public static bool CINEMATIC_EDITOR = false;
        public static bool ALLOW_SAVE_LEVEL_ON_DISK = false;

        public static bool ALLOW_MOUSE_PAUSE = true;

        public static bool USE_BLANK_GAME_API = true;
    }
}
