/*
 * Runs a wave-based stream of zombies along a 70 by 700 lane. AddZombie and setSwarm fill up to
 * 256 slots at y = -100. Update pushes them toward +Y, drops dead ones, and ExtractZombie hands
 * them off once they pass y = 700. setWave tunes spawn pacing, zombie mix and lane speed per wave,
 * while Update advances the wave and paces spawns with a countdown. Initialize must run before
 * Update, AddZombie, setSwarm or Draw, since it allocates the slot array and prefills the lane.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Zombiez
{
    class ZombieQueue
    {
        /// <summary>
        /// Once every slot is in use, spawn calls add nothing.
        /// </summary>
        const int kMaxZombies = 256;

        Random rand = new Random();
        Physics physics = new Physics();
        public ZGraphics zGraphics;
        ZGraphics groundGraphics;
        ZGraphics shadowGraphics;

        Effect simpleFx, entityFx;

        GibBarn gibBarn = null;
        /// <summary>
        /// Null marks a free slot, and each spawn takes the lowest free index.
        /// </summary>
        Zombie[] zombies = null;
        /// <summary>
        /// Mix table for the 1-in-5 random spawns in AddZombie(level). Entries are picked
        /// uniformly, so a type's share of the table is its share of those spawns.
        /// </summary>
        ZombieType[] zTypes = null;
        /// <summary>
        /// Type used for the other 4 of 5 regular spawns.
        /// </summary>
        ZombieType creepType = ZombieType.Creep;
        ZombieType swarmType;
        float addInterval, minAddInterval;
        /// <summary>
        /// Countdown to the next spawn; Update subtracts time from it and spawns once it drops
        /// below zero.
        /// </summary>
        float addTicker;
        float waveReload, breakInterval, waveLength;
        float tubeSpeed;
        float spawnSpeed;
        int wave, maxWave;
        int swarmCount;
        int giftCount;
        public bool finished = false;
        bool swarm;
        bool endOfWave = false;
        bool swarmReady = false;
        KeyboardState keyStateCurrent;
        KeyboardState keyStatePrevious;
        /// <summary>
        /// Counts spawns in the current wave, where a swarm counts as one and uncounted AddZombie
        /// calls leave it unchanged. It is compared with maxWave to trigger the wave's swarm and
        /// boss.
        /// </summary>
        int zombieCount;
        
        public ZombieQueue(GraphicsDevice device, Vector3 screenMin, Vector3 screenMax, Effect simpleFx, Effect entityFx)
        {
            // The physics bounds reach past both ends of the drawn 0..700 range and cover the y =
            // -100 spawn line.
            physics.boundMin = new Vector2(0.0f, -700.0f);
            physics.boundMax = new Vector2(70.0f, 770.0f);
            physics.hashSize = 400.0f/20.0f;

            zGraphics = new ZGraphics(device, 24 * 320, 24 * 768);
            zGraphics.worldMin = new Vector3(0, 0, -100);
            zGraphics.worldMax = new Vector3(70, 700, 100);
            zGraphics.screenMin = screenMin;
            zGraphics.screenMax = screenMax;

            // The ground, shadow and entity batches share one world and screen mapping, so their
            // layers line up.
            groundGraphics = new ZGraphics(device, 5, 4 * 3);
            groundGraphics.worldMin = zGraphics.worldMin;
            groundGraphics.worldMax = zGraphics.worldMax;
            groundGraphics.screenMin = zGraphics.screenMin;
            groundGraphics.screenMax = zGraphics.screenMax;


            shadowGraphics = new ZGraphics(device, 4 * 512, 4 * 768);
            shadowGraphics.worldMin = zGraphics.worldMin;
            shadowGraphics.worldMax = zGraphics.worldMax;
            shadowGraphics.screenMin = zGraphics.screenMin;
            shadowGraphics.screenMax = zGraphics.screenMax;

            this.simpleFx = simpleFx;
            this.entityFx = entityFx;

            gibBarn = new GibBarn();
            zTypes = new ZombieType[kMaxZombies];

            addTicker = 0.0f;
            addInterval = 2.0f;


            
        }

        public void AddZombie(int level)
        {
            for (int i = 0; i < kMaxZombies; ++i)
            {
                if (zombies[i] == null)
                {
                    ++zombieCount;
                    // x is 35 ± 7.5 around the lane center. oldPos is the center, so pos - oldPos
                    // starts as the sideways offset rather than zero.
                    zombies[i] = new Zombie(35.0f + 15.0f * ((float)rand.NextDouble() - 0.5f), -100.0f);
                    zombies[i].body.oldPos = new Vector2(35.0f, -100.0f);

                    // One spawn in five draws its type from zTypes and the rest use creepType. A
                    // type with no case here gets no setup call.
                    if (rand.Next(0, 5) == 0)
                    {
                        int randomNr = rand.Next(0, zTypes.Length);
                        ZombieType type = zTypes[randomNr];
                        switch(type){
                            case ZombieType.Creep: zombies[i].setCreep(0); break;
                            case ZombieType.CreepAdv: zombies[i].setCreepAdv(0); break;
                            case ZombieType.CreepBeta: zombies[i].setCreepBeta(0); break;
                            case ZombieType.Warrior: zombies[i].setWarrior(0); break;
                            case ZombieType.Spitter: zombies[i].setSpitter(0); break;
                            case ZombieType.Exploder: zombies[i].setExploder(0); break;
                            case ZombieType.Titan: zombies[i].setTitan(0); break;

                            default: break;
                        }
                    }
                    else
                    {
                        switch(creepType){
                            case ZombieType.Creep: zombies[i].setCreep(0);break;
                            case ZombieType.CreepAdv: zombies[i].setCreepAdv(0);break;
                            case ZombieType.CreepUlt: zombies[i].setCreepUlt(0);break;
                            case ZombieType.CreepBeta: zombies[i].setCreepBeta(0); break;
                            default: break;

                        }
                    }
                    // The break stops at the first free slot; with no slot free, nothing spawns
                    // and the count is untouched.
                    zombies[i].setAlive(true, null);
                    break;
                }
            }
        }

        public void AddZombie(ZombieType type, int level, bool counted)
        {
            for (int i = 0; i < kMaxZombies; ++i)
            {
                if (zombies[i] == null)
                {
                    if(counted){
                        ++zombieCount;
                    }
                    zombies[i] = new Zombie(35.0f + 15.0f * ((float)rand.NextDouble() - 0.5f), -100.0f);
                    zombies[i].body.oldPos = new Vector2(35.0f, -100.0f);

                    switch(type){
                        case ZombieType.Creep: zombies[i].setCreep(0); break;
                        case ZombieType.CreepAdv: zombies[i].setCreepAdv(0); break;
                        case ZombieType.CreepBeta: zombies[i].setCreepBeta(0); break;
                        case ZombieType.CreepUlt: zombies[i].setCreepUlt(0); break;
                        case ZombieType.Warrior: zombies[i].setWarrior(0); break;
                        case ZombieType.Spitter: zombies[i].setSpitter(0); break;
                        // Only Exploder, Titan and Bruiser receive the level argument, and Ender
                        // gets the current wave number.
                        case ZombieType.Exploder: zombies[i].setExploder(level); break;
                        case ZombieType.Titan: zombies[i].setTitan(level); break;
                        case ZombieType.Bruiser: zombies[i].setBruiser(level); break;
                        case ZombieType.Ender: zombies[i].setEnder(wave); break;
                        case ZombieType.Knight: zombies[i].setKnight(0); break;
                    }
                    zombies[i].setAlive(true, null);
                    break;
                }
            }
        }

        /// <summary>
        /// Picks the zombie whose rear edge, pos.Y - rad, is furthest down the lane. It hands it
        /// over only once that edge is past worldMax.Y (700). Its slot is cleared, so the caller
        /// takes ownership. Returns null when nothing has crossed.
        /// </summary>
        public Zombie ExtractZombie()
        {
            // Starts below any reachable edge, so the first occupied slot wins the first
            // comparison.
            float max = -1e12f;
            int index = -1;
            for (int i = 0; i < kMaxZombies; ++i) {
                if (zombies[i] != null && max < zombies[i].body.pos.Y - zombies[i].body.rad)
                {
                    max = zombies[i].body.pos.Y - zombies[i].body.rad;
                    index = i;
                }
            }
            if (index >= 0 && max > zGraphics.worldMax.Y)
            {
                Zombie zombie = zombies[index];
                zombies[index] = null;
                
                return zombie;


            }

            return null;
        }

        public int getCount()
        {
            return zombieCount;
        }

        public void setCount(int count)
        {
            zombieCount = count;
        }

        public void Initialize()
        {
            
            gibBarn = new GibBarn();
            zombies = new Zombie[kMaxZombies];
            for (int i = 0; i < zTypes.Length; i++)
            {
                zTypes[i] = ZombieType.Creep;
            }
            creepType = ZombieType.Creep;
            addInterval = 2.0f;
            minAddInterval = 0.50f;
            addTicker = 0.0f;
            waveReload = 0;
            breakInterval = 0;
            waveLength = 0;
            tubeSpeed = 1;
            spawnSpeed = 1;
            wave = 1;
            maxWave = 100;
            swarmCount = 15;
            giftCount = 100;
            finished = false;
            swarmReady = false;
            // Warm-up starts the count at -100 so that its spawns keep it negative. The
            // end-of-wave check needs a count above 0, and the boss branch needs exactly maxWave
            // (12). Since each countdown reset is at least 1 s, 750 frames allow only about 13
            // spawns.
            zombieCount = -100;
            setWave(wave, null);
            


            // 750 frames at 1/60 s simulate 12.5 s, spreading zombies along the lane before play.
            // The null sound bank goes unused because the wave cannot advance during warm-up.
            for (int i = 0; i < 750; ++i)
            {
                Update(1.0f / 60.0f, 1, 1, 1, null);
            }
            // Drops the warm-up spawns from the wave tally.
            zombieCount = 0;
        }

        public void Update(float dt, int level, int devotion, int waveID, SoundBank soundBank)
        {

            keyStateCurrent = Keyboard.GetState();
            keyStatePrevious = keyStateCurrent;
            
            // Both checks need the caller's waveID to equal the current wave. When it does and any
            // counted spawn has happened, the count is cleared and the next wave is set up in the
            // same call, which leaves wave one ahead of that waveID.
            if (zombieCount > 0 && wave >=1 && waveID == wave)
            {
                zombieCount = 0;

                endOfWave = true;
            }
            if (endOfWave == true && waveID == wave)
            {
                endOfWave = false;
                // soundBank must be non-null when this reaches wave 9, which plays a cue.
                setWave(++wave, soundBank);

                
            }

            if (addInterval > minAddInterval)
            {
                // Moves addInterval 0.05% of the way toward 0.05 on each call, and stops once it
                // is at or below minAddInterval. From 2.0 the first step gives 1.999025, and
                // reaching 0.5 takes about 2930 calls.
                addInterval = 0.05f + (addInterval - 0.05f) * 0.9995f;
            }
            // (wave - 3) / 60 is integer division and gives 0 for waves 1 to 9. The devotion term
            // speeds the countdown for each level above 1, so at devotion 1 the countdown runs at
            // real time.
            addTicker += -dt + -(wave - 3) / 60 - (dt * ((devotion - 1) * Vars.devotionSpawnSpeedMult));


            if (!endOfWave || swarmReady)
            {
                if (!finished)
                {
                    waveLength += dt;

                    if (addTicker < 0.0f)
                    {
                        // The next wait is 1 s plus a random share of addInterval scaled by
                        // spawnSpeed. In wave 1 that is 1 to 3 s; by wave 8 spawnSpeed has fallen
                        // to about 0, so the wait is about 1 s.
                        addTicker = 1.0f + spawnSpeed * (float)rand.NextDouble() * addInterval;

                        // Trace with swarm off and maxWave 12: at count 12 this arms swarmReady
                        // and spawns nothing. The next tick spawns the boss (count 13), and the
                        // tick after releases the swarm (count 14). With swarm on, a 1-in-7 roll
                        // can also arm swarmReady at any count.
                        if ((swarm && rand.Next(0, 7) == 0)
                        || (!endOfWave && zombieCount == maxWave && !swarmReady))
                        {
                            swarmReady = true;
                            
                        }
                        else if (zombieCount == maxWave)
                        {
                            
                            // The boss is a Titan in wave 4, a Bruiser in wave 7 and an Ender in
                            // any other wave. It is counted, so the count moves past maxWave.
                            if (wave == 4 || wave == 7)
                            {
                                switch (wave)
                                {
                                    case 4: AddZombie(ZombieType.Titan, wave, true); break;
                                    case 7: AddZombie(ZombieType.Bruiser, wave, true); break;

                                }
                            }
                            else
                            {
                                AddZombie(ZombieType.Ender, wave, true);
                            }

                        }
                        else if (swarmReady)
                        {
                            setSwarm(swarmType, swarmCount, 1);
                            swarmReady = false;
                        }
                        else
                        {
                            AddZombie(level);
                        }
                    }
                }
            }
            

            for (int i = 0; i < kMaxZombies; ++i)
            {
                if (zombies[i] != null)
                {
                    // TubeUpdate runs first, so a zombie that dies in it is removed in this call
                    // and is neither moved nor added to physics.
                    zombies[i].TubeUpdate(dt, gibBarn);
                    if (!zombies[i].isAlive())
                    {
                        zombies[i] = null;
                    }
                    else
                    {
                        // The push is applied per call and not scaled by dt, so lane speed depends
                        // on the update rate.
                        zombies[i].body.pos.Y += 0.5f + (devotion * Vars.devotionTubeSpeedMult) * tubeSpeed;
                        physics.AddBody(zombies[i].body);
                    }
                }
            }
            // Physics holds only this call's live bodies: they are added above, then Apply and
            // Reset run.
            physics.Apply();
            physics.Reset();

            gibBarn.Update(dt);
        }

        /// <summary>
        /// Most cases adjust values relative to the previous wave, so these numbers assume waves
        /// are set in order from 1, and only case 1 sets them outright. In that order maxWave runs
        /// 12, 24, 36, 48, 60, 72, 84, 96, 108, and minAddInterval falls from 0.5 to 0.2. Waves
        /// past 9 match no case and keep the previous settings.
        /// </summary>
        public void setWave(int wave, SoundBank soundBank)
        {
            addInterval = 2.0f;
            waveLength = 0;
            switch (wave)
            {
                    
                case 1:
                    maxWave = 12;
                    minAddInterval = 0.50f;
                    spawnSpeed = 1;
                    swarm = false;
                    swarmCount = 15;
                    creepType = ZombieType.Creep;
                    swarmType = ZombieType.Creep;
                    for (int i = 0; i < zTypes.Length; i++)
                    {
                        zTypes[i] = ZombieType.Creep;
                    }
                    break;
                case 2:
                    maxWave += 12;
                    minAddInterval -= 0.025f;
                    spawnSpeed -= 0.1f;
                    endOfWave = false;
                    swarm = true;
                    
                    break;
                case 3:
                    maxWave += 12;
                    minAddInterval -= 0.025f;
                    spawnSpeed -= 0.1f;
                    endOfWave = false;
                    swarmCount += 5;
                    creepType = ZombieType.CreepBeta;
                    break;
                case 4:
                    maxWave += 12;
                    minAddInterval -= 0.05f;
                    spawnSpeed -= 0.2f;
                    tubeSpeed *= 1.1f;
                    endOfWave = false;
                    swarm = true;

                    for (int i = 0; i < zTypes.Length; i++)
                    {
                        zTypes[i] = ZombieType.Warrior;
                    }
                    break;
                case 5:
                    maxWave = 60;
                    minAddInterval -= 0.05f;
                    spawnSpeed -= 0.2f;
                    tubeSpeed *= 1.1f;
                    endOfWave = false;
                    swarmCount += 5;
                    swarm = true;
                    swarmType = ZombieType.CreepBeta;
                    
                    // Waves 5, 6 and 9 each add one special zombie as soon as the wave is set.
                    AddZombie(ZombieType.Exploder, 0, true);
                    
                    // The first 192 of 256 entries become Exploder and the rest keep Warrior from
                    // wave 4. A regular spawn is then an Exploder with chance 0.2 × 0.75 = 0.15.
                    for (int i = 0; i < (int)(zTypes.Length*0.75); i++)
                    {
                        zTypes[i] = ZombieType.Exploder;
                    }

                    creepType = ZombieType.CreepBeta;

                    break;
                case 6:
                    maxWave += 12;
                    minAddInterval -= 0.05f;
                    spawnSpeed -= 0.2f;
                    tubeSpeed *= 1.1f;
                    endOfWave = false;
                    swarmCount += 10;
                    AddZombie(ZombieType.Spitter, 0, true);

                    for (int i = 0; i < zTypes.Length; i++)
                    {
                        if(i < zTypes.Length/2)
                            zTypes[i] = ZombieType.Spitter;
                        else
                            zTypes[i] = ZombieType.CreepBeta;
                    }
                    break;
                case 7:
                    maxWave += 12;
                    minAddInterval -= 0.05f;
                    tubeSpeed *= 1.1f;
                    endOfWave = false;
                    swarm = true;

                    for (int i = 0; i < zTypes.Length; i++)
                    {
                        zTypes[i] = ZombieType.CreepAdv;
                    }
                    creepType = ZombieType.CreepAdv;
                    break;
                case 8:
                    maxWave += 12;
                    minAddInterval -= 0.05f;
                    spawnSpeed -= 0.2f;
                    tubeSpeed *= 1.1f;
                    endOfWave = false;
                    swarm = true;
                    swarmCount += 15;
                    swarmType = ZombieType.CreepAdv;
                    for (int i = 0; i < zTypes.Length; i++)
                    {
                        // The first 64 entries become Exploder and the remaining 192 become
                        // Spitter.
                        if (i < zTypes.Length / 4)
                            zTypes[i] = ZombieType.Exploder;
                        else
                            zTypes[i] = ZombieType.Spitter;
                    }
                    break;
                case 9:

                    maxWave += 12;
                    AddZombie(ZombieType.Knight, 0, true);
                    soundBank.PlayCue("Arthurs_Tears");
                    // finished stops all timed spawning in Update, but zombies already in the lane
                    // keep moving.
                    finished = true;
                    break;
            }
            // Next includes the lower bound and excludes the upper one: maxWave 12 gives Next(3,
            // 4), always 3, and maxWave 60 gives 15 to 19.
            giftCount = rand.Next(maxWave / 4, maxWave / 3);
        }


        /// <summary>
        /// Spawns count zombies of one creep type as a cluster sharing one random spawnDir. The
        /// whole group adds one to zombieCount and pushes the next regular spawn 3 s away. Members
        /// that find no free slot are skipped.
        /// </summary>
        public void setSwarm(ZombieType type, int count, int level)
        {
            addTicker = 3.0f;
            ++zombieCount;
            Vector2 swarmDir = ZombieGfx.Rotate(Vector2.UnitX, (float)((2 * Math.PI) * rand.NextDouble()));
            for (int j = 0; j < count; ++j)
            {

                for (int i = 0; i < kMaxZombies; ++i)
                {
                    if (zombies[i] == null)
                    {
                        // Members scatter to x 35 ± 7.5 and y -100 ± 4, and oldPos = pos gives
                        // them no initial pos - oldPos offset.
                        zombies[i] = new Zombie(35.0f + 15.0f * ((float)rand.NextDouble() - 0.5f), -100.0f + 8.0f * ((float)rand.NextDouble() - 0.5f));
                        zombies[i].body.oldPos = zombies[i].body.pos;
                        zombies[i].spawnDir = swarmDir;

                        switch (type)
                        {
                            case ZombieType.Creep: zombies[i].setCreep(0); break;
                            case ZombieType.CreepAdv: zombies[i].setCreepAdv(0); break;
                            case ZombieType.CreepBeta: zombies[i].setCreepBeta(0); break;
                            case ZombieType.CreepUlt: zombies[i].setCreepUlt(0); break;
                            default: break;
                        }

                        zombies[i].setAlive(true, null);
                        break;
                    }
                }
            }
        }

        public float BreakInterval
        {
            get { return breakInterval; }
            set { breakInterval = value; }
        }

        public float WaveLength
        {
            get { return waveLength; }
            set { waveLength = value; }
        }

        public int Wave
        {
            get { return wave; }
            set { wave = value; }
        }

        public int MaxWave
        {
            get { return maxWave; }
            set { maxWave = value; }
        }

        public float WaveReload
        {
            get { return waveReload; }
            set { waveReload = value; }
        }

        public float TubeSpeed
        {
            get { return tubeSpeed; }
            set { tubeSpeed = value; }
        }

        public Zombie[] Zombies
        {
            get { return zombies; }
            set { zombies = value; }
        }


        public void Draw(GraphicsDevice device, Texture2D entityTex, Texture2D shadowTex)
        {
            // The ground quad is added and drawn on every frame, and the batch is reset before the
            // next layer.
            groundGraphics.AddBox(Vector2.Zero, zGraphics.worldMax.X * Vector2.UnitX, zGraphics.worldMax.Y * Vector2.UnitY, Vector2.One, 0, new Color(0.05f, 0.2f, 0.35f));
            groundGraphics.Draw(device, simpleFx, null);
            groundGraphics.Reset();

            for (int i = 0; i < zombies.Length; i++)
            {
                if (zombies[i] != null)
                    zombies[i].DrawShadow(shadowGraphics, zombies[i].body.pos);
            }
            // Shadows go down after the ground and before the entities; each batch is drawn and
            // then reset in turn.
            shadowGraphics.Draw(device, simpleFx, shadowTex);
            shadowGraphics.Reset();

            // Four dark boxes at z 50 frame the lane. Two are built from the (-2, -2) corner, and
            // two from the far (70, 700) corner with negated edge vectors.
            zGraphics.AddBox(new Vector2(-2), 0.5f * zGraphics.worldMax.X * Vector2.UnitX, 2.0f * Vector2.UnitY, Vector2.One, 50, new Color(0.025f, 0.120f, 0.175f));
            zGraphics.AddBox(new Vector2(-2), 2.0f * Vector2.UnitX, 0.5f * zGraphics.worldMax.Y * Vector2.UnitY, Vector2.One, 50, new Color(0.025f, 0.120f, 0.175f));
            zGraphics.AddBox(new Vector2(zGraphics.worldMax.X, zGraphics.worldMax.Y), -0.5f * zGraphics.worldMax.X * Vector2.UnitX, -3.0f * Vector2.UnitY, Vector2.One, 50, new Color(0.025f, 0.120f, 0.175f));
            zGraphics.AddBox(new Vector2(zGraphics.worldMax.X, zGraphics.worldMax.Y), -3.0f * Vector2.UnitX, -0.5f * zGraphics.worldMax.Y * Vector2.UnitY, Vector2.One, 50, new Color(0.025f, 0.120f, 0.175f));

                      
            for (int i = 0; i < kMaxZombies; ++i)
            {
                if (zombies[i] != null)
                {
                    zombies[i].Draw(zGraphics);

                }
            }
            gibBarn.Draw(zGraphics);
            // Walls, zombies and gibs are drawn together in one entity batch with entityTex.
            zGraphics.Draw(device, entityFx, entityTex);
            zGraphics.Reset();
        }
    }
}
