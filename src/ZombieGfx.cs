/*
 * Animates a zombie as four drawn parts, head, body and two arms, recomputed on each Update from
 * position, facing, velocity, health and pain. A walking sway and an attack swing drive the part
 * offsets, and colours are blended for stun, then decay, then pain. Initialize sets the timers,
 * the caller sets the part colours, and a swing starts when attackNextChance is set while idle.
 * Draw and AddToGibBarn use the parts as the last Update left them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Zombiez
{
    struct ZombieGfx
    {
        public float stunAmount;
        public Color stunColor;

        public Color headColor, bodyColor;
        public Color leftColor, rightColor;

        float shamblePhase;
        float shambleMult;

        float attackTicker;
        float attackSpeed;
        public bool attackNextChance;

        BodyPart head, body;
        BodyPart left, right;

        public void Initialize()
        {
            // Doodads
            stunAmount = 0;
            stunColor = Color.White;

            // Attacking
            shamblePhase = 0;
            shambleMult = 0;

            attackTicker = 0;
            attackSpeed = 1;
            attackNextChance = false;
        }

        public void Update(float dt, Vector2 pos, Vector2 dir, Vector2 vel, float rad, float health, float painTicker, float swingSpeed)
        {
            // Attacking : Constant
            shamblePhase += MathHelper.Clamp(40.0f * vel.Length(), 2, 10) * dt;
            // The sway advances at 40 times the step length in radians per second, clamped to
            // 2..10, and its size runs from 0.5 at rest to 1 at a step length of 0.1.
            shambleMult = MathHelper.Clamp(10.0f * vel.Length(), 0.5f, 1);

            // attackTicker runs from 1 down past 0; below 0 the zombie is idle and only a pending
            // attackNextChance restarts the swing. With swingSpeed 60 a swing lasts one second.
            if (attackTicker < 0)
            {
                if (attackNextChance)
                {
                    attackNextChance = false;
                    attackTicker = 1;
                }
            }
            else
            {
                attackTicker -= dt * swingSpeed / 60;
            }

            // Positioning
            Vector2 base_p = pos;
            Vector2 base_v = dir;
            Vector2 base_n = new Vector2(base_v.Y, -base_v.X);

            // Part scale shrinks with pain: painTicker 0 gives 0.9 times rad, painTicker 1 gives
            // 0.675 times rad.
            float base_r = (0.6f - 0.15f * painTicker) * rad * 1.5f;

            float off_p = 0;
            float off_n = 0;

            if (attackTicker > 0)
            {
                // TT rises from 0 to 1 over the swing; off_p lunges forward and back along dir
                // while off_n swings the arms, subtracted for the left and added for the right.
                float TT = 1 - attackTicker;
                float s = (float)Math.Sin(Math.PI * TT * TT);
                off_p = s * (float)Math.Sin(2 * Math.PI * attackTicker);
                off_n = (float)Math.Sin(2 * Math.PI * Math.Sin(0.5f * Math.PI * TT * TT));
            }

            // The base sways at half the body's frequency, and the arms lag the body by 0.5 and 1
            // radian.
            float base_s = 0.15f * 0.5f * shambleMult * (float)Math.Sin(0.5f * shamblePhase);
            float body_s = 0.15f * shambleMult * (float)Math.Sin(shamblePhase);
            float left_s = 0.2f * shambleMult * (float)Math.Sin(shamblePhase + 0.5f) - off_n;
            float right_s = 0.2f * shambleMult * (float)Math.Sin(shamblePhase + 1) + off_n;

            // Health 1 gives no darkening and 0 gives a quarter blend to black; above 1 rot turns
            // negative and is skipped. Stun and pain show only while health is positive.
            float rot = MathHelper.Lerp(0.25f, 0, health);
            float stunned = health > 0 ? stunAmount / 3 : 0;
            float hurt = health > 0 ? painTicker : 0;

            head.p = base_p + 1.75f * off_p * base_r * base_v;
            head.u = base_r * Rotate(base_n, base_s);
            head.v = new Vector2(-head.u.Y, head.u.X);
            head.offset = new Vector2(0.00f, 0.20f);
            head.z = 2.0f;
            head.color = headColor;
            head.force = 4;

            body.p = base_p + 1.25f * off_p * base_r * base_v;
            body.u = 2 * base_r * Rotate(base_n, body_s);
            body.v = 0.5f * new Vector2(-body.u.Y, body.u.X);
            body.offset = new Vector2(0.00f, -0.10f);
            body.z = 1.5f;
            body.color = bodyColor;
            body.force = 1;

            // Arms sit either side of the body at 0.9 of its width axis and follow the lunge,
            // which also pulls them toward the centre along body.u.
            left.p = body.p + 0.90f * body.u + off_p * (1.25f * body.v - 0.5f * body.u);
            left.u = 0.35f * base_r * Rotate(base_n, left_s);
            left.v = 3 * new Vector2(-left.u.Y, left.u.X);
            left.offset = new Vector2(0.00f, 1.00f);
            left.z = 1.3f;
            left.color = leftColor;
            left.force = 3;

            right.p = body.p - 0.90f * body.u + off_p * (1.25f * body.v + 0.5f * body.u);
            right.u = 0.35f * base_r * Rotate(base_n, right_s);
            right.v = 3 * new Vector2(-right.u.Y, right.u.X);
            right.offset = new Vector2(0.00f, 1.00f);
            right.z = 1.3f;
            right.color = rightColor;
            right.force = 3;

            // Blends apply in order, so the pain tint goes over the darkened, stun-coloured
            // result.
            if (stunned > 0)
            {
                head.color = Color.Lerp(head.color, stunColor, stunned);
                body.color = Color.Lerp(body.color, stunColor, stunned);
                left.color = Color.Lerp(left.color, stunColor, stunned);
                right.color = Color.Lerp(right.color, stunColor, stunned);
            }
            if (rot > 0)
            {
                head.color = Color.Lerp(head.color, Color.Black, rot);
                body.color = Color.Lerp(body.color, Color.Black, rot);
                left.color = Color.Lerp(left.color, Color.Black, rot);
                right.color = Color.Lerp(right.color, Color.Black, rot);
            }
            if (hurt > 0)
            {
                head.color = Pain.Tint(head.color, hurt);
                body.color = Pain.Tint(body.color, hurt);
                left.color = Pain.Tint(left.color, hurt);
                right.color = Pain.Tint(right.color, hurt);
            }
        }

        public void Draw(ZGraphics zGraphics)
        {
            body.Draw(zGraphics);
            head.Draw(zGraphics);
            left.Draw(zGraphics);
            right.Draw(zGraphics);
        }

        public void AddToGibBarn(GibBarn gibBarn, Random rand, float force, float rotForce)
        {
            // Each part gets its own random push and a spin in [-rotForce/2, rotForce/2).
            body.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            head.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            left.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            right.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
        }

        public static Color RandomizeColor(Random rand, Color color, int amount)
        {
            // Each channel shifts by rand.Next(-amount, amount), whose upper bound is exclusive,
            // then is clamped to 0..255; the result is opaque.
            return new Color((byte)Math.Min(Math.Max(color.R + rand.Next(-amount, amount), 0), 255), (byte)Math.Min(Math.Max(color.G + rand.Next(-amount, amount), 0), 255), (byte)Math.Min(Math.Max(color.B + rand.Next(-amount, amount), 0), 255));
        }

        public static Vector2 RandomVector(Random rand)
        {
            // Components are uniform in [-1, 1), so the vector lies in a square, not on a unit
            // circle.
            return new Vector2(MathHelper.Lerp(-1, 1, (float)rand.NextDouble()), MathHelper.Lerp(-1, 1, (float)rand.NextDouble()));
        }

        public static Vector2 Rotate(Vector2 v, float t)
        {
            float s = (float)Math.Sin(t);
            float c = (float)Math.Cos(t); 
            // Standard rotation by t radians, counter-clockwise in a y-up frame.
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }
    }
}
