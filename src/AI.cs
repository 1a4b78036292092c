using System;
using Microsoft.Xna.Framework;


namespace Zombiez
{
    class AI
    {
        /// <summary>
        /// Returns the point where a projectile from sourcePos at sourceSpeed meets a target moving
        /// by (targetPos - targetOldPos) per step.
        /// </summary>
        public static Vector2 PredictCollision(Vector2 targetPos, Vector2 targetOldPos, Vector2 sourcePos, float sourceSpeed)
        {
            float tryV = sourceSpeed;
            Vector2 dirV = targetPos - targetOldPos;
            float dirVLength = dirV.Length();

            // Keeps the projectile strictly faster than the target so a, the squared-time
            // coefficient, stays negative and nonzero.
            if (tryV < dirVLength + 0.001f) tryV = dirVLength + 0.001f;

            float dirVX = dirV.X;
            float dirVY = dirV.Y;
            float otbX = targetPos.X;
            float otbY = targetPos.Y;
            float otaX = sourcePos.X;
            float otaY = sourcePos.Y;
            // Solves |d + v t|^2 = (speed t)^2 for t, where d is the target offset from the
            // source.
            float a = dirVX * dirVX + dirVY * dirVY - tryV * tryV;
            float b = 2 * dirVX * (otbX - otaX) + 2 * dirVY * (otbY - otaY);
            float c = otbX * otbX + otaX * otaX - 2 * otbX * otaX + otbY * otbY +
                      otaY * otaY - 2 * otbY * otaY;

            float disc = b * b - 4 * a * c;
            float p = 0;

            if (disc > 0)
            {
                float t = (-b + (float)Math.Sqrt(disc)) / (2 * a);
                float t2 = (-b - (float)Math.Sqrt(disc)) / (2 * a);
                // With a < 0 and c >= 0 the roots have opposite signs, so the larger is the future
                // meeting time.
                p = Math.Max(t, t2);
            }

            // With no real root, p stays 0 and the target's current position is returned.
            return targetPos + p * dirV;
        }
    }
}
