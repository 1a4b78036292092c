/*
 * Computes how far a point lies outside an axis-aligned box, both as a squared distance and as a
 * plain distance.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Zombiez
{
    /// <summary>
    /// Contains collision distance calculations
    /// </summary>
    class ColDet
    {

        /// <summary>
        /// Adds the squared gap on each axis where the point lies outside the box, so the result is
        /// 0 inside or on the edge. For point (5,1) and box (0,0)–(3,3) only the X gap counts:
        /// (3-5)² = 4.
        /// </summary>
        public static float PointAabbDistSq(Vector2 point, Vector2 aabbMin, Vector2 aabbMax)
        {
            float distSq = 0;
            if (point.X < aabbMin.X)
            {
                distSq += (aabbMin.X - point.X) * (aabbMin.X - point.X);
            }
            if (point.Y < aabbMin.Y)
            {
                distSq += (aabbMin.Y - point.Y) * (aabbMin.Y - point.Y);
            }
            if (point.X > aabbMax.X)
            {
                distSq += (aabbMax.X - point.X) * (aabbMax.X - point.X);
            }
            if (point.Y > aabbMax.Y)
            {
                distSq += (aabbMax.Y - point.Y) * (aabbMax.Y - point.Y);
            }
            return distSq;
        }

        /// <summary>
        /// Takes the square root of the squared form, so the example above gives 2.
        /// </summary>
        public static float PointAabbDist(Vector2 point, Vector2 aabbMin, Vector2 aabbMax)
        {
            return (float)Math.Sqrt(PointAabbDistSq(point, aabbMin, aabbMax));
        }

    }
}
