/*
 * Mutable value type holding one particle's 3D position, velocity and colour.
 */
using Microsoft.Xna.Framework;

namespace Zombiez
{
    struct Particle
    {
        public Vector3 pos;
        public Vector3 vel;
        public Microsoft.Xna.Framework.Color color;
    };
}
