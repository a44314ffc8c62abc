/*
 * Implements GameAPI with no platform behind it, so every call either succeeds or does nothing.
 * Lifecycle, stats and achievement queries report true, so callers proceed as if the platform
 * worked and every achievement is unlocked. The user ID, cloud space, file sizes and timestamps
 * are zero. Cloud file operations report failure.
 */
using System;

namespace BELLERO.API
{
    class BlankGameAPI : GameAPI
    {
        public void Build()
        {

        }

        public bool Init()
        {
            return true;
        }

        public void ShutDown()
        {
            
        }

        public void SetOverlayNotificationPosition(GameAPIOverlayPosition position)
        {
        }

        public long GetUserID()
        {
            return 0;
        }

        public String GetUserName()
        {
            return "John Doe";
        }
        
        public bool RequestCurrentStats()
        {
            return true;
        }

        public void SetAchievement(string _ID)
        {
            
        }


        public void AlwaysUpdateFrame()
        {
           

        }

        public void UpdateFrame()
        {

        }

        public void RenderFrame()
        {

        }

        /// <summary>
        /// Reports every ID as achieved, including unknown or null IDs.
        /// </summary>
        public bool IsAchievementAchevied(string _ID)
        {
            return true;
        }

        public void ResetAllStats(bool _bEraseAchievementToo)
        {
 
        }

        public int GetCloudAvailableSpace()
        {
            return 0;

        }
        public int GetCloudTotalSpace()
        {
            return 0;

        }

        public void SetCloudEnabled(bool value) { }
        public bool CloudFileExists(String _filename) { return false; }
        public bool CloudFileDelete(String _filename) { return false; }

        public long CloudFileTimestamp(String _filename) { return 0; }

        public int CloudFileSize(String _filename) { return 0; }


        public bool CloudFileWrite(String _filename, byte[] data) { return false; }
        /// <summary>
        /// Returns null, not an empty array, for every file name.
        /// </summary>
        public byte[] CloudFileRead(String _filename) { return null; }

        public bool CorrectlyInitialized()
        {
            return true;
        }
    }
}
