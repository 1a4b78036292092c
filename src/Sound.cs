using Microsoft.Xna.Framework.Audio;

namespace Zombiez
{
    /// <summary>
    /// Takes care of the sound and music found within the game.
    /// </summary>
    class Sound
    {
        SoundEffect hit1;
        SoundEffect hit2;
        SoundEffect hit3;
        SoundEffect hit4;
        SoundEffect splat1;
        SoundEffect splat2;
        SoundEffectInstance[] hitList;
        SoundEffectInstance[] splatList;

        bool[] hitQueue;
        bool[] splatQueue;
        int hitAge;
        int splatAge;

        public Sound(ContentList contentList)
        {
            //Loading sounds
            hit1 = contentList.hit1;
            hit2 = contentList.hit2;
            // Slots 2 and 3 reuse hit1 and hit2.
            hit3 = contentList.hit1;
            hit4 = contentList.hit2;

            // 32 instances in a round-robin cycle of hit1, hit2, hit1, hit2 let overlapping hits
            // play together.
            hitList = new SoundEffectInstance[32];
            hitQueue = new bool[32];
            for (int i = 0; i < hitList.Length; i += 4)
            {
                hitList[i] = hit1.CreateInstance();
                hitList[i].Volume = .2f;
            }
            for (int i = 1; i < hitList.Length; i += 4)
            {
                hitList[i] = hit2.CreateInstance();
                hitList[i].Volume = .2f;
            }
            for (int i = 2; i < hitList.Length; i += 4)
            {
                hitList[i] = hit3.CreateInstance();
                hitList[i].Volume = .2f;
            }
            for (int i = 3; i < hitList.Length; i += 4)
            {
                hitList[i] = hit4.CreateInstance();
                hitList[i].Volume = .2f;
            }
            for (int i = 0; i < hitQueue.Length; i++)
                hitQueue[i] = false;

            splat1 = contentList.splat1;
            splat2 = contentList.splat2;
            splatList = new SoundEffectInstance[16];
            splatQueue = new bool[16];
            for (int i = 0; i < splatList.Length; i += 2)
            {
                splatList[i] = splat1.CreateInstance();
                splatList[i].Volume = .2f;
            }
            for (int i = 1; i < splatList.Length; i += 2)
            {
                splatList[i] = splat2.CreateInstance();
                splatList[i].Volume = .2f;
            }
            for (int i = 0; i < splatQueue.Length; i++)
                splatQueue[i] = false;

        }

        /// <summary>
        /// Starts playing a hit sound if hit sound is ready again.
        /// </summary>
        public void QueueHit()
        {
            // Advances with wraparound at 31, then stops the oldest sound that held that slot. The
            // size is hard-coded to match the arrays.
            hitAge = (hitAge != 31) ? ++hitAge : 0;
            hitList[hitAge].Stop();
            hitQueue[hitAge] = true;
        }

        /// <summary>
        /// Starts playing a splat sound if splat sound is ready again.
        /// </summary>
        public void QueueSplat()
        {
            splatAge = (splatAge != 15) ? ++splatAge : 0;
            splatList[splatAge].Stop();
            splatQueue[splatAge] = true;
        }

        /// <summary>
        /// Updates the hit/splat sound queues.
        /// </summary>
        public void Update()
        {
            // Each queued flag plays its own slot, so several queues in one frame give one sound
            // each.
            for (int i = 0; i < hitQueue.Length; i++)
            {
                if (hitQueue[i])
                {
                    hitList[i].Play();
                    hitQueue[i] = false;
                }
            }

            for (int i = 0; i < splatQueue.Length; i++)
            {
                if (splatQueue[i])
                {
                    splatList[i].Play();
                    splatQueue[i] = false;
                }
            }
        }
    }
}
