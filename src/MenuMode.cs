/*
 * The screen the game is showing; Main has value zero, so it is the default.
 */
namespace Zombiez
{
    enum MenuMode
    {
        Main,
        Game,
        Credits,
        Pause,
        Score
    }
}
