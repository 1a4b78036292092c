/*
 * Simulates short-lived debris pieces that drop to a floor height, slide to rest and shrink away,
 * held in a fixed pool of 512 slots. Each frame the pool steps every piece and frees those whose
 * life has run out, then draws the live ones. It can also draw landed pieces one last time as
 * stamps and free their slots. A piece counts as landed once its height has been clamped to its
 * floor.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Zombiez
{
    class Gib
    {
        private GibType type;
        private Vector2 p;
        private Vector2 u;
        private Vector2 v;
        private Vector2 offset;
        private float z;
        private Color color;
        private Vector2 vel;
        private float rotVel;

        private float minZ;
        private float rot;
        private float pain;
        private float life;

        public Gib(
            GibType type,
            Vector2 p,
            Vector2 u,
            Vector2 v,
            Vector2 offset,
            float z,
            Color color,
            Vector2 vel,
            float rotVel) {

            this.type = type;
            this.p = p;
            this.u = u;
            this.v = v;
            this.offset = offset;
            this.z = z;
            // Darkens the given color 40% of the way toward opaque black.
            this.color = Color.Lerp(color, new Color(0, 0, 0, 255), 0.4f);
            this.vel = vel;
            this.rotVel = rotVel;

            // The floor height is a quarter of the start height. Falling at 5 units a second, a
            // piece starting at z 2 lands at 0.5 after 0.3 seconds.
            this.minZ = 0.25f * z;
            this.rot = 0;
            this.pain = 1f;
            // Lifetime falls between 4 and 12 seconds.
            this.life = 4 + 8 * (float)s_rand.NextDouble();
        }

        public bool IsDead() {
            return (life <= 0);
        }

        public void Update(float dt) {
            z = z - 5 * dt;
            if (z <= minZ) {
                z = minZ;

                // On the floor, speed and spin shrink by a factor of 1 - 5*dt each step; at dt
                // 1/60 about 92% is kept per frame.
                vel *= (1 - 5 * dt);
                rotVel *= (1 - 5 * dt);
            }

            p = p + dt * vel;
            rot = rot + dt * rotVel;
            // Pain starts at 1 and reaches 0 after 0.2 seconds; it is passed to Pain.Tint when
            // drawing.
            pain = Math.Max(pain - 5 * dt, 0);
            life -= dt;
        }

        public void Draw(ZGraphics zGraphics) {
            switch (type) {
                case GibType.Rect: {
                    // Only Rect pieces draw. The box edges scale by the remaining life clamped to
                    // 0–1, so a piece shrinks to nothing over its final second.
                    float l = MathHelper.Clamp(life, 0, 1);

                    zGraphics.AddBox(
                        p,
                        Rotate(l * u, rot),
                        Rotate(l * v, rot),
                        offset,
                        z,
                        Pain.Tint(color, pain));
                } break;
            }
        }

        public bool StampReady() {
            // Exact float equality holds because Update assigns minZ itself once the piece lands.
            return (z == minZ);
        }

        /// <summary>
        /// Rotates v counterclockwise by t radians in standard axes.
        /// </summary>
        private static Vector2 Rotate(Vector2 v, float t) {
            float s = (float)Math.Sin(t);
            float c = (float)Math.Cos(t);

            return new Vector2(
                v.X * c - v.Y * s,
                v.X * s + v.Y * c);
        }

        static Random s_rand = new Random();
    }

    class GibBarn
    {
        private const int kMaxGibs = 512;

        private Gib[] gibs;

        public GibBarn() {
            gibs = new Gib[kMaxGibs];
        }

        /// <summary>
        /// Takes the first empty slot; when all 512 slots are in use, the gib is dropped.
        /// </summary>
        public void AddGib(Gib gib) {
            for (int i = 0; i < kMaxGibs; ++i) {
                if (gibs[i] == null) {
                    gibs[i] = gib;
                    break;
                }
            }
        }

        public void Initialize() {
            for (int i = 0; i < kMaxGibs; ++i) {
                gibs[i] = null;
            }
        }

        public void Update(float dt) {
            for (int i = 0; i < kMaxGibs; ++i) {
                if (gibs[i] != null) {
                    gibs[i].Update(dt);

                    if (gibs[i].IsDead()) {
                        gibs[i] = null;
                    }
                }
            }
        }

        public void Draw(ZGraphics zGraphics) {
            for (int i = 0; i < kMaxGibs; ++i) {
                if (gibs[i] != null) {
                    gibs[i].Draw(zGraphics);
                }
            }
        }

        /// <summary>
        /// Each landed gib is drawn once more here and its slot is freed, so it leaves the live set
        /// after this call.
        /// </summary>
        public void DrawStamps(ZGraphics zGraphics) {
            for (int i = 0; i < kMaxGibs; ++i) {
                if (gibs[i] != null && gibs[i].StampReady()) {
                    gibs[i].Draw(zGraphics);

                    gibs[i] = null;
                }
            }
        }
    }
}
