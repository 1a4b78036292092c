/*
 * Models a round crypt with ten pillars on its rim. A heavy physics body holds its position, and
 * the health set by setCrypt decides how many pillars still stand. Update compares the health
 * fraction with the count of standing pillars and knocks down at most one random pillar per call,
 * handing it to the GibBarn as a flying rectangle. GetPillarSpoke and GetPillarDesc give the
 * pillar geometry to both Update and Draw, so a falling gib starts exactly where its pillar was
 * drawn. Once alive is cleared, Update grows a white death ring that Draw shows until its width
 * runs out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez
{
    class Crypt
    {
        const int kPillarCount = 10;

        /// <summary>
        /// Arguments for one box, filled by GetPillarDesc and passed field by field to both
        /// ZGraphics.AddBox and the Gib constructor.
        /// </summary>
        struct BoxDesc
        {
            public Vector2 p;
            public Vector2 u, v;
            public Vector2 offset;
            public float z;
            public Color color;
        }

        public Body body;

        float health;
        float maxHealth;
        int cryptID;
        int expValue;
        static System.Random s_rand = new System.Random();
        /// <summary>
        /// Entry i is the pillar on spoke i, and spokes are 36 degrees apart; no method in this
        /// class sets a cleared entry back to true.
        /// </summary>
        bool[] livePillars;
        float glowTicker;
        float deathRingRad, deathRingWidth;
        bool alive;
        bool active;

        public Crypt(float x, float y, int i)
        {
            body = new Body(this);
            body.type = (uint)BodyType.kCrypt;
            body.collides = (uint)BodyType.kAll;
            body.pos.X = x;
            body.pos.Y = y;
            body.oldPos.X = x;
            body.oldPos.Y = y;
            body.rad = 25;
            body.mass = 100000000;
            body.drag = 0.95f;
            this.cryptID = i;
            livePillars = new bool[kPillarCount];
            for (int k = 0; k < livePillars.Length; ++k)
                livePillars[k] = true;

            this.glowTicker = 0;
            this.deathRingRad = 0;
            // Starts at 6.25 for the radius of 25; after death Update shrinks it by 12.5 per
            // second, so the ring lasts half a second.
            this.deathRingWidth = 0.25f * body.rad;
            // A crypt stays inert until setCrypt gives it health and sets both flags.
            this.alive = false;
            this.active = false;

        }

        public void setCrypt()
        {
            this.health = 5000;
            this.maxHealth = 5000;
            this.expValue = kPillarCount;
            this.alive = true;
            this.active = true;
        }

        private static Vector2 RandomVector(Random rand)
        {
            return new Vector2(MathHelper.Lerp(-1.0f, 1.0f, (float)rand.NextDouble()), MathHelper.Lerp(-1.0f, 1.0f, (float)rand.NextDouble()));
        }

        private static Vector2 Rotate(Vector2 v, float t)
        {
            float sint = (float)Math.Sin(t);
            float cost = (float)Math.Cos(t);
            return new Vector2(v.X * cost - v.Y * sint, v.X * sint + v.Y * cost);
        }
        
        public void Update(float dt, GibBarn gibBarn)
        {
            // Target pillar count, rounded up from the health fraction: 2600 of 5000 gives
            // ceil(5.2) = 6, so with 7 standing one falls this call. Only one pillar goes per
            // call, so a large hit crumbles several pillars over consecutive frames.
            int crumbleCount = (int)Math.Ceiling(kPillarCount * health / maxHealth);
            int liveCount = 0;
            
            for(int i =0; i < livePillars.Length;++i)
            {
                if (livePillars[i])
                    ++liveCount;

            }
            if (crumbleCount < liveCount)
            {
                int idx = -1;
                // Retries random indices until one lands on a standing pillar.
                while (idx < 0)
                {
                    int j = s_rand.Next(livePillars.Length);
                    if (livePillars[j])
                        idx = j;
                }

                BoxDesc desc = this.GetPillarDesc(idx);
                // The gib flies outward along the pillar's spoke plus a random jitter in [-1, 1]
                // per axis, both scaled by 100, and spins at a random rate in [-10, 10).
                gibBarn.AddGib(new Gib(GibType.Rect, desc.p, desc.u, desc.v, desc.offset, desc.z, desc.color, 100.0f * (Crypt.RandomVector(s_rand) + this.GetPillarSpoke(idx)), 20.0f * ((float)s_rand.NextDouble() - 0.5f)));
                this.livePillars[idx] = false;
            }

            this.glowTicker += dt;
            if (!this.alive)
            {
                // For radius 25 the ring grows by 625 per second.
                this.deathRingRad += dt * 25.0f * this.body.rad;
                this.deathRingWidth -= dt * 0.5f * this.body.rad;
            }

        }

        private Vector2 GetPillarSpoke(int i)
        {
            // Spoke i sits i/10 of a full turn around: spoke 0 is (0, -1), and each next spoke is
            // 36 degrees further on.
            float t = ((float)i / Crypt.kPillarCount) * 2 * (float)Math.PI;
            return new Vector2((float)Math.Sin(t), -(float)Math.Cos(t));
        }

        private BoxDesc GetPillarDesc(int i)
        {
            BoxDesc desc = new BoxDesc();

            Vector2 spoke = this.GetPillarSpoke(i);

            float radius = 0.15f * this.body.rad;
            float height = 0.25f;
            Color color = new Color(0.125f, 0.1f, 0.1f);

            desc.p = this.body.pos + this.body.rad * spoke;
            // The first edge is the spoke turned 45 degrees and scaled to 3.75 (0.15 of 25). The
            // second edge is its perpendicular of equal length, so the square is turned 45 degrees
            // from the spoke.
            desc.u = radius * Crypt.Rotate(spoke, (float)Math.PI * 0.25f);
            desc.v = new Vector2(desc.u.Y, -desc.u.X);
            desc.offset = Vector2.Zero;
            desc.z = height;
            desc.color = color;

            return desc;
        }

        public void Draw(ZGraphics zGraphics)
        {
            Vector2 p = this.body.pos;
            float r = this.body.rad;
            float z = 0.1f;
            Color topColor = new Color(0.425f, 0.4f, 0.4f);
            Color topEdgeColor = new Color(0.225f, 0.2f, 0.2f);

            zGraphics.AddCircle(p, z, r, topColor);
            // The rim ring sits 0.01 higher in z than the disc.
            zGraphics.AddRing(p, z + 0.01f, r, 0.05f * r, topEdgeColor);
            
            for (int i = 0; i < livePillars.Length; ++i)
            {
                if (livePillars[i])
                {
                    BoxDesc desc = GetPillarDesc(i);

                    zGraphics.AddBox(desc.p, desc.u, desc.v, desc.offset, desc.z, desc.color);
                }
            }

            if (this.alive)
            {
                Vector2[] cp = new Vector2[5];
                float cr = 0.5f * r;
                float cw = 0.05f * r;
                float cz = 0.2f;
                Color ribColor = new Color(1, 0, 0);
                // Blends toward black by 0.333 * (1 + sin 2t), which runs from 0 to 0.666, so the
                // glow pulses once every pi seconds.
                ribColor = Color.Lerp(ribColor, Color.Black, 0.333f * (1.0f + (float)Math.Sin(2 * this.glowTicker)));

                for(int i = 0; i < 5; ++i)
                {
                    Vector2 spoke = new Vector2((float)Math.Sin(2*(float)Math.PI*i/5), -(float)Math.Cos(2*(float)Math.PI*i/5));
                    cp[i] = p + cr*spoke;

                }
                // Joining every second of the five points (0, 2, 4, 1, 3) traces a five-pointed
                // star.
                zGraphics.AddLine(cp[0], cp[2], cz, cw, ribColor);
                zGraphics.AddLine(cp[2], cp[4], cz, cw, ribColor);
                zGraphics.AddLine(cp[4], cp[1], cz, cw, ribColor);
                zGraphics.AddLine(cp[1], cp[3], cz, cw, ribColor);
                zGraphics.AddLine(cp[3], cp[0], cz, cw, ribColor);

                zGraphics.AddRing(p, cz, cr, cw, ribColor);

            }
            else
            {
                if (this.deathRingWidth > 0)
                {
                    zGraphics.AddRing(p, 10.0f, this.deathRingRad, this.deathRingWidth, Color.White);
                }
            }
        }

        #region GETTERS & SETTERS

        public float getX()
        {
            return this.body.pos.X;
        }

        public float getY()
        {
            return this.body.pos.Y;
        }

        public void setX(float x)
        {
            // Shifting oldPos by the same delta keeps pos - oldPos unchanged, so moving the crypt
            // adds no motion through that difference.
            this.body.oldPos.X += x - this.body.pos.X;
            this.body.pos.X = x;
        }

        public void setY(float y)
        {
            this.body.oldPos.Y += y - this.body.pos.Y;
            this.body.pos.Y = y;
        }

        public bool isAlive()
        {
            return this.alive;
        }

        public void setAlive(bool b)
        {
            this.alive = b;
        }

        public bool isActive()
        {
            return this.active;
        }

        public void setHealth(float f)
        {
            this.health = f;
        }

        public float getHealth()
        {
            return this.health;
        }

        public void destroy()
        {
            this.alive = false;
        }
        #endregion

        public int getExpValue(){
            return expValue;
        }
    }
}
