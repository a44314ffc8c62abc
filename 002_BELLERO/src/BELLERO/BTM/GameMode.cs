/*
 * Lists game modes; GameMode_Unknown is zero, so a default value reads as unknown.
 */
namespace BELLERO.BTM
{
    public enum GameMode
    {
        GameMode_Unknown = 0,
        GameMode_Main,
        GameMode_Bonus,
        GameMode_Tracks,
        GameMode_LocalLevelEditor,
        GameMode_OnlineContent,
    };
}
