/*
 * Draws a dimmed overlay with a centred "Press thy buttons to play!" prompt, plus an optional
 * message stacked above it. It owns its own SpriteBatch, and while message is null only the prompt
 * is shown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace Zombiez
{
    class LevelMenu
    {
        public String message;

        private SpriteBatch spriteBatch;
        private Texture2D white;
        private SpriteFont font;

        public LevelMenu(GraphicsDevice device, Texture2D white, SpriteFont font)
        {
            message = null;
            spriteBatch = new SpriteBatch(device);
            this.white = white;
            this.font = font;
        }

        public void Update(float dt)
        {

        }

        public void Draw()
        {
            Viewport viewport = spriteBatch.GraphicsDevice.Viewport;
            int width = viewport.Width;
            int height = spriteBatch.GraphicsDevice.Viewport.Height;

            // NonPremultiplied blending lets the alpha of 64 darken the scene by about a quarter;
            // the oversized rectangle covers any viewport.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(white,
                new Rectangle(-1000, -1000, 10000, 10000),
                new Color(0, 0, 0, 64));

            Vector2 textSize = font.MeasureString("Press thy buttons to play!");
            // The prompt is sized to a tenth of the viewport height: with a height of 720 and a
            // measured height of 36, the scale is 2.
            float fontScale = (height / (textSize.Y * 10));
            textSize *= fontScale;
            Vector2 textPos = new Vector2(0.5f * (width - textSize.X), 0.5f * (height - textSize.Y));

            if (message != null)
            {
                var msgSize = font.MeasureString(message);
                msgSize *= fontScale;
                Vector2 msgPos = new Vector2(0.5f * (width - msgSize.X), 0.5f * (height - msgSize.Y));
                // The message and the prompt each move 0.75 of the prompt height away from centre,
                // so the pair stays centred.
                msgPos.Y -= 0.75f * textSize.Y;
                textPos.Y += 0.75f * textSize.Y;

                spriteBatch.DrawString(font, message, msgPos, Color.White,
                    0, Vector2.Zero, fontScale, SpriteEffects.None, 0.5f);
            }

            spriteBatch.DrawString(font, "Press thy buttons to play!", textPos, Color.White,
                0, Vector2.Zero, fontScale, SpriteEffects.None, 0.5f);
            spriteBatch.End();
        }
    }
}
