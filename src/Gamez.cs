/*
 * Runs the whole game frame from Draw, while Update only checks for exit. Each active frame, Draw
 * plays the logo until it is done, then handles menu requests: score submission, new game and
 * play. During play it updates and draws the battlefield and zombie queue, passes wave and
 * run-time values to the UI, respawns a dead knight with his stats carried over, and switches the
 * menu to the score screen once a finished run has held for a cooldown. LoadContent must run
 * first, since it creates every object Draw uses. KnightGfx builds a knight from BodyPart pieces
 * that its Update places from position, facing, speed, swing timing and health.
 */
using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Zombiez {
    /// <summary>
    /// Game state is spread over flags that Draw reads and writes each frame: menu.newGame,
    /// menu.play, levelPause and ui.leveling, with the order inside Draw deciding which frame sees
    /// each change.
    /// </summary>
    public class Gamez : Microsoft.Xna.Framework.Game {
        public GraphicsDeviceManager graphics;
        public ContentList contentList;

        private Options options;

        /// <summary>
        /// Clear-colour channels used behind the battlefield; they only ever decrease, sliding
        /// toward a floor that drops with each wave, so the sky darkens as the run goes on.
        /// </summary>
        float Red = 0.1f;
        float Green = 0.1f;
        float Blue = 0.2f;

        /// <summary>
        /// Off-screen target a third of the viewport in each axis; when reduceResolution is on, the
        /// game is drawn here and then stretched back to the screen by upscaleGraphics.
        /// </summary>
        RenderTarget2D miniRt;
        ZGraphics upscaleGraphics;
        bool reduceResolution;
        /// <summary>
        /// True while the UI is in its levelling screen; it stops run time, wave timing and zombie
        /// updates, and is read back from ui.leveling at the end of each play frame.
        /// </summary>
        bool levelPause;

        public SpriteBatch SpriteBatch {
            get { return spriteBatch; }
        }

        PistachioLogo logo;
        SpriteBatch spriteBatch;
        Menu menu;
        LevelMenu levelMenu;
        Battlefield battlefield;
        ZombieQueue zombieQueue;
        Input input;
        UI ui;
        CardList cardList;
        RunStats runStats;

        /// <summary>
        /// Seconds a finished run must stay finished before the menu switches to the score screen.
        /// </summary>
        const float kGameOverCooldownTime = 2.0f;
        /// <summary>
        /// Counts down from kGameOverCooldownTime only while the run is finished, and is reset to
        /// it when the score screen opens.
        /// </summary>
        float gameOverCooldown;

        public Gamez() {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize() {
            // Raises the thread-pool minimum to eight worker and eight I/O threads, so the pool
            // creates that many on demand without its gradual ramp-up delay.
            ThreadPool.SetMinThreads(8, 8);

            graphics.PreferMultiSampling = true;
            graphics.SynchronizeWithVerticalRetrace = true;
            // With this 892x768 back buffer, miniRt is created by integer division at 297x256.
            graphics.PreferredBackBufferWidth = 892;
            graphics.PreferredBackBufferHeight = 768;
            graphics.ApplyChanges();

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent() {
            contentList = new ContentList();
            contentList.LoadContent(Content);
            ZGraphics.defaultTexture = contentList.white;

            options = new Options();
            options.Load("Options.xml");

            // Sized from the viewport at load time, so a later change of window size does not
            // resize it.
            miniRt = new RenderTarget2D(GraphicsDevice, GraphicsDevice.Viewport.Width/3, GraphicsDevice.Viewport.Height/3, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.DiscardContents);

            // Maps the world unit square [0,1] onto clip space [-1,1], so a box given in 0..1
            // coordinates covers the full screen; this is what the upscale step relies on.
            upscaleGraphics = new ZGraphics(GraphicsDevice, 4, 6);
            upscaleGraphics.worldMin = Vector3.Zero;
            upscaleGraphics.worldMax = Vector3.One;
            upscaleGraphics.screenMin = -Vector3.One;
            upscaleGraphics.screenMax = Vector3.One;

            reduceResolution = false;

            // The logo owns the start of the game: Draw shows nothing else until logo.Done is
            // true.
            logo = new PistachioLogo(
                GraphicsDevice,
                contentList.white,
                contentList.logo_left_nut,
                contentList.logo_right_nut,
                contentList.logo_blot
                );

            menu = new Menu(
                GraphicsDevice, options,
                contentList.white,
                contentList.menu_sword,
                contentList.menu_font,
                contentList.menu_font_small,
                contentList.title,
                contentList.title_vignette,
                contentList.forest,
                contentList.finish
                );

            levelMenu = new LevelMenu(
                GraphicsDevice,
                contentList.white,
                contentList.nyala_big
                );

            spriteBatch = new SpriteBatch(GraphicsDevice);

            battlefield = new Battlefield(GraphicsDevice, new Vector3(-1, 1, 1), new Vector3(0.8f, -1, 0), contentList.simple, contentList.entity, contentList.knight_light, contentList.blur, contentList.mist);
            // Mist and sound are copied from options here and again on every new game, so option
            // changes take effect at the next new game.
            battlefield.doMist = options.mist;
            battlefield.doSound = options.sound;

            zombieQueue = new ZombieQueue(GraphicsDevice, new Vector3(0.826f, 1, 1), new Vector3(1, -1, 0), contentList.simple, contentList.entity);

            input = new Input();
            cardList = new CardList();
            ui = new UI(GraphicsDevice, contentList);
            ui.screenMin = new Point(40,40);
            ui.screenWidth = 300;
            ui.white = contentList.white;
            ui.font = contentList.nyala;
            ui.bigFont = contentList.nyala_big;

            runStats = new RunStats();
            // The static RunStats.Current points at this one instance for the whole session; a new
            // game resets it through Initialize rather than replacing it.
            RunStats.Current = runStats;
            // Starts at the full cooldown so the first finished run waits the whole two seconds.
            gameOverCooldown = kGameOverCooldownTime;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent() {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime) {
            // All game logic lives in Draw; this is the only work done in Update.
            if (menu.exit) {
                Exit();
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime) {
            // Times this frame so the padding loop at the end can hold every active frame to at
            // least 13 ms.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Sets the global Volume on the audio engine every frame, so toggling sound in the
            // options mutes or restores it at once, even mid-game.
            if (!options.sound) {
                battlefield.audioEngine.SetGlobalVariable("Volume", 0);
            }
            else {
                battlefield.audioEngine.SetGlobalVariable("Volume", 1);
            }

            // While the window is inactive nothing is updated or drawn, so run time, wave timers
            // and cooldowns all freeze.
            if (IsActive) {
                float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

                GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.SaddleBrown, 1.0f, 0);

                // LOGO UPDATE AND DRAW
                if (!logo.Done) {
                    // The return below also skips the menu, the frame padding and the base Update
                    // and Draw calls until the logo has finished.
                    logo.Update(dt, battlefield.soundBank);
                    logo.Draw();
                    return;
                }

                if (menu.submitScore) {
                    // Each menu request flag is cleared as it is handled, so the request runs only
                    // once.
                    menu.submitScore = false;
                    HighScores.Submit(menu.name, runStats);
                }

                if (menu.newGame) {
                    menu.newGame = false;
                    // Reduced resolution is chosen from the fast-and-ugly option only when a game
                    // starts, not while one is running.
                    reduceResolution = options.fastAndUgly;
                    battlefield.doMist = options.mist;
                    battlefield.doSound = options.sound;
                    menu.name = options.playerName;

                    input.Initialize();
                    ui.Initialize();
                    battlefield.Initialize(GraphicsDevice, contentList);
                    zombieQueue.Initialize();
                    runStats.Initialize();
                    // Game time in milliseconds since start, cast to int; it pairs with
                    // realEndTime, set when the score screen opens.
                    runStats.realBeginTime = (int)gameTime.TotalGameTime.TotalMilliseconds;

                    levelPause = false;
                }

                if (menu.play) {
                    // On the first run the game starts paused, with the battlefield forced into
                    // pause until the UI ends its first-run state.
                    if (ui.firstRun) {
                        levelPause = true;
                        battlefield.forcePause = true;
                    }

                    // GAME UPDATE AND DRAW
                    battlefield.Update(dt, GraphicsDevice, zombieQueue, input);
                    battlefield.knight.Time = runStats.time;
                    battlefield.groundColor = new Color(0.2f, 0.4f, 0.1f);

                    // Reduce internal resolution (TV graining effect)
                    RenderTargetBinding[] storedRt = GraphicsDevice.GetRenderTargets();
                    DepthStencilState storedDepth = GraphicsDevice.DepthStencilState;

                    if (reduceResolution) {
                        GraphicsDevice.SetRenderTarget(miniRt);
                    }

                    battlefield.DestructiveDraw(GraphicsDevice, contentList.shading);
                    // Each channel drops by dt/20, which is 0.05 per second, and stops at a floor
                    // of its start value minus a per-wave amount. For example, at wave 3 red and
                    // green stop at 0.07 and blue at 0.14.
                    Red = Math.Max(Red - dt/20, 0.1f - zombieQueue.Wave*0.01f);
                    Green = Math.Max(Green - dt/20, 0.1f - zombieQueue.Wave*0.01f);
                    Blue = Math.Max(Blue - dt/20, 0.2f - zombieQueue.Wave*0.02f);
                    GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Color(
                        Red,
                        Green,
                        Blue
                        ), 1.0f, 0);
                    battlefield.Draw(GraphicsDevice, contentList.shading, contentList.drop_shadow, contentList.glow, contentList.noise);

                    // A run is finished only when the queue has no more zombies to send, at least
                    // one knight is alive and no zombie is still alive.
                    bool finished = zombieQueue.finished && battlefield.knightAliveCount > 0 && !(battlefield.zombieAliveCount > 0);

                    // Run time and frame count advance only during unpaused, unfinished play, so
                    // pause screens and the game-over cooldown do not count.
                    if (!levelPause && !menu.paused && !finished) {
                        runStats.time += dt;
                        runStats.frames++;

                        // Wave is used as a 1-based index into waveStarts, and a value of zero or
                        // less means that wave has not started yet. For example, the first counted
                        // frame of wave 2, at time 45.3, stores 45.3 in waveStarts[1], and later
                        // frames leave it alone.
                        if (zombieQueue.Wave - 1 < runStats.waveStarts.Length) {                            
                            if (runStats.waveStarts[zombieQueue.Wave - 1] <= 0) {
                                runStats.waveStarts[zombieQueue.Wave - 1] = runStats.time;
                            }
                        }
                    }

                    // Zombies stop spawning and advancing while any pause is on or once no knight
                    // is alive.
                    if (!levelPause && !menu.paused && battlefield.knightAliveCount > 0) {
						zombieQueue.Update(dt, battlefield.knight.getLevel(), battlefield.knight.Devotion, battlefield.knight.MaxWaveID, battlefield.soundBank);
                    }

                    zombieQueue.Draw(GraphicsDevice, contentList.shading, contentList.drop_shadow);

                    if (reduceResolution) {
                        // Restores the saved targets before drawing the small image as one
                        // full-screen box, textured from miniRt through the point_resample
                        // content.
                        GraphicsDevice.SetRenderTargets(storedRt);
                        // Upscale the small TV to the big TV
                        upscaleGraphics.AddBox(Vector2.UnitY, 0.5f * Vector2.UnitX, -0.5f * Vector2.UnitY, Vector2.One, 0.5f, Color.White);
                        upscaleGraphics.Draw(GraphicsDevice, contentList.point_resample, miniRt);
                        upscaleGraphics.Reset();
                    }

                    // Do all UI here
                    ui.cardList = cardList;
                    ui.zombieCount = zombieQueue.getCount();
                    ui.waveCount = zombieQueue.Wave;
                    ui.maxWave = zombieQueue.MaxWave;
                    ui.waveReload = zombieQueue.WaveReload;
                    ui.waveLength = zombieQueue.WaveLength;
                    ui.breakInterval = zombieQueue.BreakInterval;
                    ui.theTime = runStats.time;

                    ui.zombieList = battlefield.zombieList;

                    // ui.knightDead works as a latch, so one death raises runStats.deaths once and
                    // not on every frame the knight stays dead.
                    if (battlefield.knightAliveCount <= 0 && !ui.knightDead) {
                        ui.knightDead = true;
                        ui.setCooldown = true;
                        ++runStats.deaths;
                    }

                    // The UI is drawn with no depth buffer so it always lies on top of the 3D
                    // scene; the saved depth state is restored right after.
                    GraphicsDevice.DepthStencilState = ZGraphics.noDepthBuffer;

                    // The levelling screen replaces the normal UI during a level pause, except on
                    // the first run, which keeps the normal UI.
                    if (levelPause && !ui.firstRun) {
                        ui.Update(dt, battlefield.knight, battlefield.soundBank, runStats, input);
                        ui.DrawLevelMenu(GraphicsDevice, battlefield.worldGraphics, input);
                    }
                    else {
                        // Reads menu.paused once, before the UI update, and passes that value into
                        // ui.Update.
                        bool storedPause = menu.paused;
                        ui.Update(dt, battlefield.knight, battlefield.soundBank, battlefield.zombieList, runStats, input, storedPause);
                        ui.Draw(GraphicsDevice, battlefield.worldGraphics, input);
                    }
                    GraphicsDevice.DepthStencilState = storedDepth;
                    // These values are fed back to the battlefield and menu for the next frame, so
                    // a pause entered here takes effect at the next battlefield.Update.
                    battlefield.forcePause = menu.paused;
                    levelPause = ui.leveling;
                    battlefield.levelPause = levelPause;
                    menu.gameSuppressPause = levelPause;

                    // Respawning builds a new Knight and copies his progress across from the old
                    // one.
                    if(ui.knightRespawn) {
                        ui.knightRespawn = false;
                        
						// All stats are read before battlefield.knight is replaced, since the old
						// knight is no longer reachable afterwards.
						int level = battlefield.knight.getLevel();
                        int exp = battlefield.knight.TotalExp;
                        int expToLevel = battlefield.knight.ExpToLevel;
                        int strength = battlefield.knight.Strength;
                        int charisma = battlefield.knight.Charisma;
                        int luck = battlefield.knight.Luck;
                        int devotion = battlefield.knight.Devotion;
                        int points = battlefield.knight.StatPointsLeft;
                        int deaths = battlefield.knight.Deaths;
                        float cardPower = battlefield.knight.CardPower;

                        // The new knight is placed at the centre of the world bounds; for example,
                        // worldMin.X of -10 and worldMax.X of 10 give an X of 0.
                        battlefield.knight = new Knight(
                            0.5f*(battlefield.worldGraphics.worldMin.X + battlefield.worldGraphics.worldMax.X),
                            0.5f*(battlefield.worldGraphics.worldMin.Y + battlefield.worldGraphics.worldMax.Y),
                            battlefield.worldGraphics.worldMin.X,
                            battlefield.worldGraphics.worldMin.Y,
                            battlefield.worldGraphics.worldMax.X,
                            battlefield.worldGraphics.worldMax.Y
                            );

                        battlefield.knight.setLevel(level);
                        // ExpToLevel and TotalExp are set after setLevel, so the saved values are
                        // the ones that stay.
                        battlefield.knight.ExpToLevel = expToLevel;
                        battlefield.knight.TotalExp = exp;
                        battlefield.knight.Strength = strength;
                        battlefield.knight.Charisma = charisma;
                        battlefield.knight.Luck = luck;
                        battlefield.knight.Devotion = devotion;
                        battlefield.knight.StatPointsLeft = points;
                        // Deaths is carried over plus one.
                        battlefield.knight.Deaths = deaths + 1;
                        battlefield.knight.DeathSmite = true;
                        battlefield.knight.CardPower = cardPower;
                        battlefield.knight.SoundPause = 3;

						battlefield.knight.Release(9, 1);
                    }

                    // Once the run is finished, the score screen opens after the cooldown runs
                    // out, which takes about 120 frames at 60 frames per second.
                    if (finished) {
                        gameOverCooldown -= dt;
                        if (gameOverCooldown < 0) {
                            battlefield.soundBank.PlayCue("silence");
                            // The cooldown is refilled here so the next finished run waits the
                            // full time again.
                            gameOverCooldown = kGameOverCooldownTime;
                            runStats.realEndTime = (int)gameTime.TotalGameTime.TotalMilliseconds;
                            menu.knight = runStats.knightName;
                            menu.time = runStats.time;
                            menu.mode = MenuMode.Score;
                        }
                    }
                }

                // MAIN MENU UPDATE AND DRAW
                menu.Draw();
                menu.Update(dt, battlefield.soundBank);

                // Pads short frames: sleeps in 1 ms steps until 12 ms, then spins until 13 ms,
                // because Sleep is too coarse to stop on a given millisecond. This caps the rate
                // at about 77 frames per second; longer frames are not changed.
                while (stopWatch.ElapsedMilliseconds < 12) {
                    Thread.Sleep(1);
                }
                while (stopWatch.ElapsedMilliseconds < 13) {
                    Thread.SpinWait(100);
                }
                stopWatch.Stop();

                // Update does not call base.Update, so the base update and draw for game
                // components both run from here, once per active frame after the logo.
                base.Update(gameTime);
                base.Draw(gameTime);
            }
        }
    }


    /// <summary>
    /// A knight figure made from eleven BodyPart pieces. Initialize resets colours, sword size and
    /// animation state, Update places every piece, and Draw or AddToGibBarn then use those
    /// placements.
    /// </summary>
    class KnightGfx {
        public const float baseSwordLength = 3.0f;
        public const float baseSwordWidth = 1.0f;

        BodyPart body;
        BodyPart head;
        BodyPart plume;
        BodyPart left;
        BodyPart right;
        BodyPart hand;
        BodyPart hilt;
        BodyPart sword;
        BodyPart tip;
        BodyPart bootL;
        BodyPart bootR;

        public float tintAmount;
        public Color tintColor;
        public float swordLength;
        public float swordWidth;
        public Color baseSwordColor;
        public Color swordColor;
        public Color plumeColor;
        /// <summary>
        /// World position of the sword tip, refreshed at the end of each Update.
        /// </summary>
        public Vector2 swordTip;
        
        // Animation variables
        float animWalkPhase;
        float animWalkMult;
        float animAttackStance;
        /// <summary>
        /// Counts down at animPraySpeed per second; once it is below zero it restarts at 1 only if
        /// animPrayNextChance is set, which is cleared when used.
        /// </summary>
        float animPrayTicker;
        float animPraySpeed;

        bool animPrayNextChance;

        public KnightGfx() {        
        }

        public void Initialize() {
            tintAmount = 0;
            tintColor = Color.White;
            swordLength = baseSwordLength;
            swordWidth = baseSwordWidth;
            baseSwordColor = new Color(0.9f, 0.9f, 0.9f);
            swordColor = baseSwordColor;

            swordTip = new Vector2(0.0f);
            plumeColor = new Color(0.2f, 0.7f, 1.0f);

            animWalkPhase = 0;
            animWalkMult = 0;
            animAttackStance = 0;
            animPrayTicker = 0;
            animPraySpeed = 1.0f;

            animPrayNextChance = false;
        }

        /// <summary>
        /// Rotates v counter-clockwise by t radians; for example, (1,0) turned by pi/2 gives (0,1).
        /// </summary>
        private static Vector2 Rotate(Vector2 v, float t) {
            float s = (float)Math.Sin(t);
            float c = (float)Math.Cos(t);
            return new Vector2(v.X * c - v.Y * s, v.X * s + v.Y * c);
        }

        public void Update(float dt, Vector2 pos, Vector2 dir, Vector2 vel, float rad, float swingDelay, float health, float painTicker) {
            // Walk and attack stance
            animWalkPhase += MathHelper.Clamp(40.0f*vel.Length(), 2, 10)*dt;
            // Walk-motion strength is clamped to 0.5..1, so a knight standing still keeps half of
            // every walk motion.
            animWalkMult = MathHelper.Clamp(10*vel.Length(), 0.5f, 1);

            // Attack stance rises at 4 per second while swingDelay is positive and falls at 2 per
            // second otherwise, within 0..1; it reaches full in 0.25 s and is gone 0.5 s after the
            // swing.
            animAttackStance = MathHelper.Clamp(animAttackStance + dt*(swingDelay > 0 ? 4.0f : -2.0f), 0, 1);

            if (animPrayTicker < 0) {
                if (animPrayNextChance) {
                    animPrayNextChance = false;
                    animPrayTicker = 1;
                }
            }
            else {
                animPrayTicker -= dt*animPraySpeed;
            }

            // Parameterize the body on each axis
            Vector2 p = pos;
            Vector2 u = dir;                            // Forward & back
            // v is u turned clockwise by 90 degrees; for example, u=(0,1) gives v=(1,0).
            Vector2 v = new Vector2(u.Y, -u.X);         // Left & right

            // Pain shrinks the figure by up to 15%; for example, painTicker 1 and rad 1 give a
            // scale of 0.51.
            float s = 0.6f * (1-0.15f*painTicker) * rad;    // Scale

            // Swing progress, 0 to 1
            float tax = swingDelay / 60.0f;
            tax = MathHelper.Max(tax, 0);
            tax = MathHelper.SmoothStep(1.0f, 0.0f, tax);
            
            // Hand twist during a swing: it is 0 at progress 0 and 1, and is strongest at 0.375,
            // where it reaches -1.5*(0.7071+1), about -2.56 radians.
            float atax = -1.5f*(0.7071f + (float)Math.Sin(2*Math.PI*(tax-0.125f)));

            // Lunge along the facing: 0 at the start and end of a swing, -3 at progress 0.25 and
            // +3 at 0.75.
            float tay = -3.0f * (float)Math.Sin(2 * Math.PI * tax);    // Vertical extension when attacking

            // Walking
            float armRotAmp = 0.15f * animWalkMult;
            float btax = (float)(armRotAmp * Math.Sin(animWalkPhase));

            float swingRotAmp = 0.075f * animWalkMult;
            float headBobAmp = 0.075f * animWalkMult;
            float handRotAmp = 0.2f * animWalkMult;
            float plumeBobAmp = swingRotAmp;
            // Boot shuffle grows with the cube of walk strength: 0.1875 at a strength of 0.5 and
            // 1.5 at full strength.
            float bootShuffleAmp = animWalkMult*animWalkMult*animWalkMult*1.5f;
            
            float headBobTax = (float)(headBobAmp*Math.Sin(animWalkPhase + 1.0f));
            float plumeBobTax = (float)(plumeBobAmp*Math.Cos(animWalkPhase + 1.0f));
            float handRotTax = (float)(handRotAmp*Math.Sin(animWalkPhase + 0.5f)) + atax;
            float bootShuffleTax = (float)(bootShuffleAmp*Math.Sin(animWalkPhase));

            // Body
            body.p = p + dir*tay;
            // The body is twice as wide across v as it is deep along u, and the whole torso rocks
            // by the arm swing angle.
            body.u = 2*s*Rotate(v, btax);
            body.v = s*Rotate(u, btax);
            body.offset = new Vector2(0, 0);
            body.z = 2.0f;
            body.color = new Color(0.7f, 0.7f, 0.7f);
            body.force = 0.5f;

            // Head
            head.p = body.p + dir*tay;
            // The head is turned 45 degrees from the body axes, plus its bob.
            head.u = s*Rotate(v, MathHelper.PiOver4 + headBobTax);
            head.v = s*Rotate(u, MathHelper.PiOver4 + headBobTax);
            head.offset = new Vector2(0, 0);
            head.z = 2.5f;
            head.color = new Color(0.8f, 0.8f, 0.8f);
            head.force = 2.0f;

            plume.p = head.p;
            // The plume uses the unit axes of the head; it is thin across and long along the
            // negated head v axis.
            plume.u = 0.1f*s*Rotate(Vector2.Normalize(head.u), -MathHelper.Pi/10 + plumeBobTax);
            plume.v = -1.25f*s*Rotate(Vector2.Normalize(head.v), -MathHelper.Pi/10 + plumeBobTax);
            plume.offset = new Vector2(0, 1);
            plume.z = 2.7f;
            plume.color = plumeColor;
            plume.force = 4.0f;
            
            // Pauldron L
            left.p = body.p + 1.0f*body.u + 0*body.v;
            left.u = 0.666f*s*Rotate(Vector2.Normalize(body.u), MathHelper.PiOver4);
            left.v = 0.666f*s*Rotate(Vector2.Normalize(body.v), MathHelper.PiOver4);
            left.offset = new Vector2(0, 0);
            left.z = 2.2f;
            left.color = new Color(0.4f, 0.4f, 0.4f);
            left.force = 3.0f;

            // Pauldron R
            right.p = body.p - 1.0f*body.u - 0*body.v;
            right.u = 0.666f*s*Rotate(Vector2.Normalize(body.u), MathHelper.PiOver4);
            right.v = 0.666f*s*Rotate(Vector2.Normalize(body.v), MathHelper.PiOver4);
            right.offset = new Vector2(0, 0);
            right.z = 2.2f;
            right.color = left.color;
            right.force = 3.0f;

            // Right hand
            float stx = (0.75f * (1 - animAttackStance) + 0.875f * (float)Math.Sin(Math.PI * 2 * tax));
            float sty = (0.50f * animAttackStance + 0.8f * (1.0f + (float)Math.Cos(Math.PI * 2 * tax)));
            // The hand is placed from p, not body.p, so the lunge moves the torso but not the
            // hand.
            hand.p = p + (stx) * body.u + (sty) * body.v;
            hand.u = 0.5f*s*Rotate(Vector2.Normalize(body.u), 0.325f*(float)Math.PI + handRotTax);
            hand.v = 0.5f*s*Rotate(Vector2.Normalize(body.v), 0.325f*(float)Math.PI + handRotTax);
            hand.offset = new Vector2(0, 0);
            hand.z = 1.25f;
            hand.color = new Color(255, 165, 126);
            hand.force = 3;

            // Hilt
            hilt.p = hand.p + hand.v;
            hilt.u = 1.75f * hand.u;
            hilt.v = 0.25f * hand.v;
            hilt.offset = new Vector2(0, 0);
            hilt.z = 1.5f;
            hilt.color = new Color(0.5f, 0.7f, 0.9f);
            hilt.force = 4;

            // Sword
            sword.p = hilt.p;
            // swordWidth and swordLength scale the blade from the hand axes, so changing them
            // resizes the sword without touching the hand.
            sword.u = swordWidth*hand.u;
            sword.v = swordLength*hand.v;
            sword.offset = new Vector2(0, 1);
            sword.z = 1.4f;
            sword.color = swordColor;
            sword.force = 5;

            // Tip: point in the middle, offset a bit forward towards local v
            tip.p = sword.p + 2.0f*sword.v;
            tip.u = 0.7071f*Rotate(sword.u, MathHelper.PiOver4);
            tip.v = 0.7071f*Rotate(sword.u, MathHelper.Pi*3/4);
            tip.offset = new Vector2(0, 0);
            tip.z = sword.z;
            tip.color = sword.color;
            tip.force = 5;
            
            swordTip = tip.p;
            
            // Boot L
            bootL.p = p + 1.0f*s*v + s*bootShuffleTax*u;
            bootL.u = 0.5f*s*v;
            bootL.v = 0.75f*s*u;
            bootL.offset = new Vector2(0, 0.5f);
            bootL.z = 0.4f;
            bootL.color = new Color(0.5f, 0.5f, 0.5f);
            bootL.force = 6;

            // Boot R
            bootR.p = p - 1.0f*s*v - s*bootShuffleTax*u;
            bootR.u = 0.5f*s*v;
            bootR.v = 0.75f*s*u;
            bootR.offset = bootL.offset;
            bootR.z = bootL.z;
            bootR.color = bootL.color;
            bootR.force = bootL.force;
            
            // Darkening rises as health falls: full health (1) adds no black and zero health adds
            // 25% black.
            float newHealth = MathHelper.Lerp(0.25f, 0, health);
            // Pain tint is turned off at zero health, so a dead knight shows only the darkening.
            float newTicker = health <= 0 ? 0 : painTicker;

            // Each colour is tinted by tintColor first, then darkened, then given the pain tint.
            // The plume, sword and tip keep their own colours.
            body.color = Pain.Tint(Color.Lerp(Color.Lerp(body.color, tintColor, tintAmount), Color.Black, newHealth), newTicker);
            head.color = Pain.Tint(Color.Lerp(Color.Lerp(head.color, tintColor, tintAmount), Color.Black, newHealth), newTicker);
            left.color = Pain.Tint(Color.Lerp(Color.Lerp(left.color, tintColor, tintAmount), Color.Black, newHealth), newTicker);
            right.color = Pain.Tint(Color.Lerp(Color.Lerp(right.color, tintColor, tintAmount), Color.Black, newHealth), newTicker);
            hand.color = Pain.Tint(Color.Lerp(Color.Lerp(hand.color, tintColor, tintAmount), Color.Black, newHealth), newTicker);
            hilt.color = Pain.Tint(Color.Lerp(Color.Lerp(hilt.color, tintColor, tintAmount), Color.Black, newHealth), newTicker);
            bootL.color = Pain.Tint(Color.Lerp(Color.Lerp(bootL.color, tintColor, tintAmount), Color.Black, newHealth), newTicker);
            bootR.color = Pain.Tint(Color.Lerp(Color.Lerp(bootR.color, tintColor, tintAmount), Color.Black, newHealth), newTicker);
        }

        // Put this in a Draw block
        public void Draw(ZGraphics zGraphics) {
            body.Draw(zGraphics);
            head.Draw(zGraphics);
            plume.Draw(zGraphics);
            left.Draw(zGraphics);
            right.Draw(zGraphics);
            hand.Draw(zGraphics);
            hilt.Draw(zGraphics);
            sword.Draw(zGraphics);
            tip.Draw(zGraphics);
            bootL.Draw(zGraphics);
            bootR.Draw(zGraphics);
        }

        /// <summary>
        /// Each component is uniform over [-1, 1).
        /// </summary>
        private static Vector2 RandomVector(Random rand) {
            return new Vector2(MathHelper.Lerp(-1, 1, (float)rand.NextDouble()), MathHelper.Lerp(-1, 1, (float)rand.NextDouble()));
        }

        /// <summary>
        /// Each piece gets its own random push, scaled by force, and a spin within plus or minus
        /// half of rotForce, starting from where the last Update placed it.
        /// </summary>
        public void AddToGibBarn(GibBarn gibBarn, Random rand, float force, float rotForce) {
            body.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            head.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            plume.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            left.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            right.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            hand.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            hilt.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            sword.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            tip.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            bootL.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
            bootR.AddToGibBarn(gibBarn, force * RandomVector(rand), rotForce * ((float)rand.NextDouble() - 0.5f));
        }
    }
}
