/*
 * Animates a red ring that expands from pos and thins out. Each Update grows the ring radius by
 * three times the radius value per second and shrinks its width, which starts at 10, by a quarter
 * of that value per second. Update clears alive once the width goes negative. Direction, velocity,
 * damage and the blood and fatal flags are only stored here and exposed through properties.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Zombiez
{
    class Explosion
    {
        Vector2 pos;
        Vector2 dir;
        float velocity;
        float radius;
        float ringRad;
        float ringWidth;
        float damage;
        bool alive;
        bool blood;
        bool fatal;

        public Explosion(Vector2 pos, float radius, float damage)
        {
            this.pos = pos;
            this.radius = radius;
            this.damage = damage;
            this.ringWidth = 10.0f;
            // Both constructors leave alive false, and Update never sets it, so the owner must set
            // Alive to start the effect.
            this.alive = false;
        }

        public Explosion(Vector2 pos, float radius, float damage, float velocity, Vector2 dir, bool blood, bool fatal)
        {
            this.pos = pos;
            this.dir = dir;
            this.radius = radius;
            this.damage = damage;
            this.velocity = velocity;
            this.ringWidth = 10.0f;
            this.alive = false;
            this.blood = blood;
            this.fatal = fatal;
        }

        public Vector2 Pos
        {
            get { return this.pos; }
            set { this.pos = value; }
        }

        public Vector2 Dir
        {
            get { return this.dir; }
            set { this.dir = value; }
        }

        /// <summary>
        /// This is the constructor radius. It sets the growth and fade rates, and the drawn ring is
        /// not clamped to it.
        /// </summary>
        public float RadiusMax
        {
            get { return this.radius; }
            set { this.radius = value; }
        }

        /// <summary>
        /// The current ring radius, which starts at 0 and grows in Update.
        /// </summary>
        public float Radius
        {
            get { return this.ringRad; }
            set { this.ringRad = value; }
        }

        public float Width
        {
            get { return this.ringWidth; }
            set { this.ringWidth = value; }
        }

        public float Damage
        {
            get { return this.damage; }
            set { this.damage = value; }
        }

        public float Velocity
        {
            get { return this.velocity; }
            set { this.velocity = value; }
        }

        public bool Alive
        {
            get { return this.alive; }
            set { this.alive = value; }
        }

        public bool Blood
        {
            get { return this.blood; }
            set { this.blood = value; }
        }

        public bool Fatal
        {
            get { return this.fatal; }
            set { this.fatal = value; }
        }

        public void Update(float dt, SoundBank soundBank)
        {
            this.ringRad += dt * this.radius * 3.0f;
            // Example: radius 40 shrinks the width by 10 per second, so the ring lives about one
            // second and reaches a radius of about 120.
            this.ringWidth -= dt * 0.5f * this.radius / 2.0f;

            if (this.ringWidth < 0.0f)
                this.alive = false;

        }

        public void Draw(ZGraphics zGraphics)
        {
            // The ring is skipped once its width is used up, even if Alive is still set.
            if (this.ringWidth > 0.0f)
            {
                zGraphics.AddRing(this.pos, 1, this.ringRad, this.ringWidth, Color.Red);
            }
        }

    }
}
