/*
 * Which side something is on; Player is zero, so it is the default.
 */
namespace Zombiez
{
    enum TeamFlag
    {
        Player,
        Zombie
    }
}
