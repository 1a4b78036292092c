using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez
{
    /// <summary>
    /// A rectangle defined by a center and two edge vectors, drawn as a box and turned into a
    /// flying gib on death.
    /// </summary>
    struct BodyPart
    {
        /// <summary>
        /// Position
        /// </summary>
        public Vector2 p;
        /// <summary>
        /// U extent
        /// </summary>
        public Vector2 u;
        /// <summary>
        /// V extent
        /// </summary>
        public Vector2 v;
        /// <summary>
        /// Offset
        /// </summary>
        public Vector2 offset;
        /// <summary>
        /// Z
        /// </summary>
        public float z;
        /// <summary>
        /// Color
        /// </summary>
        public Color color;
        /// <summary>
        /// Force
        /// </summary>
        public float force;

        public void Draw(ZGraphics zGraphics)
        {
            zGraphics.AddBox(p, u, v, offset, z, color);
        }

        public void AddToGibBarn(GibBarn gibBarn, Vector2 vel, float rotVel)
        {
            // Force scales both the launch velocity and the spin, so a part with force 0 stays in
            // place.
            gibBarn.AddGib(new Gib(GibType.Rect, p, u, v, offset, z, color, force * vel, force * rotVel));
        }
    }
}
