/*
 * Declares the platform service contract the game talks to: initialization and shutdown, user
 * identity, stats and achievements, per-frame update and render hooks, and a small cloud file
 * store addressed by filename. eGameAPI names the back ends, starting with BlankGameAPI at zero.
 */
using System;

namespace BELLERO.API
{
    enum eGameAPI
    {
        BlankGameAPI = 0,
        SteamGameAPI,
        X360GameAPI,
    };


    /// <summary>
    /// Overlay corners in declaration order, with top-left at zero.
    /// </summary>
    public enum GameAPIOverlayPosition
    {
        PositionTopLeft = 0,
        PositionTopRight,
        PositionBottomLeft,
        PositionBottomRight
    };

    interface GameAPI
    {
        bool CorrectlyInitialized();
        void Build();
        bool Init();

        void ShutDown();
        void SetOverlayNotificationPosition(GameAPIOverlayPosition position);
        long GetUserID();
        String GetUserName();

        bool RequestCurrentStats();
        void SetAchievement(string _ID);

        bool IsAchievementAchevied(string _ID);


        void UpdateFrame();
        void AlwaysUpdateFrame();

        void RenderFrame();
        void ResetAllStats(bool _bEraseAchievementToo);

        void SetCloudEnabled(bool value);
        int GetCloudAvailableSpace();
        int GetCloudTotalSpace();


        bool CloudFileExists(String _filename);
        bool CloudFileDelete(String _filename);

        long CloudFileTimestamp(String _filename);

        int CloudFileSize(String _filename);


        bool CloudFileWrite(String _filename, byte[] data);

        byte[] CloudFileRead(String _filename);


    }
}
