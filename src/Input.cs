/*
 * Tracks the mouse and keyboard, keeps the cursor inside a given rectangle, and animates a pulsing
 * ring drawn at the cursor. Poll shifts the current mouse and keyboard states into the previous
 * slots, which keeps one frame of history for comparisons. Each UpdateMouse call polls, clamps the
 * OS cursor to the bounds, re-reads it, stores the old and new positions, and moves the pulse
 * scale one step.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez
{
    class Input
    {
        /// <summary>
        /// pos is the clamped cursor position after the latest update, and oldPos is the position
        /// before it.
        /// </summary>
        public Vector2 pos, oldPos;
        MouseState mouseStateCurrent, mouseStatePrevious;
        KeyboardState keyStateCurrent, keyStatePrevious;
        
        /// <summary>
        /// scale runs up and down between about 0.6 and 0.75, and goingUp records which way it is
        /// moving.
        /// </summary>
        private float scale;
        private bool goingUp;
        private Color color;
        private bool leveling;

        public Input()
        {
            // The start position applies only until the first UpdateMouse call replaces it with
            // the real cursor.
            pos = new Vector2(0, 400);
            oldPos = pos;
            scale = 1;
        }

        public void Initialize()
        {
            // One poll here fills the current states, so the first update's previous states hold
            // real input.
            Poll();
            leveling = false;
        }

        public void Draw(ZGraphics zGraphics)
        {
            zGraphics.AddRing(pos, 20, 20 * scale, 1 * scale, color);
        }

        public void Poll()
        {
            mouseStatePrevious = mouseStateCurrent;
            mouseStateCurrent = Mouse.GetState();

            keyStatePrevious = keyStateCurrent;
            keyStateCurrent = Keyboard.GetState();
        }

        /// <summary>
        /// Clamps the cursor the same way as the shorter overload below, and also resets the ring
        /// color on every call.
        /// </summary>
        public void UpdateMouse(float worldMinX, float worldMinY, float worldMaxX, float worldMaxY, Zombie[] zombieList, Knight k, int zombieCount, SoundBank soundBank, ZombieQueue zombieQueue)
        {
            Poll();

            color = Color.Chartreuse;

            int xMax = (int)(worldMaxX);
            int xMin = (int)(worldMinX);
            int yMax = (int)(worldMaxY);
            int yMin = (int)(worldMinY);

            Point P = new Point(mouseStateCurrent.X, mouseStateCurrent.Y);

            // Example with bounds 0 to 800: a mouse X of 850 becomes 800 and -5 becomes 0; the
            // bounds are truncated to int first.
            if (P.X <= xMin)
                P.X = xMin;
            if (P.X >= xMax)
                P.X = xMax;
            if (P.Y >= yMax)
                P.Y = yMax;
            if (P.Y <= yMin)
                P.Y = yMin;

            // Moving the OS cursor keeps the real pointer from drifting beyond the bounds, not
            // just the stored value.
            Mouse.SetPosition(P.X, P.Y);

            // Re-reading after SetPosition makes pos match the clamped position rather than the
            // raw one.
            mouseStateCurrent = Mouse.GetState();

            oldPos = pos;
            pos.X = mouseStateCurrent.X;
            pos.Y = mouseStateCurrent.Y;

            // Checking with >= and <= lets float drift still flip direction: from 0.75 the scale
            // drops 0.005 per call and reaches about 0.6 after roughly 30 calls.
            if (scale >= 0.75)
            {
                goingUp = false;
            }
            if (scale <= 0.6)
            {
                goingUp = true;
            }

            if (goingUp)
            {
                scale += .005f; 
            }
            else
            {
                scale -= .005f;
            }
        }

        /// <summary>
        /// Same clamping and pulse as the longer overload, but the ring color is left unchanged.
        /// </summary>
        public void UpdateMouse(float worldMinX, float worldMinY, float worldMaxX, float worldMaxY)
        {
            Poll();

            int xMax = (int)(worldMaxX);
            int xMin = (int)(worldMinX);
            int yMax = (int)(worldMaxY);
            int yMin = (int)(worldMinY);

            Point P = new Point(mouseStateCurrent.X, mouseStateCurrent.Y);

            if (P.X <= xMin)
                P.X = xMin;
            if (P.X >= xMax)
                P.X = xMax;
            if (P.Y >= yMax)
                P.Y = yMax;
            if (P.Y <= yMin)
                P.Y = yMin;

            Mouse.SetPosition(P.X, P.Y);

            mouseStateCurrent = Mouse.GetState();

            oldPos = pos;
            pos.X = mouseStateCurrent.X;
            pos.Y = mouseStateCurrent.Y;

            if (scale >= 0.75)
            {
                goingUp = false;
            }
            if (scale <= 0.6)
            {
                goingUp = true;
            }

            if (goingUp)
            {
                scale += .005f;
            }
            else
            {
                scale -= .005f;
            }
        }

        /// <summary>
        /// A plain flag that other code sets and reads; Initialize clears it.
        /// </summary>
        public bool isLeveling()
        {
            return leveling;
        }

        public void setLeveling(bool b)
        {
            leveling = b;
        }
    }
}
