/*
 * Single-bit flags that can be combined into masks; kAll sets the low eight bits.
 */
namespace Zombiez
{
    enum BodyType
    {
        kKnight = 1 << 0,
        kZombie = 1 << 1,
        kCrypt = 1 << 2,
        kDamage = 1 << 3,
        kAll = 0xff
    }
}
