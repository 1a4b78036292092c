using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez
{
    /// <summary>
    /// The studio logo at start-up: the two nut halves slide together over a plain background,
    /// the blot spreads behind them, then all fades out. Done is true once kDuration has passed.
    /// </summary>
    class PistachioLogo
    {
        const float kSlideTime = 1.0f;
        const float kBlotTime = 0.5f;
        const float kFadeTime = 0.75f;
        const float kDuration = 3.0f;

        SpriteBatch spriteBatch;
        Texture2D white;
        Texture2D leftNut;
        Texture2D rightNut;
        Texture2D blot;
        float time;

        public bool Done { get { return time >= kDuration; } }

        public PistachioLogo(GraphicsDevice device, Texture2D white, Texture2D leftNut, Texture2D rightNut, Texture2D blot)
        {
            spriteBatch = new SpriteBatch(device);
            this.white = white;
            this.leftNut = leftNut;
            this.rightNut = rightNut;
            this.blot = blot;
            time = 0;
        }

        public void Update(float dt, SoundBank soundBank)
        {
            time += dt;
        }

        public void Draw()
        {
            Viewport viewport = spriteBatch.GraphicsDevice.Viewport;
            // Each half is a quarter of the screen height square, and the blot twice that.
            int size = viewport.Height / 4;
            Point centre = new Point(viewport.Width / 2, viewport.Height / 2);

            float slide = MathHelper.SmoothStep(1, 0, MathHelper.Clamp(time / kSlideTime, 0, 1));
            float spread = MathHelper.Clamp((time - kSlideTime) / kBlotTime, 0, 1);
            float fade = MathHelper.Clamp((kDuration - time) / kFadeTime, 0, 1);
            int offset = (int)(slide * viewport.Width / 2);
            int blotSize = (int)(spread * 2 * size);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(white, new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(0.95f, 0.93f, 0.85f) * fade);
            spriteBatch.Draw(blot, new Rectangle(centre.X - blotSize / 2, centre.Y - blotSize / 2, blotSize, blotSize), new Color(Color.White, spread * fade));
            spriteBatch.Draw(leftNut, new Rectangle(centre.X - size - offset, centre.Y - size / 2, size, size), new Color(Color.White, fade));
            spriteBatch.Draw(rightNut, new Rectangle(centre.X + offset, centre.Y - size / 2, size, size), new Color(Color.White, fade));
            spriteBatch.End();
        }
    }
}
