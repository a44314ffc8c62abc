/*
 * Declares an empty class with only a no-argument constructor.
 */
namespace BELLERO.UI
{
    class GameMenu
    {
        public GameMenu()
        {

        }

    }
}
