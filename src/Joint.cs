/*
 * Keeps two bodies between a minimum and maximum distance by moving their positions directly,
 * splitting the correction by mass so the heavier body moves less.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Zombiez
{
    struct Joint
    {
        public Body b0, b1;
        public float minLength, maxLength;
        public void Apply()
        {
            float dx = b0.pos.X - b1.pos.X;
            float dy = b0.pos.Y - b1.pos.Y;
            float d = (float)Math.Sqrt(dx * dx + dy * dy);
            if (d < 0.001f)
                dx = 1;
            else {
                float n = 1.0f / d;
                dx *= n; dy *= n;
            }
            float d0 = d - minLength;
            float d1 = d - maxLength;
            // k is negative when the bodies are too close and positive when too far apart. With
            // d=12, maxLength=10, m0=1 and m1=3, b0 moves 1.5 and b1 moves 0.5, leaving them 10
            // apart.
            float k = d0 < 0 ? d0 : d1 > 0 ? d1 : 0.0f;
            float m0 = b0.mass, m1 = b1.mass;
            float M = m0 / (m0 + m1);
            float l = 1 - M;
            b0.pos.X -= l * k * dx;
            b0.pos.Y -= l * k * dy;
            b1.pos.X += M * k * dx;
            b1.pos.Y += M * k * dy;
        }
    }
}
