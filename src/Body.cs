using Microsoft.Xna.Framework;

namespace Zombiez
{
    /// <summary>
    /// A Verlet body for Physics: the step is pos - oldPos, and drag is the share of that step
    /// lost on each Update.
    /// </summary>
    class Body
    {
        public Vector2 pos;
        public Vector2 oldPos;
        public float rad;
        public float mass;
        public float drag;
        /// <summary>
        /// Bit masks of BodyType: what this body is, and which types it meets.
        /// </summary>
        public uint type;
        public uint collides;
        /// <summary>
        /// Only two physical bodies are pushed apart; handlers fire either way.
        /// </summary>
        public bool physical;
        public object owner;

        public Body(object owner)
        {
            this.owner = owner;
            mass = 1.0f;
            physical = true;
        }

        public void Update()
        {
            Vector2 step = (1.0f - drag) * (pos - oldPos);
            oldPos = pos;
            pos += step;
        }
    }
}
