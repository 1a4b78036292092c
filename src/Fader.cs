/*
 * Holds a fade level clamped to 0..1 that moves by speed on each Update; Full and Empty report its
 * ends and Draw returns early while it is empty.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Zombiez
{
    class Fader
    {
        public float speed;
        SpriteBatch spriteBatch;
        Texture2D white;
        float fade;

        public bool Full { get { return fade >= 1; } }
        public bool Empty { get { return fade <= 0; } }

        public Fader(GraphicsDevice device, Texture2D white)
        {
            speed = 0.0f;
            spriteBatch = new SpriteBatch(device);
            this.white = white;
            fade = 0;
        }

        public void Update(float dt)
        {
            // speed is added once per call, not scaled by dt; a negative speed fades out.
            fade = MathHelper.Clamp(fade + speed, 0, 1);
        }

        public void Draw()
        {
            if (Empty) return;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.End();
        }
    }
}
