/*
 * Lightens a colour toward white by half the pain amount: pain 1 gives a 50% blend with white, and
 * pain 0 leaves the colour unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez
{
    class Pain
    {
        public static Color Tint(Color col, float pain)
        {
            return Color.Lerp(col, Color.White, 0.5f * pain);
        }
    }
}
