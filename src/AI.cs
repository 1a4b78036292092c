/*
 * Estimates where a pursuer moving sourceSpeed per step should aim to meet a target that keeps the
 * velocity implied by its last two positions.
 */
using System;
using Microsoft.Xna.Framework;


namespace Zombiez
{
    class AI
    {
        public static Vector2 PredictCollision(Vector2 targetPos, Vector2 targetOldPos, Vector2 sourcePos, float sourceSpeed)
        {
            float speed = sourceSpeed;
            Vector2 targetVel = targetPos - targetOldPos;
            float targetSpeed = targetVel.Length();

            // Forcing the pursuer to be faster than the target keeps a negative, so the product of
            // the roots, c/a, is not positive and one root is non-negative.
            if (speed < targetSpeed + 0.001f) speed = targetSpeed + 0.001f;

            float targetVelX = targetVel.X;
            float targetVelY = targetVel.Y;
            float targetX = targetPos.X;
            float targetY = targetPos.Y;
            float sourceX = sourcePos.X;
            float sourceY = sourcePos.Y;
            float a = targetVelX * targetVelX + targetVelY * targetVelY - speed * speed;
            float b = 2 * targetVelX * (targetX - sourceX) + 2 * targetVelY * (targetY - sourceY);
            float c = targetX * targetX + sourceX * sourceX - 2 * targetX * sourceX + targetY * targetY +
                      sourceY * sourceY - 2 * targetY * sourceY;

            float disc = b * b - 4 * a * c;
            float p = 0;

            if (disc > 0)
            {
                float t = (-b + (float)Math.Sqrt(disc)) / (2 * a);
                float t2 = (-b - (float)Math.Sqrt(disc)) / (2 * a);
                // Max takes that root; with no positive discriminant p stays 0 and the target's
                // current position is returned.
                p = Math.Max(t, t2);
            }

            return targetPos + p * targetVel;
        }
    }
}
