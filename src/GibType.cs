/*
 * Kinds of gib shape; Rect is the only member and has value zero.
 */
namespace Zombiez
{
    enum GibType
    {
        Rect
    }
}
