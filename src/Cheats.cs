/*
 * Holds one compile-time cheat switch; being const, its false value is built into any code that
 * reads it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Zombiez
{
    class Cheats
    {
        public const bool Enabled = false;
    }
}
