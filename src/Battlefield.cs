/*
 * Runs one battle arena: it owns the knight, fixed pools of zombie and explosion slots, the
 * physics, the particle, gib, mist and damage-ring effects, the audio, and several ZGraphics
 * batches that share one world-to-screen mapping. The constructor allocates all of it, but
 * Initialize must run before Update or Draw, because only Initialize fills the zombie and
 * explosion arrays. Each frame, Update moves queued zombies into free slots and advances the
 * knight, explosions and zombies. It hands their bodies to physics and the mist grid, and queues
 * their boxes in worldGraphics. DestructiveDraw then stamps gibs and particles permanently onto
 * the ground canvas. Draw renders the ground, shadows, the queued world geometry, the boss glow,
 * mist and lighting, and resets each batch it draws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez
{
    class Battlefield
    {
        /// <summary>
        /// Capacity of zombieList. Once every slot holds a live zombie, a queued zombie that is not
        /// an Ender finds no slot and is dropped.
        /// </summary>
        public const int kMaxZombies = 2048;
        /// <summary>
        /// Length of explosionList. Slot index i also indexes knight.Immunity and each zombie's
        /// ExplosionImmunity, so those arrays need at least this many entries.
        /// </summary>
        public const int kMaxExplosions = 16;

        /// <summary>
        /// Shared source for the damage rolls and for picking a voice line.
        /// </summary>
        System.Random rand;

        /// <summary>
        /// Bodies are added to it afresh every unpaused frame, resolved by Apply and cleared by
        /// Reset at the end of that frame.
        /// </summary>
        Physics physics;

        /// <summary>
        /// Main batch. Its worldMin/worldMax box sets the knight's bounds, spawn placement and
        /// mouse mapping, and every other batch and the canvas copy that box.
        /// </summary>
        public ZGraphics worldGraphics;
        ZGraphics groundGraphics;
        ZGraphics shadowGraphics;
        ZGraphics glowGraphics;
        ZGraphics lightGraphics;
        Microsoft.Xna.Framework.Graphics.Effect simpleFx;
        Microsoft.Xna.Framework.Graphics.Effect entityFx;
        Microsoft.Xna.Framework.Graphics.Effect lightFx;
        /// <summary>
        /// Ground texture that keeps what is stamped on it across frames. Initialize paints it with
        /// groundColor, and DestructiveDraw adds gibs and particles.
        /// </summary>
        Canvas canvas;
        ParticleBarn particleBarn;
        GibBarn gibBarn;
        MistBarn mistBarn;

        public Knight knight;
        public Explosion[] explosionList;
        public Sound soundList;
        public Zombie[] zombieList;
        public Color groundColor;
        /// <summary>
        /// 1 while the knight's health is above zero, otherwise 0. It is refreshed only on unpaused
        /// frames.
        /// </summary>
        public int knightAliveCount;
        /// <summary>
        /// Recounted from zero on every unpaused frame. Only zombies still alive after their own
        /// Update are counted.
        /// </summary>
        public int zombieAliveCount;

        DamageRingBarn damageRingBarn;

        // Sound implementation
        public Microsoft.Xna.Framework.Audio.AudioEngine audioEngine;
        Microsoft.Xna.Framework.Audio.WaveBank waveBank;
        public Microsoft.Xna.Framework.Audio.SoundBank soundBank;

        /// <summary>
        /// Queued zombies are moved into the arena only while this is kActive.
        /// </summary>
        BattlefieldState state;
        public bool doSound;
        public bool doMist;
        /// <summary>
        /// Either pause flag skips the whole simulation step, but Update still queues entity
        /// drawing, so the scene stays visible.
        /// </summary>
        public bool levelPause;
        public bool forcePause;

        public Battlefield(Microsoft.Xna.Framework.Graphics.GraphicsDevice device, Vector3 screenMin, Vector3 screenMax, 
            Microsoft.Xna.Framework.Graphics.Effect simpleFx, Microsoft.Xna.Framework.Graphics.Effect entityFx,
            Microsoft.Xna.Framework.Graphics.Effect lightFx, Microsoft.Xna.Framework.Graphics.Effect blurFx, Microsoft.Xna.Framework.Graphics.Texture2D mistTex)
        {
            rand = new System.Random();

            physics = new Physics();
            // The physics bounds enclose the world box (30..770 by 35..735) with margin on every
            // side.
            physics.boundMin = new Vector2(-100.0f, -100.0f);
            physics.boundMax = new Vector2(900.0f, 900.0f);
            physics.hashSize = 20.0f;

            // groundGraphics and lightGraphics below get room for a single box, since each adds
            // one full-world quad per frame.
            worldGraphics = new ZGraphics(device, 6 * 14336, 6 * 30720);
            worldGraphics.worldMin = new Vector3(30.0f, 35.0f, -100.0f);
            worldGraphics.worldMax = new Vector3(770.0f, 735.0f, 100.0f);
            worldGraphics.screenMin = screenMin;
            worldGraphics.screenMax = screenMax;

            // Each secondary batch copies worldGraphics' world and screen box so that all layers
            // line up on screen.
            groundGraphics = new ZGraphics(device, 4, 2 * 3);
            groundGraphics.worldMin = worldGraphics.worldMin;
            groundGraphics.worldMax = worldGraphics.worldMax;
            groundGraphics.screenMin = worldGraphics.screenMin;
            groundGraphics.screenMax = worldGraphics.screenMax;

            shadowGraphics = new ZGraphics(device, 4 * 4096, 6 * 4096);
            shadowGraphics.worldMin = worldGraphics.worldMin;
            shadowGraphics.worldMax = worldGraphics.worldMax;
            shadowGraphics.screenMin = worldGraphics.screenMin;
            shadowGraphics.screenMax = worldGraphics.screenMax;

            glowGraphics = new ZGraphics(device, 4 * 128, 2 * 3 * 128);
            glowGraphics.worldMin = worldGraphics.worldMin;
            glowGraphics.worldMax = worldGraphics.worldMax;
            glowGraphics.screenMin = worldGraphics.screenMin;
            glowGraphics.screenMax = worldGraphics.screenMax;
            
            lightGraphics = new ZGraphics(device, 4, 2 * 3);
            lightGraphics.worldMin = worldGraphics.worldMin;
            lightGraphics.worldMax = worldGraphics.worldMax;
            lightGraphics.screenMin = worldGraphics.screenMin;
            lightGraphics.screenMax = worldGraphics.screenMax;

            this.simpleFx = simpleFx;
            this.entityFx = entityFx;
            this.lightFx = lightFx;
            
            canvas = new Canvas(device, blurFx, 1024 * 44, 1024 * 84, worldGraphics.worldMin, worldGraphics.worldMax, worldGraphics.screenMin, worldGraphics.screenMax);
            particleBarn = new ParticleBarn();
            gibBarn = new GibBarn();
            mistBarn = new MistBarn(device, worldGraphics, simpleFx, mistTex);
            // This knight sits at the origin only until Initialize replaces it with one at the
            // world centre.
            knight = new Knight(0.0f, 0.0f, worldGraphics.worldMin.X, worldGraphics.worldMin.Y, worldGraphics.worldMax.X, worldGraphics.worldMax.Y);
            // Both arrays hold nulls until Initialize fills every slot.
            zombieList = new Zombie[kMaxZombies];
            explosionList = new Explosion[kMaxExplosions];
            damageRingBarn = new DamageRingBarn();

            // Initialize audio
            audioEngine = new Microsoft.Xna.Framework.Audio.AudioEngine("Content/xactZombiez.xgs");
            // The wave bank and sound bank both load against audioEngine. Cues are played through
            // soundBank, and Update advances the engine with audioEngine.Update.
            waveBank = new Microsoft.Xna.Framework.Audio.WaveBank(audioEngine, "Content/myWaveBank.xwb");
            soundBank = new Microsoft.Xna.Framework.Audio.SoundBank(audioEngine, "Content/mySoundBank.xsb");

            state = BattlefieldState.kActive;

            // doSound is not set here, so it keeps the field default false until a caller turns it
            // on.
            doMist = true;
            levelPause = false;
            forcePause = false;
        }

        public BattlefieldState GetState()
        {
            return state;
        }

        /// <summary>
        /// Boss aura drawn as four rotating, colour-cycling boxes around pos. Battlefield moves it
        /// onto the boss and ramps its opacity.
        /// </summary>
        struct Glow
        {
            public Vector2 pos;
            public float scale;
            public Color minColor;
            public Color maxColor;
            /// <summary>
            /// Accumulated time that drives the rotation and the colour cycling.
            /// </summary>
            public float ticker;
            public float opacity;

            public void Update(float dt)
            {
                ticker += dt;
            }

            public void Draw(ZGraphics zGraphics)
            {
                // At zero opacity nothing is added, so a faded-out aura costs no geometry.
                if (opacity <= 0.0f)
                {
                    return;
                }

                for (int i = 0; i < 4; ++i)
                {
                    // Each layer turns faster (rate 0.5*(2+i)) and starts at phase i*i, and odd
                    // layers spin the other way. For example, with ticker 2 and i 1, theta =
                    // 0.5*2*3 + 1 = 4, which is negated to -4.
                    float theta = 0.5f * ticker * (2 + i) + i * i;
                    theta = (i % 2 == 0) ? theta : -theta;
                    // The size factor swings between 0.5 and 1 as the sine maps from -1..1 onto
                    // 0..1.
                    float scaleAdd = MathHelper.Lerp(0.5f, 1.0f, 0.5f * (1.0f + (float)System.Math.Sin(theta * 1.32f)));

                    // Each channel swings between minColor and maxColor at its own frequency
                    // (1.32, 2.32 or 3.32), so the hue drifts rather than pulsing uniformly.
                    byte r = (byte)MathHelper.Lerp(minColor.R, maxColor.R, 0.5f * (1.0f + (float)System.Math.Sin(theta * 1.32f)));
                    byte g = (byte)MathHelper.Lerp(minColor.G, maxColor.G, 0.5f * (1.0f + (float)System.Math.Sin(theta * 2.32f)));
                    byte b = (byte)MathHelper.Lerp(minColor.B, maxColor.B, 0.5f * (1.0f + (float)System.Math.Sin(theta * 3.32f)));

                    // The box centre sits a quarter of its size out from pos along theta, so each
                    // layer orbits the boss slightly.
                    Vector2 projPos = pos + ZombieGfx.Rotate(0.25f * scale * scaleAdd * Vector2.UnitX, theta);
                    Vector2 offset = ZombieGfx.Rotate(scale * scaleAdd * Vector2.UnitX, theta);
                    // scale2 is offset rotated by 90 degrees, which gives a square box turned to
                    // theta.
                    Vector2 scale2 = new Vector2(-offset.Y, offset.X);
                    // Alpha reaches at most 63 at full opacity, so the four overlapping layers
                    // stay translucent.
                    zGraphics.AddBox(projPos, offset, scale2, Vector2.Zero, 0.5f, new Color(r, g, b, (byte)(opacity * 63.0f)));
                }
            }
        }

        Glow glow;
        /// <summary>
        /// Additive blend: the source is weighted by its alpha and added onto the destination, so
        /// the glow only brightens.
        /// </summary>
        static readonly Microsoft.Xna.Framework.Graphics.BlendState glowBlend = new Microsoft.Xna.Framework.Graphics.BlendState
        {
            ColorSourceBlend = Microsoft.Xna.Framework.Graphics.Blend.SourceAlpha,
            AlphaSourceBlend = Microsoft.Xna.Framework.Graphics.Blend.SourceAlpha,
            ColorDestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.One,
            AlphaDestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.One
        };

        /// <summary>
        /// Resets the arena for a new battle and must run before Update and Draw. It centres a
        /// fresh knight, refills every explosion and zombie slot, clears the ground canvas and
        /// rebinds the damage rings to physics.
        /// </summary>
        public void Initialize(Microsoft.Xna.Framework.Graphics.GraphicsDevice device, ContentList contentList)
        {
            particleBarn.Initialize();
            gibBarn.Initialize();
            mistBarn.Initialize();
            // The new knight starts at the world centre, for example (400, 385) for the 30..770 by
            // 35..735 box.
            knight = new Knight(0.5f * (worldGraphics.worldMin.X + worldGraphics.worldMax.X), 0.5f * (worldGraphics.worldMin.Y + worldGraphics.worldMax.Y), worldGraphics.worldMin.X, worldGraphics.worldMin.Y, worldGraphics.worldMax.X, worldGraphics.worldMax.Y);

            for (int i = 0; i < explosionList.Length; ++i)
            {
                explosionList[i] = new Explosion(new Vector2(0.0f, 0.0f), 0.0f, 0.0f);
            }

            // Every slot gets a placeholder zombie, so the per-frame loops never meet a null
            // entry. A slot is reused once its zombie reports not alive.
            for (int i = 0; i < zombieList.Length; ++i)
            {
                zombieList[i] = new Zombie(1000.0f, 1000.0f);
            }

            groundColor = new Color(0.2f, 0.4f, 0.1f);

            // This 1000x1000 box covers the whole world area in groundColor and wipes earlier
            // stamps off the canvas.
            canvas.zGraphics.AddBox(new Vector2(0.0f, 0.0f), 
                new Vector2(1000.0f, 0.0f),
                new Vector2(0.0f, 1000.0f), 
                new Vector2(1.0f, 1.0f), 0.0f, groundColor);

            canvas.Commit(device, entityFx, null);

            // The knight starts alive and the zombie count starts at zero; Update refreshes both
            // on unpaused frames.
            knightAliveCount = 1;
            zombieAliveCount = 0;

            damageRingBarn.Initialize(physics);

            // Sound Implementation
            soundBank.PlayCue("knight_speech1");
            soundList = new Sound(contentList);
            state = BattlefieldState.kActive;
            levelPause = false;
            forcePause = false;


            // The aura starts fully faded. It ramps in only once a boss is found.
            glow.opacity = 0.0f;
        }

        public void Update(float dt, Microsoft.Xna.Framework.Graphics.GraphicsDevice device, ZombieQueue zombieQueue, Input input)
        {
            // Mist work is split: it is kicked off here at the start of the frame and synced at
            // the end.
            if (doMist)
            {
                mistBarn.UpdateKick(dt);
            }

            // Stats are refreshed before the mouse handling below uses the knight.
            knight.refreshStats();

            // This runs every frame, paused or not, so the game can react to input during a pause.
            input.UpdateMouse(worldGraphics.worldMin.X, worldGraphics.worldMin.Y,
                worldGraphics.worldMax.X, worldGraphics.worldMax.Y, zombieList, knight, zombieQueue.getCount(), soundBank, zombieQueue);

            if (!levelPause && !forcePause)
            {
                knight.Update(dt, zombieList, zombieQueue, damageRingBarn, explosionList, soundList, particleBarn, gibBarn, mistBarn, soundBank, input);

                // The knight stirs the mist over twice its radius. The push is 0.05 times its
                // movement since the last step.
                mistBarn.PushGrid(knight.body.pos, 2.0f * knight.body.rad, 0.05f * (knight.body.pos - knight.body.oldPos), 0.0f);
                physics.AddBody(knight.body);

                // A knight at zero health stays in physics and keeps updating, but it is counted
                // as not alive.
                knightAliveCount = (knight.getHealth() > 0) ? 1 : 0;

                if (state == BattlefieldState.kActive)
                {
                    Zombie z;

                    // Each queued zombie goes into the first dead slot; with no free slot it is
                    // dropped, except an Ender, which takes the first live creep's slot (slot 0's
                    // with no creep).
                    while ((z = zombieQueue.ExtractZombie()) != null)
                    {
                        // Only an Ender looks for a creep to replace, and it stops looking at the
                        // first creep it finds.
                        bool seekingCreep = false;

                        // target for killing off
                        int target = 0;

                        // To ensure that any Ender orb will always make it to the battlefield, it'll kill off ALL CREEPS if none are available.
                        // Thus, Enders should be called on last.

                        // First, determine if type is Ender
                        if (z.ZombieType == ZombieType.Ender)
                        {
                            seekingCreep = true;
                        }

                        // Slots are scanned in order, so a queued zombie fills the lowest free
                        // index.
                        for (int i = 0; i < zombieList.Length; ++i)
                        {
                            // For an Ender, the first alive creep-type slot is chosen as target.
                            if (seekingCreep && zombieList[i].isAlive())
                            {
                                // Grab one of the alive zombies
                                if (zombieList[i].ZombieType == ZombieType.Creep || zombieList[i].ZombieType == ZombieType.CreepAdv ||
                                    zombieList[i].ZombieType == ZombieType.CreepUlt || zombieList[i].ZombieType == ZombieType.CreepBeta)
                                {
                                    target = i;
                                    seekingCreep = false;
                                }
                            }

                            // When an Ender reaches the last slot and that slot is alive, the
                            // arena is full. The target slot is killed and the scan jumps back to
                            // it. For example, if the first live creep is in slot 7, slot 7 is
                            // freed and the Ender takes it in the same pass.
                            if (z.ZombieType == ZombieType.Ender && i == zombieList.Length - 1 && zombieList[i].isAlive())
                            {
                                // kill off one of the zombies if nothing found, and take its slot
                                zombieList[target].setAlive(false, soundBank);
                                i = target;
                            }

                            if (!zombieList[i].isAlive())
                            {
                                zombieList[i] = z;
                                // Places the new zombie inside the world box and marks it alive.
                                zombieList[i].setQueued(true, worldGraphics.worldMin.X, worldGraphics.worldMin.Y, worldGraphics.worldMax.X, worldGraphics.worldMax.Y);
                                zombieList[i].setAlive(true, soundBank);
                                // The new zombie starts out facing the knight.
                                zombieList[i].dir = Vector2.Normalize(knight.body.pos - zombieList[i].body.pos);

                                // A deployed Ender flags the knight, pauses the knight's own lines
                                // for 3 seconds and plays a roar that depends on its SubType.
                                if (zombieList[i].ZombieType == ZombieType.Ender)
                                {
                                    knight.EnderDeployed = true;
                                    knight.SoundPause = 3.0f;
                                    soundBank.PlayCue("knight_ender");
                                    if (zombieList[i].SubType == ZombieType.Titan)
                                        soundBank.PlayCue("titan_roar2");
                                    if (zombieList[i].SubType == ZombieType.Spitter)
                                        soundBank.PlayCue("spitter_roar");
                                }

                                if (zombieList[i].ZombieType == ZombieType.Knight)
                                {
                                    knight.SoundPause = 5.0f;
                                    zombieList[i].SoundPause = 5.5f;
                                    // rand.Next(0, 2) returns 0 or 1 because the upper bound is
                                    // exclusive, so the two lines are equally likely.
                                    switch (rand.Next(0, 2))
                                    {
                                        case 0:
                                            soundBank.PlayCue("knight_zknight");
                                            break;
                                        case 1:
                                            soundBank.PlayCue("knight_zknight2");
                                            break;
                                    }
                                }

                                // A queued zombie takes one slot, then the next one is pulled from
                                // the queue.
                                break;
                            }
                        }
                    }
                }

                particleBarn.Update(dt);
                gibBarn.Update(dt);

                // The audio engine is updated only on unpaused frames.
                audioEngine.Update();

                if (doSound)
                {
                    soundList.Update();
                }

                // Each live explosion may hit the knight and every live zombie, and then it pushes
                // the mist.
                for (int i = 0; i < explosionList.Length; ++i)
                {
                    if (explosionList[i].Alive)
                    {
                        explosionList[i].Update(dt, soundBank);

                        // given explosion and offset
                        // explosions will not go over an offset distance over a knight.
                        // it has to be dropped at that distance.
                        if (knight.Immunity[i] <= 0.0f)
                        {
                            // determine hit for knight
                            float radSum = explosionList[i].Radius + knight.body.rad;
                            // A hit happens when the centres are closer than the summed radii. For
                            // example, with radius 40 and knight radius 10, a distance of 45 gives
                            // 45 - 50 < 0, so it hits.
                            Vector2 diffPos = explosionList[i].Pos - knight.body.pos;
                            float dist = diffPos.Length();

                            // determine knight's health
                            if ((dist - radSum) < 0 && knight.isAlive())
                            {
                                // Damage is truncated to an int, and the roll is an int from d to
                                // 2d-1. For example, Damage 10.7 gives Next(10, 20), which is
                                // 10..19. Damage below 1 gives Next(0, 0), which is 0.
                                float damage = rand.Next((int)explosionList[i].Damage, (int)explosionList[i].Damage * 2);
                                knight.TakeDamage(damage, explosionList[i].Pos, particleBarn, soundBank);
                                // While this stays above zero, this explosion slot skips the
                                // knight.
                                knight.Immunity[i]++;
                            }
                        }

                        // count this zombie as immune if it was hit by an exploder
                        for (int j = 0; j < zombieList.Length; ++j)
                        {
                            if (zombieList[j].isAlive() && zombieList[j].ExplosionImmunity[i] <= 0.0f)
                            {
                                float radSum = explosionList[i].Radius + zombieList[j].getRadius();
                                Vector2 diffPos = explosionList[i].Pos - zombieList[j].body.pos;
                                float dist = diffPos.Length();

                                if ((dist - radSum) < 0)
                                {
                                    // Zombies take five to ten times the base damage. For example,
                                    // Damage 10 gives a roll of 50..99.
                                    float damage = rand.Next((int)explosionList[i].Damage * 5, (int)explosionList[i].Damage * 10);
                                    zombieList[j].TakeDamage(damage, explosionList[i].Pos, soundList, particleBarn, soundBank);
                                    // The immunity added is scaled by frame time. For example, dt
                                    // 0.016 gives 0.08.
                                    zombieList[j].ExplosionImmunity[i] += dt * 5;

                                    // The knight gains experience from any zombie this blast
                                    // brings to zero or below.
                                    if (zombieList[j].Health <= 0)
                                    {
                                        knight.TotalExp += zombieList[j].getExpValue();
                                    }
                                }
                            }
                        }

                        // A blast pushes the mist outward over its radius, with a repel of 0.15
                        // times its damage.
                        mistBarn.PushGrid(explosionList[i].Pos, explosionList[i].Radius, Vector2.Zero, 0.15f * explosionList[i].Damage);
                    }
                }

                zombieAliveCount = 0;

                for (int i = 0; i < zombieList.Length; ++i)
                {
                    if (zombieList[i].isAlive())
                    {
                        zombieList[i].Update(dt, knight, particleBarn, gibBarn, zombieList, explosionList, soundList, zombieQueue, soundBank);

                        // A zombie can die during its own Update, so only survivors reach the
                        // mist, physics and the alive count.
                        if (zombieList[i].isAlive())
                        {
                            mistBarn.PushGrid(zombieList[i].body.pos, zombieList[i].body.rad, 0.05f * (zombieList[i].body.pos - zombieList[i].body.oldPos), 0.0f);
                            physics.AddBody(zombieList[i].body);
                            zombieAliveCount++;
                        }
                    }
                }

                if (levelPause)
                {
                    input.UpdateMouse(worldGraphics.worldMin.X, worldGraphics.worldMin.Y,
                        worldGraphics.worldMax.X, worldGraphics.worldMax.Y);
                }

                // Damage rings act on the bodies added this frame. Then physics resolves those
                // bodies and clears them, so they must be re-added next frame.
                damageRingBarn.Update(physics);
                physics.Apply();
                physics.Reset();
            }

            // Entity boxes are queued into worldGraphics even while paused. Draw flushes and
            // resets that batch.
            for (int i = 0; i < explosionList.Length; ++i)
            {
                if (explosionList[i].Alive)
                {
                    explosionList[i].Draw(worldGraphics);
                }
            }

            for (int i = 0; i < zombieList.Length; ++i)
            {
                if (zombieList[i].isAlive())
                {
                    zombieList[i].Draw(worldGraphics);
                }
            }

            if (knight.isAlive())
            {
                knight.Draw(worldGraphics);
            }

            // Leaving the leveling screen always unpauses the level and makes the state kActive
            // again.
            if (!input.isLeveling())
            {
                levelPause = false;
                state = BattlefieldState.kActive;
            }

            // Iterate through all zombies to find a boss
            bool bossPresent = false;
            // The first live Ender or Knight-type zombie, in slot order, becomes the boss. Its
            // position drives the aura, the shadow blend in Draw and the second light.
            for (int i = 0; i < zombieList.Length; ++i)
            {
                if (zombieList[i].isAlive())
                {
                    // set up colors of aura
                    if (ZombieType.Ender == zombieList[i].ZombieType)
                    {
                        bossPresent = true;
                        glow.minColor = new Color(255, 191, 127);
                        glow.maxColor = new Color(255, 255, 191);
                    }
                    else if (ZombieType.Knight == zombieList[i].ZombieType)
                    {
                        bossPresent = true;
                        glow.minColor = new Color(127, 32, 255);
                        glow.maxColor = new Color(255, 127, 255);
                    }

                    if (bossPresent)
                    {
                        glow.pos = zombieList[i].body.pos;
                        glow.scale = 100.0f;
                        break;
                    }
                }
            }

            // update aura opacity, dependent on the presence of a boss
            glow.opacity = MathHelper.Clamp(glow.opacity + (bossPresent ? dt : -dt), 0.0f, 1.0f);

                // glow.pos changes only while a boss is present, so after a boss dies the aura and
                // light fade out where it stood. The opacity above moves by dt per frame, so a
                // full fade takes one second.
                glow.Update(dt);
            if (doMist)
            {
                mistBarn.UpdateSync();
            }
        }

        /// <summary>
        /// Stamps this frame's gibs and particles permanently into the ground canvas, then lets the
        /// mist do its own pass. Draw samples canvas.Texture for the ground, so stamps committed
        /// here show in a Draw that follows.
        /// </summary>
        public void DestructiveDraw(Microsoft.Xna.Framework.Graphics.GraphicsDevice device,
            Microsoft.Xna.Framework.Graphics.Texture2D entityTex)
        {
            gibBarn.DrawStamps(canvas.zGraphics);
            particleBarn.DrawStamps(canvas.zGraphics);
            canvas.Commit(device, entityFx, entityTex);

            if (doMist)
            {
                mistBarn.DestructiveDraw(device);
            }
        }

        public void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice device,
            Microsoft.Xna.Framework.Graphics.Texture2D entityTex, Microsoft.Xna.Framework.Graphics.Texture2D shadowTex,
            Microsoft.Xna.Framework.Graphics.Texture2D glowTex, Microsoft.Xna.Framework.Graphics.Texture2D noiseTex)
        {
            // Depth testing is off for the ground and shadows and restored for world geometry. It
            // is off again for the glow, mist and light, and restored at the end.
            Microsoft.Xna.Framework.Graphics.DepthStencilState prevBuf = device.DepthStencilState;
            device.DepthStencilState = ZGraphics.noDepthBuffer;

            Vector3 diff = groundGraphics.worldMax - groundGraphics.worldMin;
            Vector2 worldCorner = new Vector2(groundGraphics.worldMin.X, groundGraphics.worldMin.Y);
            // These map screen coordinates from -1..1 onto 0..1. For example, screenMin.X = -1 and
            // screenMax.Y = 1 give (0, 1).
            Vector2 screenTopLeft = 0.5f * (Vector2.One + new Vector2(groundGraphics.screenMin.X, groundGraphics.screenMax.Y));
            Vector2 screenBotRight = 0.5f * (Vector2.One + new Vector2(groundGraphics.screenMax.X, groundGraphics.screenMin.Y));

            // The canvas texture is drawn across the world area, using the screen-derived
            // coordinates for its corners.
            groundGraphics.AddBox(worldCorner, 0.5f * diff.X * Vector2.UnitX, 0.5f * diff.Y * Vector2.UnitY, Vector2.One, 0.0f, Color.White, screenTopLeft, screenBotRight);
            groundGraphics.Draw(device, simpleFx, canvas.Texture);
            groundGraphics.Reset();

            for (int i = 0; i < zombieList.Length; ++i)
            {
                if (zombieList[i].isAlive())
                {
                    // Each zombie's shadow is cast from a blend of the knight and the glow,
                    // weighted by inverse squared distance. The glow's weight is scaled by its
                    // opacity, and 0.00001 keeps the weights finite at zero distance.
                    Vector2 dir0 = zombieList[i].body.pos - knight.Pos;
                    Vector2 dir1 = zombieList[i].body.pos - glow.pos;
                    float len0 = 1.0f / (0.00001f + dir0.LengthSquared());
                    float len1 = glow.opacity / (0.00001f + dir1.LengthSquared());
                    // For example, a zombie 10 from the knight and 20 from a full glow gets
                    // weights 0.01 and 0.0025, which is 80% knight and 20% glow. At opacity 0 the
                    // shadow comes from the knight alone.
                    Vector2 mixedPos = (len0 * knight.Pos + len1 * glow.pos) / (len0 + len1);

                    zombieList[i].DrawShadow(shadowGraphics, mixedPos);
                }
            }

            Vector2 knightCorner = knight.body.pos;
            // The knight's shadow box is three times its body radius.
            float diameter = 3.0f * knight.body.rad;

            shadowGraphics.AddBox(knightCorner, new Vector2(diameter, 0.0f), new Vector2(0.0f, diameter), Vector2.Zero, 0.5f, new Color(0, 0, 0, 255));
            shadowGraphics.Draw(device, simpleFx, shadowTex);
            shadowGraphics.Reset();

            device.DepthStencilState = prevBuf;


            // Draw boundaries
            worldGraphics.AddBox(new Vector2(worldGraphics.worldMin.X - 2.0f, worldGraphics.worldMin.Y - 2.0f), 0.50f * worldGraphics.worldMax.X * Vector2.UnitX, 2.0f * Vector2.UnitY, Vector2.One, 50, new Color(0.1f, 0.2f, 0.05f));
            worldGraphics.AddBox(new Vector2(worldGraphics.worldMin.X - 2.0f, worldGraphics.worldMin.Y - 2.0f), 2.0f * Vector2.UnitX, 0.50f * worldGraphics.worldMax.Y * Vector2.UnitY, Vector2.One, 50, new Color(0.1f, 0.2f, 0.05f));
            // The far two edges are anchored at worldMax and extend backwards along negative axes.
            worldGraphics.AddBox(new Vector2(worldGraphics.worldMax.X, worldGraphics.worldMax.Y), -0.50f * worldGraphics.worldMax.X * Vector2.UnitX, -3.0f * Vector2.UnitY, Vector2.One, 50, new Color(0.1f, 0.2f, 0.05f));
            worldGraphics.AddBox(new Vector2(worldGraphics.worldMax.X, worldGraphics.worldMax.Y), -3.0f * Vector2.UnitX, -0.50f * worldGraphics.worldMax.Y * Vector2.UnitY, Vector2.One, 50, new Color(0.1f, 0.2f, 0.05f));

            // Particles and gibs join the entity boxes queued in Update. The whole batch is drawn
            // with entityTex and then reset.
            particleBarn.Draw(worldGraphics);
            gibBarn.Draw(worldGraphics);
            worldGraphics.Draw(device, entityFx, entityTex);
            worldGraphics.Reset();

            device.DepthStencilState = ZGraphics.noDepthBuffer;

            Microsoft.Xna.Framework.Graphics.BlendState tempBlend = device.BlendState;
            // The glow is drawn with additive blending, and the previous blend state is restored
            // right after.
            device.BlendState = glowBlend;

            // Draw the glowing Ender
            glow.Draw(glowGraphics);
            glowGraphics.Draw(device, simpleFx, glowTex);
            glowGraphics.Reset();

            device.BlendState = tempBlend;


            if (doMist)
            {
                mistBarn.Draw(device);
            }

            // The light shader gets two point lights. The knight's light is always at strength 30.
            // The boss glow's light is scaled by opacity, so it is zero when no boss has been
            // seen.
            lightFx.Parameters["lightPos0"].SetValue(knight.Pos);
            lightFx.Parameters["lightStrength0"].SetValue(30.0f);

            lightFx.Parameters["lightPos1"].SetValue(glow.pos);
            lightFx.Parameters["lightStrength1"].SetValue(30.0f * glow.opacity);

            // The lighting is the same full-world quad as the ground, drawn with the light effect
            // and the noise texture.
            lightGraphics.AddBox(worldCorner, 0.5f * diff.X * Vector2.UnitX, 0.5f * diff.Y * Vector2.UnitY, Vector2.One, 0.0f, Color.White, screenTopLeft, screenBotRight);
            lightGraphics.Draw(device, lightFx, noiseTex);
            lightGraphics.Reset();

            device.DepthStencilState = prevBuf;
        }
    }
}
