/*
 * Holds one run's counters and timings, with a static Current slot for sharing the active run.
 * Initialize zeroes every field in place, so the same object can be reused for a new run.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections;
using System.IO.IsolatedStorage;

namespace Zombiez
{
    /// <summary>
    /// Contains the statistics of a single run, such as time, damage, and deaths
    /// </summary>
    class RunStats
    {
        /// <summary>
        /// Static, so every caller sees the same run object once one is assigned.
        /// </summary>
        public static RunStats Current;

        const int kMaxWaves = 9;

        public float time;
        public int realBeginTime;
        public int realEndTime;

        public int frames;

        public float damageDone;
        public float damageTaken;
        public float dashDamage;
        public float holyDamage;
        public float smiteDamage;
        public float zealotryDamage;

        public int deaths;

        /// <summary>
        /// Build choices in push order; HighScores.Submit reverses them and expects each byte to be
        /// 0 to 3.
        /// </summary>
        public Stack<byte> buildHistory = new Stack<byte>();

        /// <summary>
        /// The game time at which each wave began, fixed at kMaxWaves entries by the constructor;
        /// Initialize zeroes the entries rather than reallocating the array.
        /// </summary>
        public float[] waveStarts;

        public int cardsUsed;

        public string knightName;

        public RunStats()
        {
            waveStarts = new float[kMaxWaves];
        }

        public void Initialize()
        {
            time = 0f;
            realBeginTime = 0;
            realEndTime = 0;

            frames = 0;

            damageDone = 0f;
            damageTaken = 0f;
            dashDamage = 0f;
            holyDamage = 0f;
            smiteDamage = 0f;
            zealotryDamage = 0f;

            deaths = 0;

            buildHistory.Clear();

            cardsUsed = 0;

            knightName = "";

            for (int i = 0; i < kMaxWaves; ++i)
            {
                waveStarts[i] = 0f;
            }
        }
    }
}
