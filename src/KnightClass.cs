/*
 * Knight classes numbered explicitly from 0 to 3, so each maps one to one to its int value.
 */
namespace Zombiez
{
    enum KnightClass
    {
	    Crusader = 0,
	    Teuton = 1,
	    Samurai = 2,
	    Marine = 3
    }
}
