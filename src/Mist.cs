/*
 * Plain data for one mist puff (Mist) and for one disturbance of the mist field (MistMod). Both
 * are mutable structs, so an array element must be changed in place, not through a copy.
 */
using Microsoft.Xna.Framework;

namespace Zombiez
{
    struct Mist
    {
        public Vector2 pos;
        public float height;
        public Vector2 vel;
        public float rot;
        public float rotVel;
        public float rad;
        public float fadeIn;
        public float life;
        public Microsoft.Xna.Framework.Color color;
    }

    struct MistMod
    {
        public Vector2 pos;
        public float rad;
        public Vector2 push;
        public float repel;
    }
}
