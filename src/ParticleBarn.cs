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
    /// <summary>
    /// Ring buffer of blood particles. They fall to kMinZ and get drawn once as stamps; pos.Z at or
    /// below kMinZ means inactive.
    /// </summary>
    class ParticleBarn
    {
        public const int kMaxParticles = 6144;

        const float kMaxZ = 4.25f; // Particle.pos.Z starting position
        const float kMinZ = 0.05f; // like an edge, let's draw there

        private Particle[] particles;
        private int last; // next open, monotonic index
        private Random rand;

        public ParticleBarn() {
            particles = new Particle[kMaxParticles];
            last = 0;
            rand = new Random();
        }

        public void Initialize() {
            for (int i = 0; i < kMaxParticles; ++i) {
                particles[i] = new Particle();
                // Parked far below the ground, so they count as inactive and never match kMinZ.
                particles[i].pos = new Vector3(-1e6f, -1e6f, -1e6f);
				particles[i].vel = new Vector3(0,0,0);
            }
            last = 0;
        }

        public void Update(float dt) {
            // small lie here necessary to prevent the particle check from failing, in most cases we would keep
            // all particles positive, but we actually want to make sure they stop at kMinZ
            dt = Math.Min(dt, kMinZ);

            for (int i = 0; i < kMaxParticles; ++i) {
                if ((particles[i].pos.Z <= kMinZ)) {
                    continue;
                }

                particles[i].vel.Z -= 50f * dt;
                particles[i].vel *= (1 - 2f * dt);
                particles[i].pos += dt * particles[i].vel;

                // make sure particles _always_ stop when they reach ground
                if (particles[i].pos.Z < kMinZ) {
                    particles[i].pos.Z = kMinZ;
                    particles[i].vel.Z = 0;
                }
            }
        }

        private void DrawParticle(Particle p, ZGraphics zGraphics) {
            Vector2 pos = new Vector2(p.pos.X, p.pos.Y);

            // Brightness goes from 50% at the ground to 100% at spawn height.
            Color mycolor = Color.Lerp(Color.Black, p.color, MathHelper.Lerp(0.5f, 1, (p.pos.Z - kMinZ) / (kMaxZ - kMinZ)));

            float size = 2.0f;
            zGraphics.AddBox(pos, size * Vector2.UnitX, size * Vector2.UnitY, Vector2.Zero, p.pos.Z, mycolor, Vector2.Zero, Vector2.Zero);
        }

        public void Draw(ZGraphics zGraphics) {
            for (int i = 0; i < kMaxParticles; ++i) {
                if (particles[i].pos.Z <= kMinZ) {
                    continue;
                }

                DrawParticle(particles[i], zGraphics);
            }
        }

        public void DrawStamps(ZGraphics zGraphics) {
            for (int i = 0; i < kMaxParticles; ++i) {
                // Exact match is safe because Update clamps a landing to exactly kMinZ.
                if (particles[i].pos.Z != kMinZ) {
                    continue;
                }

                DrawParticle(particles[i], zGraphics);

                // so we don't draw again
                particles[i].pos.Z = -0.95f;
            }
        }

        /// <summary>
        /// Overwrites the oldest slot once full, so live particles may be recycled.
        /// </summary>
        public void AddParticle(Vector2 pos, Vector2 vel, Color color) {
            particles[last].pos = new Vector3(pos.X, pos.Y, kMaxZ);

            // tiny random velocity in all directions, away from the ground
            particles[last].vel = new Vector3(vel.X, vel.Y, 0) + Randf(0, 50) * Vector3.Normalize(new Vector3(Randf(-1, 1), Randf(-1, 1), Randf(0, kMinZ)));

            particles[last].color = color;
            last = (last + 1) % kMaxParticles;
        }

        private float Randf(float min, float max) {
            return MathHelper.Lerp(min, max, (float)rand.NextDouble());
        }
    }
}
