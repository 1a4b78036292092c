/*
 * Draws text with a black drop shadow under it so it stays readable on busy backgrounds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Zombiez
{
    class TextFx
    {
        public static void DrawString(SpriteBatch spriteBatch, SpriteFont font, string str, Vector2 pos, Color color, float scale)
        {
            // The shadow sits 4 × scale pixels down and right and takes the text's alpha, so the
            // two fade together.
            spriteBatch.DrawString(font, str, pos + scale * new Vector2(4),
            new Color(Color.Black, color.A), 0, Vector2.Zero, scale, SpriteEffects.None, 0.51f);

            spriteBatch.DrawString(font, str, pos, color,
                0, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
        }
    }
}
