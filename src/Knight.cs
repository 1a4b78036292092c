/*
 * Runs the player knight for one frame at a time: reading mouse and keyboard, swinging at zombies,
 * moving, firing class skills, healing, levelling, pulsing the tint and counting down timers, then
 * handing the result to its graphics object. Update drives the frame and, for the Crusader class,
 * calls updateCrusaderSkills. Skills are queued through Release, which sets skillSelected and
 * raises releaseSkill. The next Update consumes that flag in the branch for that skill number, and
 * the effect then runs each frame until its timer or ring ends. Draw adds the effect rings and
 * also ends the dunk and smite effects once their rings have shrunk away, so it must run every
 * frame alongside Update. Speed, maxHealth, hitPower and swingSpeed are only set by refreshStats,
 * which the stat setters call, so one of them must run before the first Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using System;

namespace Zombiez
{
	/// <summary>
	/// Player character holding the physics body, base and derived stats, experience, skill levels,
	/// effect timers, the knight's own missile slots and the input states read each frame.
	/// </summary>
	class Knight
	{
        /// <summary>
        /// Blend weight for turning toward the cursor: dir becomes normalize(dir + 0.5 *
        /// cursorDir). For example, facing (0,1) with the cursor due right gives (0.5,1), about
        /// (0.447,0.894), so the knight turns gradually over several frames.
        /// </summary>
        const float kTurnRate       = 0.5f;
        /// <summary>
        /// Minimum dot product between the facing and the direction to a zombie for a swing to
        /// count; 0.05 lets through any zombie within about 87 degrees either side of dir.
        /// </summary>
        const float kFacingThreshold = 0.05f;
        /// <summary>
        /// Capacity of knightMissiles. A beam takes the first empty slot and is not created when
        /// all 16 are in use. The slot index also selects the zombie's MissileImmunity entry.
        /// </summary>
        public const int kMaxMissiles = 16;

        public Body body;
		public Vector2 dir;
		private float baseSpeed;
		private float baseHealth;
		private float baseMaxHealth;
		private float speed;
		private float health;
		private float maxHealth;
        private float healthBoost;
		private float baseSwingSpeed;
		private float baseHitPower;
		/// <summary>
		/// Swing cooldown. It is set to 60 on each swing and falls by dt * swingSpeed every frame,
		/// so at swingSpeed 60 the next swing opens after 1.0 dt units, and at 120 after 0.5.
		/// </summary>
		private float swingDelay;
		private float swingSpeed;
		private float hitPower;
		/// <summary>
		/// Hurt indicator passed to the graphics. It is set to 1 on damage and decays by 2.5 per dt
		/// unit, so it is gone after 0.4 dt units.
		/// </summary>
		private float painTicker;
        /// <summary>
        /// Time left on the tint pulse. It is refreshed to 1 every frame while stat points are
        /// unspent or health is low.
        /// </summary>
        private float tintCount;
        /// <summary>
        /// While positive, TakeDamage ignores all damage. Dashing re-sets it to 1 every frame.
        /// </summary>
        private float shieldCount;
        private float dashCount;
        private float swordCount;
        private float healCount;
        /// <summary>
        /// Set to 1 on each kill and counted down. While it is positive, comboMeter is not reset.
        /// </summary>
        private float comboCount;
        private float comboWait;
        private float soundPause;
        /// <summary>
        /// Skill resource. It is raised by hits, kills, damage taken and a passive regen that only
        /// runs below 100, so gains from hits and kills can carry it past 100.
        /// </summary>
        private float cardPower;
        private int comboMeter;
        private int comboMeterStore;
		private double detectionRange;
        private double swingRange;
		private double baseSwingRange;
        private bool enderDeployed;
		private bool alive;
        private bool dashing;
        private bool dunking;
        private bool smiting;
        private bool deathSmite;
        private bool swording;
        private bool isMobile;
        private bool isInvincible;
        private bool releaseSkill;
        private bool limitBreak;
        private bool clickPause;
        private bool swordGoingUp;
        private bool tintGoingUp;
        /// <summary>
        /// Counter for each dunk started. A zombie is damaged by a dunk only while its lastDunk is
        /// below this value, so every dunk hits each zombie at most once.
        /// </summary>
        private int timesDunked;
		private int totalExp;
        private int level;
        private int deaths;
		private int expToLevel;
		private int prevExpToLevel;
        private int skillPointsLeft;
		private int statPointsLeft;
		private int handSize;
        private int strength, dexterity, charisma, luck, devotion, intangibles;
        /// <summary>
        /// 64 skill slots. initCrusader fills indexes 0 to 14.
        /// </summary>
        private Skill[] skillArray;
        /// <summary>
        /// Level of each skill, indexed by the skill number passed to Release (1, 2, 3, 4, 5 and 9
        /// are read here), not by the skillArray index.
        /// </summary>
        private int[] skillRelease;
        private int skillSelected;
        /// <summary>
        /// 128 timers. This class only decays them toward zero each Update; the array is exposed
        /// through Immunity.
        /// </summary>
        private float[] immunity;
        private float damage;
        private float damageCount;
        private float time;
        private int maxWaveID;
        private int[] beastID;
        private Random random;
        private KnightGfx gfx;
        /// <summary>
        /// Each radius and width pair below is drawn as a ring in Draw. The dunk and smite widths
        /// shrinking to zero is what ends those effects.
        /// </summary>
        private float dashRingRad;
        private float dashRingWidth;
        private float dunkRingRad;
        private float dunkRingWidth;
        private float smiteRingRad;
        private float smiteRingWidth;
        private float shotRingRad;
        private float swordRingRad;
        private float swordRingWidth;
        private float healRingRad;
        private float healRingWidth;
        private Vector2 shotVec;
        private Vector2 currentVec;
        /// <summary>
        /// Dash destination, taken from the raw mouse state coordinates when the dash is released.
        /// </summary>
        private Vector2 teleportVec;
        private Missile[] knightMissiles;
        private KnightClass knightClass;
        MouseState mouseStateCurrent, mouseStatePrevious;
		KeyboardState keyStateCurrent, keyStatePrevious;
        /// <summary>
        /// Rectangle used by Constrain to keep the knight's circle inside the world.
        /// </summary>
        float worldMinX, worldMinY, worldMaxX, worldMaxY;

        /// <summary>
        /// Sets up the body, facing, base stats and world bounds, and sets the class to Crusader.
        /// The derived speed, maxHealth, hitPower and swingSpeed stay zero until refreshStats runs.
        /// skillArray stays empty until initCrusader is called. Dexterity and intangibles start at
        /// 0, while the other stats start at 1.
        /// </summary>
        public Knight(float x, float y, float worldMinX, float worldMinY, float worldMaxX, float worldMaxY)
		{
            body = new Body(this);
            body.type = (uint)BodyType.kKnight;
            body.collides = (uint)BodyType.kAll;
			body.pos.X = x;
			body.pos.Y = y;
			body.oldPos.X = x;
			body.oldPos.Y = y;
            body.rad = 10.0f;
            body.mass = 1.0f;
            body.drag = 0.333f;
			dir = new Vector2(0.0f, 1.0f);
            painTicker = 0.0f;
			baseSpeed = 0.45f;
            detectionRange = 100;
            baseSwingSpeed = 60.0f;
            baseSwingRange = 40;
            swingRange = baseSwingRange;
			baseHitPower = Vars.knightBaseDamage;
			baseHealth = 100.0f;
			health = baseHealth;
			baseMaxHealth = 100.0f;
			totalExp = 0;
			expToLevel = Vars.knightExpToLevel;
			prevExpToLevel = 0;
			level = 1;
			skillArray = new Skill[64];
            skillRelease = new int[64];
			immunity = new float[128];
            knightMissiles = new Missile[kMaxMissiles];
            timesDunked = 0;
			handSize = 3;
            strength = 1;
            charisma = 1;
            luck = 1;
            devotion = 1;
            soundPause = 3.0f;
			alive = true;
            isMobile = true;
			random = new Random();
            dashing = false;
            gfx = new KnightGfx();
            gfx.Initialize();
            this.worldMaxX = worldMaxX;
            this.worldMinX = worldMinX;
            this.worldMaxY = worldMaxY;
            this.worldMinY = worldMinY;
            knightClass = KnightClass.Crusader;
		}

        /// <summary>
        /// Emits count particles at source, each moving along the direction from the knight toward
        /// source. The speed is a random Lerp between 25 and vel, so the callers' vel of 1.0 gives
        /// speeds between 1 and 25.
        /// </summary>
        void SpawnParticles(ParticleBarn particleBarn, int count, float vel, Vector2 source, Color color)
        {
            for (int i = 0; i < count; ++i)
            {
                Vector2 towardsSource = Vector2.Normalize(source - body.pos);
                Vector2 vel2 = towardsSource*MathHelper.Lerp(25.0f, vel, (float)random.NextDouble());
                particleBarn.AddParticle(source, vel2, color);
            }
        }

        /// <summary>
        /// Per-frame update, in this order: death check, input and turning, sword swing, keyboard
        /// movement, clamping, class skills, Succor healing, level up, tint, combo, timers, passive
        /// regen, and finally the graphics update. A skill released during this frame after the
        /// class switch is handled on the next frame.
        /// </summary>
        public void Update(float dt, Zombie[] zombieList, ZombieQueue zombieQueue, DamageRingBarn damageRingBarn,
            Explosion[] explosionList, Sound soundList, 
            ParticleBarn particleBarn, GibBarn gibBarn, MistBarn mistBarn, SoundBank soundBank, Input input)
        {
			// A dead knight is frozen; only setAlive brings it back.
			if (!alive)
				return;

			// Health reaching zero is acted on here, on the following Update. The gibs and death
			// cue fire once, because alive is false on every later call.
			if (health <= 0)
			{
				alive = false;
				gfx.AddToGibBarn(gibBarn, random, 75.0f, 10.0f);
				soundBank.PlayCue("knight_death");
				return;
			}

            painTicker = Math.Max(painTicker - 2.5f * dt, 0.0f);

            Vector2 vel = body.pos - body.oldPos;

            // dirVec is only used when toCursor is non-zero, so a cursor exactly on the knight
            // leaves dir unchanged. Turning is also frozen during a dash.
            Vector2 toCursor = input.pos - body.pos;
			Vector2 dirVec = Vector2.Normalize(toCursor);

            if (toCursor.Length() != 0 && !dashing)
                dir = Vector2.Normalize(dir + kTurnRate * dirVec);

            mouseStateCurrent = Mouse.GetState();

            // Once clickPause is set it stays set until the left button is released, so the press
            // that set it cannot also swing.
            if (clickPause && mouseStateCurrent.LeftButton == ButtonState.Released)
                clickPause = false;

            bool hit = false;

            // One press with the cooldown expired tests every live zombie, so a single swing can
            // damage several zombies that are in range and in front.
            if (mouseStateCurrent.LeftButton == ButtonState.Pressed && !clickPause && swingDelay <= 0.0)
			{
                for ( int i = 0; i < zombieList.Length; i++ )
				{
					if (zombieList[i].isAlive())
					{
						// Overlap test between the reach circle and the zombie. With swingRange 40
						// and a zombie radius of 8, a zombie 45 away is hit and one 50 away is
						// not.
						float sumRad1 = (float)swingRange + zombieList[i].getRadius();
						Vector2 temp1 = body.pos - zombieList[i].body.pos;
						float len1 = temp1.Length();

						if (len1 - sumRad1 < 0.0)
						{
							Vector2 temp2 = zombieList[i].body.pos - body.pos;
							Vector2 dirVec2 = Vector2.Normalize(temp2);


							bool isFacingZombie = Vector2.Dot(dir, dirVec2) > kFacingThreshold;

							if (isFacingZombie)
							{
                            // Each hit gives 1 card power, or zealRegen while Zealotry is active.
                            if (!swording)
                                cardPower += 1;
                            else
                                cardPower += Vars.zealRegen;
								// Random.Next excludes its upper bound. With hitPower 20 and
								// strength 1, the roll is from 30 (20 + 10) up to 59 (below 20 *
								// 3).
								float d = random.Next((int)hitPower + strength * 10, (int)(hitPower) * 3);
                            // Below 30% health, limitBreak doubles the swing damage.
                            if (limitBreak)
                                d *= 2;
							DoDamage(zombieList[i], d, body.pos, soundList, particleBarn, soundBank);
                            if (swording)
                                RunStats.Current.zealotryDamage += d;

							// The kill check runs right after the damage. A kill grants
							// experience, refreshes the combo window and adds a bonus of the
							// zombie's HitPower, or 4 * zealRegen during Zealotry.
							if (zombieList[i].Health <= 0)
                            {
                                TotalExp += zombieList[i].getExpValue();
                            comboCount = 1.0f;
                                comboMeter++;
                                if (!swording)
                                    cardPower += zombieList[i].HitPower;
                                else
                                    cardPower += 4*Vars.zealRegen;
                            }

                            swingDelay = 60;
								hit = true;
							}
						}
					}
				}
				// A swing that hit nothing plays the swipe cue and still starts the full cooldown.
				if (!hit)
                {
					soundBank.PlayCue("sword_swipe1");
                    swingDelay = 60;
                }
            }

			// The cooldown keeps falling below zero while the button is idle, so the next press
			// after a pause swings at once.
			swingDelay -= dt*swingSpeed;
			mouseStatePrevious = mouseStateCurrent;

			keyStateCurrent = Keyboard.GetState();

			// Movement adds speed per frame, not scaled by dt. Each pressed axis moves
			// independently, so a diagonal covers about 1.41 times speed. Dashing clears isMobile
			// to block this.
			if (isMobile)
			{
                if (keyStateCurrent.IsKeyDown(Keys.S) || keyStateCurrent.IsKeyDown(Keys.Down))
                    body.pos.Y += speed;
                if (keyStateCurrent.IsKeyDown(Keys.W) || keyStateCurrent.IsKeyDown(Keys.Up))
                    body.pos.Y -= speed;
                if (keyStateCurrent.IsKeyDown(Keys.A) || keyStateCurrent.IsKeyDown(Keys.Left))
                    body.pos.X -= speed;
                if (keyStateCurrent.IsKeyDown(Keys.D) || keyStateCurrent.IsKeyDown(Keys.Right))
                    body.pos.X += speed;		
			}

            // The dash moves the knight later, in updateCrusaderSkills, after this clamp, so a
            // dash step is clamped on the following frame.
            Constrain();

            // Only Crusader has skill handling. Any other class value skips these skills, though
            // Succor below still applies.
            switch (knightClass)
                {
                    case KnightClass.Crusader:
                        updateCrusaderSkills(dt, zombieList, soundList, particleBarn, mistBarn, soundBank);
                        break;
                }

        // Succor (skill number 5) for every class. Level 3 restores up to the full maxHealth;
        // levels 1 and 2 give 25% and 50% of maxHealth. healCount 3 times the heal ring.
        if ((skillSelected == 5) && (releaseSkill == true))
        {
            releaseSkill = false;
            healCount = 3;
            if(skillRelease[5] == 3)
                healthBoost = maxHealth;
            else
            healthBoost = maxHealth * (.25f*skillRelease[5]);
            if (soundPause <= 0)
                soundBank.PlayCue("knight_succor");
            healRingRad = 0;
            healRingWidth = 0.25f * body.rad;
        }
        // The boost flows in at 20 per dt unit; a 25-point boost takes 1.25 dt units. When the
        // next step would pass maxHealth, health is capped and the rest of the boost is dropped.
        if (healthBoost > 0)
        {
            if (dt * 20 + health > maxHealth)
            {
                health = maxHealth;
                healthBoost = 0;
            }
            else
            {
                health += dt*20;
                healthBoost -= dt*20;
            }
        }
        // The heal ring grows faster at higher Succor levels and thins as healCount runs from 3
        // down to 0.
        if (healCount > 0)
        {
            healRingRad += dt * 25 * body.rad * skillRelease[5];
            healRingWidth -= dt * 0.5f * body.rad;
            healCount -= dt;
        }
        else
            healCount = 0;

        keyStatePrevious = keyStateCurrent;

        // At most one level is gained per frame; any surplus experience levels up on later frames.
        // The threshold grows as mult * old + 100, so with a multiplier of 1.5 a threshold of 200
        // becomes 400. Release(9, 1) queues the free smite, which runs next frame and replaces any
        // release still pending.
        if (totalExp >= expToLevel)
        {
            level ++;
            statPointsLeft++;
            prevExpToLevel = expToLevel;
            expToLevel = (int)(Vars.knightExpMult * expToLevel) + 100;
            if (soundPause <= 0)
                soundBank.PlayCue("knight_intang");
            Release(9, 1);
        }

        // Unspent stat points keep a gold pulse going.
        if (statPointsLeft > 0)
        {
            tintCount = 1.0f;
            gfx.tintColor = Color.Gold;
        }

        // At or below 30% of maxHealth the heartbeat plays only on entry, the red tint overrides
        // the gold one because it is assigned later, and limitBreak doubles swing damage. Above
        // the threshold, the silence cue is played every frame.
        if (health / maxHealth <= 0.3f)
        {
            if (!limitBreak)
                soundBank.PlayCue("heartbeat");
            tintCount = 1.0f;
            gfx.tintColor = new Color(255, 0, 0, 144);
            limitBreak = true;
        }
        else
        {
            soundBank.PlayCue("silence");
            limitBreak = false;
        }

        // tintAmount bounces between 0 and 1 at a rate of dt while tintCount lasts, then fades
        // back to 0.
        if (tintCount > 0)
        {
            if (gfx.tintAmount <= 0)
                tintGoingUp = true;
            if (gfx.tintAmount >= 1)
                tintGoingUp = false;
            if (!tintGoingUp)
                gfx.tintAmount -= dt;
            else
                gfx.tintAmount += dt;
            tintCount = Math.Max(tintCount - dt, 0);
        }
        else
        {
            if (gfx.tintAmount > 0)
            {
                tintGoingUp = false;
                gfx.tintAmount -= dt;
            }
        }

        // When the combo window lapses with more than 1500 on comboMeter, the meter resets and
        // comboWait starts at 3.
        if (comboCount > 0)
            comboCount -= dt;
        else if (comboMeter > 1500)
        {
            comboWait = 3;
            comboMeter = 0;
        }

       if (comboWait > 0)
            comboWait -= dt;

       for (int i = 0; i < immunity.Length; i++)
       {
           immunity[i] = Math.Max(immunity[i] - dt, 0);
       }

        if (shieldCount > 0)
            shieldCount -= dt;
        if (damageCount > 0)
            damageCount -= dt;

        // Passive regen is 3 * (charisma * aetherRegenMult + 1) per dt unit. With a product of 1
        // this is 6 per unit, so a step taken just below 100 can land slightly above it.
        if (cardPower < 100)
            cardPower += dt * 3f * (charisma * Vars.aetherRegenMult + 1);

        // Skill and level-up cues play only once this reaches 0. Since it starts at 3, those cues
        // are silent early on.
        soundPause = Math.Max(soundPause - dt, 0);

           gfx.Update(dt, body.pos, dir, vel, body.rad, swingDelay, 1, painTicker);
		}



        /// <summary>
        /// Queues a skill for the next Update and records its level. There is only one pending
        /// release at a time, so a second call before Update replaces the first. skillNumber must
        /// be below 64. The method always returns true.
        /// </summary>
        public bool Release(int skillNumber, int skillLevel)
        {
            releaseSkill = true;
            skillSelected = skillNumber;
            skillRelease[skillNumber] = skillLevel;
            return true;
        }

        /// <summary>
        /// Fills slots 0 to 14 with five skill lines of three tiers each. Each line shares an icon
        /// color, and only its first tier carries a description. Slots 15 to 63 stay null.
        /// </summary>
        public void initCrusader(ContentList contentList)
        {
            //Fill the skill array.
            skillArray[0] = new Skill(contentList.shield_icon1, Color.White,
                "Smite \nStuns enemies in a radius around you. \nYou release a free one when you level up.", "Smite",
                1, 1, 1, 1, false);
            skillArray[1] = new Skill(contentList.shield_icon2, Color.White,
                "", "Better Smite", 1, 1, 2, 2, false);
            skillArray[2] = new Skill(contentList.shield_icon3, Color.White,
                "", "Best Smite", 1, 1, 3, 3, false);
            skillArray[3] = new Skill(contentList.dash_icon1, Color.Yellow,
                "Dash \nHurtles you rapidly to the targeted area. \nYou're invincible while dashing.", "Dash", 
                4, 2, 1, 1, 3, false);
            skillArray[4] = new Skill(contentList.dash_icon2, Color.Yellow,
                "", "Dash 2", 4, 2, 2, 2, 3, false);
            skillArray[5] = new Skill(contentList.dash_icon3, Color.Yellow,
                "", "Dash 3", 4, 2, 3, 3, 3, false);
            skillArray[6] = new Skill(contentList.sword_icon1, Color.Red,
                "Zealotry \nIncreases attack speed and sword length. \nRaise your Aether to lengthen the duration.", "Zealotry", 
                12, 3, 1, 1, false);
            skillArray[7] = new Skill(contentList.sword_icon2, Color.Red,
                "", "Zealotry 2", 12, 3, 2, 2, false);
            skillArray[8] = new Skill(contentList.sword_icon3, Color.Red,
                "", "Zealotry 3", 12, 3, 3, 3, false);
            skillArray[9] = new Skill(contentList.beam_icon1, Color.Blue,
                "Holy Beam \nShoots a massive beam of holy energy. \nFeatures awesome piercing action.", "Holy Beam", 
                24, 4, 1, 1, 1, false);
            skillArray[10] = new Skill(contentList.beam_icon2, Color.Blue,
                "", "Holy Beams", 24, 4, 2, 2, 2, false);
            skillArray[11] = new Skill(contentList.beam_icon3, Color.Blue,
                "", "Holy Beamz", 24, 4, 3, 3, 3, false);
            skillArray[12] = new Skill(contentList.heal_icon1, Color.Lime,
                "Succor \nRestores a portion of your health. \nThe rarest Succor heals you completely.", "Succor", 
                4, 5, 1, 1, false);
            skillArray[13] = new Skill(contentList.heal_icon2, Color.Lime,
                "", "Better Succor", 4, 5, 2, 1, false);
            skillArray[14] = new Skill(contentList.heal_icon3, Color.Lime,
                "", "Best Succor", 4, 5, 3, 1, false);
        }

        /// <summary>
        /// Each skill has a start block, which runs when skillSelected matches and releaseSkill is
        /// raised and clears the flag, followed by an ongoing block that runs every frame while
        /// that effect is active.
        /// </summary>
        public void updateCrusaderSkills(float dt, Zombie[] zombieList,  Sound soundList,
            ParticleBarn particleBarn, MistBarn mistBarn, SoundBank soundBank)
        {
            // Skill number 1 starts a dunk ring at radius 0. Bumping timesDunked gives this ring a
            // fresh id, so every zombie can be hit once more.
            if ((skillSelected == 1) && (releaseSkill == true))
            {
                releaseSkill = false;
                dunking = true;
                if (soundPause <= 0)
                    soundBank.PlayCue("knight_smite");
                dunkRingRad = 0;
                dunkRingWidth = 0.25f * body.rad;
                timesDunked++;
            }
            if ((dunking))
            {
                // The ring grows at 35 * rad * level per dt unit, while its width of 2.5 (for rad
                // 10) shrinks by 5 per unit. After 0.5 units the width is 0 and Draw ends the
                // dunk, so at level 1 the ring reaches about 175.
                dunkRingRad += dt * 35 * body.rad * skillRelease[1];
                dunkRingWidth -= dt * 0.5f * body.rad;

                mistBarn.PushGrid(body.pos, dunkRingRad, Vector2.Zero, 0.025f * (charisma * Vars.smiteDamageAetherMult + Vars.smiteDamageRarityMult * skillRelease[1]));
                for (int i = 0; i < zombieList.Length; i++)
                {
                    if (zombieList[i].isAlive())
                    {
                        float sumRad1 = dunkRingRad + zombieList[i].getRadius();
                        Vector2 temp1 = body.pos - zombieList[i].body.pos;
                        float len1 = temp1.Length();

                        // Overlap with the ring plus the lastDunk guard limits each zombie to one
                        // hit per dunk.
                        if (len1 - sumRad1 < 0.0 && zombieList[i].lastDunk < timesDunked)
                        {
                            // The damage roll runs from charisma * aetherMult + rarityMult * level
                            // up to 1.5 times both terms, with both bounds truncated to int.
                            float d = random.Next((int)(charisma * Vars.smiteDamageAetherMult + Vars.smiteDamageRarityMult * skillRelease[1]), (int)(charisma * Vars.smiteDamageAetherMult * 1.5f + Vars.smiteDamageRarityMult * 1.5f * skillRelease[1]));
                            DoDamage(zombieList[i], d, body.pos, soundList, particleBarn, soundBank);
                            RunStats.Current.smiteDamage += d;
                            // Integer division means charisma adds 1 stun per 4 points. Charisma 4
                            // at level 1 gives 2 + 1 + 5 = 8.
                            zombieList[i].setStunCount(2 + charisma / 4 + skillRelease[1] * 5);
                            zombieList[i].lastDunk = timesDunked;
                            if (zombieList[i].Health <= 0)
                            {
                                cardPower += Vars.smiteRegen;
                                TotalExp += zombieList[i].getExpValue();
                            }
                        }
                        // The ring also cancels the missiles of Spitter and Knight zombies it
                        // overlaps, by zeroing their Life on every frame it touches them.
                        if (zombieList[i].ZombieType == ZombieType.Spitter || zombieList[i].ZombieType == ZombieType.Knight)
                        {
                            for (int j = 0; j < zombieList[i].MissileList.Length; j++)
                            {
                                if (zombieList[i].MissileList[j] != null)
                                {
                                    sumRad1 = dunkRingRad + zombieList[i].MissileList[j].Radius;
                                    temp1 = body.pos - zombieList[i].MissileList[j].Position;
                                    len1 = temp1.Length();

                                    if (len1 - sumRad1 < 0.0)
                                    {
                                        zombieList[i].MissileList[j].Life = 0;
                                    }
                                }
                            }

                        }
                    }

                }
            }

            // Skill number 2 starts a dash toward the mouse point. It lasts up to 1 dt unit
            // (dashCount), and its ring radius is 20 * level.
            if ((skillSelected == 2) && (releaseSkill == true))
            {
                releaseSkill = false;
                teleportVec = new Vector2(mouseStateCurrent.X, mouseStateCurrent.Y);
                dashing = true;
                dashCount = 1.0f;
                if (soundPause <= 0)
                    soundBank.PlayCue("knight_dex");
                dashRingRad = skillRelease[2] * 20;
                dashRingWidth = 0.5f * body.rad;
            }
            // While dashing, the shield is refreshed each frame and keyboard movement is off.
            // Zombies within 20 * level of the knight take damage on every frame they stay in
            // range, because there is no once-per-dash guard.
            if (dashing)
            {
                shieldCount = 1.0f;
                isMobile = false;
                for (int i = 0; i < zombieList.Length; i++)
                {
                    if (zombieList[i].isAlive())
                    {
                        float sumRad1 = skillRelease[2]*20 + zombieList[i].getRadius();
                        Vector2 temp1 = body.pos - zombieList[i].body.pos;
                        float len1 = temp1.Length();

                        if (len1 - sumRad1 < 0.0)
                        {
                            cardPower += Vars.dashRegen;
                            // The roll runs from charisma * aetherMult + rarityMult * level up to
                            // twice both terms.
                            float d = random.Next((int)(charisma * Vars.dashDamageAetherMult + Vars.dashDamageRarityMult * skillRelease[2]), (int)(charisma * Vars.dashDamageAetherMult * 2.0f + Vars.dashDamageRarityMult * 2.0f * skillRelease[2]));
                            DoDamage(zombieList[i], d, body.pos, soundList, particleBarn, soundBank);
                            RunStats.Current.dashDamage += d;
                            if (zombieList[i].Health <= 0)
                            {
                                TotalExp += zombieList[i].getExpValue();
                                comboCount = 1.0f;
                                comboMeter++;
                                cardPower += Vars.dashRegen * 2;
                            }
                        }
                    }

                }
                // Each frame the knight closes a tenth of the remaining distance, independent of
                // dt. From 300 away it takes 22 frames (300 * 0.9^22 ≈ 29.5) to get within 30,
                // where the dash stops.
                Vector2 distanceVec = teleportVec - body.pos;
                if(distanceVec.Length() > 30)
                {
                    body.pos += distanceVec/10;
                    // Trail particles scale with the dash level, 5 per level each frame.
                    SpawnParticles(particleBarn, 5*skillRelease[2], 1.0f, body.pos*1.001f,
                    ZombieGfx.RandomizeColor(random, Color.Yellow, 35));
                }
                else
                {
                    dashing = false;
                    isMobile = true;
                }
            }

            // Skill number 3 starts Zealotry for 7 + charisma / 4 (integer) dt units.
            if ((skillSelected == 3) && (releaseSkill == true))
            {
                releaseSkill = false;
                swording = true;
                swordCount = 7 + charisma / 4;
                if (soundPause <= 0)
                    soundBank.PlayCue("knight_str");
                swordRingRad = 0;
                swordRingWidth = 0.25f * body.rad;
            }
            // The ring pulses: while swordGoingUp is set the radius grows and the width shrinks.
            // The flag flips when the width leaves the 0 to 0.25 * rad band.
            if ((swordCount > 0))
            {
                swordCount -= dt;
                if (swordRingWidth <= 0)
                    swordGoingUp = false;
                if (swordRingWidth >= 0.25f * body.rad)
                    swordGoingUp = true;
                if (swordGoingUp)
                {
                    swordRingRad += dt * 15 * body.rad;
                    swordRingWidth -= dt * 0.5f * body.rad;
                }
                else
                {
                    swordRingRad -= dt * 15 * body.rad;
                    swordRingWidth += dt * 0.5f * body.rad;
                }
                // In the last 3 units the blade blinks. The blend is (int)(swordCount * 20) modulo
                // 3 above 2.25 and modulo 2 below, clamped to 0 to 1. At swordCount 2.40 this
                // gives 48 % 3 = 0, which is grey, and at 2.45 it gives 49 % 3 = 1, which is red.
                if (swordCount < 3)
                    gfx.swordColor = Color.Lerp(new Color(0.9f, 0.9f, 0.9f), Color.Red, MathHelper.Clamp((int)(swordCount * 20.0f) % Math.Max(1 + (int)(swordCount - 0.25f), 2), 0.0f, 1.0f));
                else
                    gfx.swordColor = Color.Red;
                // The sword is scaled by level: at level 2 the reach becomes 40 * 1.75 * 2 = 140
                // and the base swing speed 230. The swingSpeed used by Update only picks this up
                // when refreshStats runs.
                gfx.swordLength = 9.0f * skillRelease[3];
                gfx.swordWidth = skillRelease[3];
                swingRange = baseSwingRange*1.75 * skillRelease[3];
                baseSwingSpeed = 115 * skillRelease[3];
            }
            else
            {
                // With Zealotry off, the reach and base swing speed go back to the constructor's
                // 40 and 60 every frame.
                swordCount = 0;
                swording = false;
                gfx.swordColor = new Color(0.9f, 0.9f, 0.9f);
                gfx.swordLength = KnightGfx.baseSwordLength;
                gfx.swordWidth = KnightGfx.baseSwordWidth;
                swingRange = 40;
                baseSwingSpeed = 60;
            }

            // Skill number 4 fires a beam from the knight toward the mouse point, with speed 6 and
            // radius 30 * level. Its damage runs from charisma * aetherMult + rarityMult * level
            // up to twice both terms. The cue plays even when every slot is full and no beam is
            // created.
            if ((skillSelected == 4) && (releaseSkill == true))
            {
                releaseSkill = false;
                currentVec = body.pos;
                shotVec = new Vector2(mouseStateCurrent.X, mouseStateCurrent.Y);
                float shotSpeed = 6;
                shotRingRad = 30*skillRelease[4];
                float minDamage = charisma * Vars.beamDamageAetherMult + Vars.beamDamageRarityMult * skillRelease[4];
                float maxDamage = charisma * 2 * Vars.beamDamageAetherMult + Vars.beamDamageRarityMult * 2.0f * skillRelease[4];

                for (int i = 0; i < kMaxMissiles; i++)
                {
                    if (knightMissiles[i] == null)
                    {
                        knightMissiles[i] = new Missile(currentVec, shotVec, shotSpeed,
                            shotRingRad, minDamage, maxDamage, true, TeamFlag.Player);
                        break;
                    }
                }
                if (soundPause <= 0)
                    soundBank.PlayCue("knight_beam");

            }
                
            // Beams advance by Speed * Normal per frame, independent of dt.
            for (int i = 0; i < kMaxMissiles; i++)
            {
                if (knightMissiles[i] != null)
                {
                    knightMissiles[i].Position +=
                        knightMissiles[i].Speed * knightMissiles[i].Normal;
                    // The particle loop runs while j < Damage * Radius / 5000. Damage 50 with
                    // radius 30 gives 0.3, which is one particle, and damage 100 with radius 90
                    // gives 1.8, which is two. The angle covers 0 to π and a random sign on Y
                    // mirrors it, so particles land anywhere on the ring.
                    for (int j = 0; j < knightMissiles[i].Damage* knightMissiles[i].Radius/5000; j++)
                    {
                        float radians = (float)random.Next(0, 3141) / 1000;
                        int direction;
                        if (random.Next(0, 2) == 0)
                            direction = -1;
                        else
                            direction = 1;
                        SpawnParticles(particleBarn, 1, 1.0f,
                            new Vector2((int)(knightMissiles[i].Position.X + knightMissiles[i].Radius * Math.Cos(radians)), (int)(knightMissiles[i].Position.Y + direction * (knightMissiles[i].Radius * Math.Sin(radians)))), Color.White);
                    }
                    // Expired beams are cleared before their collision test, so they cannot hit on
                    // the frame they expire.
                    knightMissiles[i].Life -= dt;
                    if (knightMissiles[i].Life <= 0)
                    {
                        knightMissiles[i] = null;
                        continue;
                    }
                    mistBarn.PushGrid(knightMissiles[i].Position, knightMissiles[i].Radius,
                        0.05f * knightMissiles[i].Speed * knightMissiles[i].Normal, 0.5f);
                    for (int j = 0; j < zombieList.Length; j++)
                    {
                        if (zombieList[j].isAlive())
                        {
                            // The extra 4 matches the ring width drawn for beams in Draw.
                            float sumRad = knightMissiles[i].Radius + 4 + zombieList[j].getRadius();
                            Vector2 temp1 = knightMissiles[i].Position - zombieList[j].body.pos;
                            float length = temp1.Length();

                            if (length - sumRad < 0.0)
                            {
                                // Each zombie's immunity entry for this beam slot blocks repeat
                                // hits while it is positive. A hit adds dt * 10 to that entry, so
                                // a piercing beam hits the same zombie again only after the entry
                                // falls back.
                                if (zombieList[j].MissileImmunity[i] <= 0)
                                {
                                    float tempDamage = random.Next((int)knightMissiles[i].Damage, (int)knightMissiles[i].MaxDamage);
                                    DoDamage(zombieList[j], tempDamage,
                                    knightMissiles[i].Position, soundList, particleBarn, soundBank);
                                    RunStats.Current.holyDamage += tempDamage;
                                    zombieList[j].MissileImmunity[i] += dt * 10;
                                    cardPower += Vars.beamRegen;
                                    if (zombieList[j].Health <= 0)
                                    {
                                        TotalExp += zombieList[j].getExpValue();
                                        cardPower += Vars.beamRegen * 4;
                                    }
                                    // A non-piercing beam is removed at its first hit, and the
                                    // break stops it from checking further zombies.
                                    if (!knightMissiles[i].Piercing)
                                    {
                                        knightMissiles[i] = null;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // Skill number 9 is the free smite queued on level up. It ignores soundPause, and if
            // DeathSmite was set it plays the respawn cue once and clears the flag.
            if ((skillSelected == 9) && (releaseSkill == true))
            {
                releaseSkill = false;
                smiting = true;
                smiteRingRad = 0;
                smiteRingWidth = 0.25f * body.rad;
            if (deathSmite)
            {
                soundBank.PlayCue("knight_respawn");
                deathSmite = false;
            }
            }
                if ((smiting))
                {
                    // The smite ring grows at 35 * rad * 7, which is 2450 per dt unit for rad 10.
                    // Its width runs out after 0.5 units, where Draw ends it, by which point the
                    // ring has reached about 1225.
                    smiteRingRad += dt * 35 * body.rad * 7;
                    smiteRingWidth -= dt * 0.5f * body.rad;

                for (int i = 0; i < zombieList.Length; i++)
                {
                    // Beast zombies are skipped entirely. The smite deals 0 damage through
                    // DoDamage and stuns for 5. Its hit-once key is deaths + level, which rises
                    // with each level up or death. The test uses the bare ring radius without
                    // adding the zombie's radius.
                    if (zombieList[i].isAlive() && (zombieList[i].ZombieType != ZombieType.Beast))
                    {
                        Vector2 temp1 = body.pos - zombieList[i].body.pos;
                        float len1 = temp1.Length();


                        if (len1 < smiteRingRad && zombieList[i].lastSmite < deaths + level)
                        {
                            DoDamage(zombieList[i], 0, body.pos, soundList, particleBarn, soundBank);
                            zombieList[i].setStunCount(5);
                            zombieList[i].lastSmite = deaths + level;
                        }
                        if (zombieList[i].ZombieType == ZombieType.Spitter || zombieList[i].ZombieType == ZombieType.Knight)
                        {
                            for (int j = 0; j < zombieList[i].MissileList.Length; j++)
                            {
                                if (zombieList[i].MissileList[j] != null)
                                {
                                    float sumRad1 = smiteRingRad + zombieList[i].MissileList[j].Radius;
                                    temp1 = body.pos - zombieList[i].MissileList[j].Position;
                                    len1 = temp1.Length();

                                    if (len1 - sumRad1 < 0.0)
                                    {
                                        zombieList[i].MissileList[j].Life = 0;
                                    }
                                }
                            }

                        }
                    }

                }
            }
                // The dash timer runs out after 1 dt unit. At that point the dash ends even if the
                // target was not reached, and movement is restored every frame the timer stays at
                // 0.
                if(dashCount > 0)
                {
                dashRingWidth -= dt * 0.5f * body.rad;
                    dashCount -= dt;
                }
            else
                {
                dashCount = 0;
                dashing = false;
                isMobile = true;
                }

        }

        /// <summary>
        /// Adds rings for every active effect and each live beam, then the knight graphics.
        /// Clearing dunking and smiting once their ring widths reach 0 also happens here. The heal
        /// ring's radius is scaled by healCount / 5, which starts at 0.6 and shrinks to 0.
        /// </summary>
        public void Draw(ZGraphics zGraphics)
		{
     
				Vector2 drawPos = body.pos;

                if (healCount > 0)
                    zGraphics.AddRing(drawPos, 1.0f, healRingRad*(healCount/5), healRingWidth, Color.Yellow);

                if (dashCount > 0)
                    zGraphics.AddRing(drawPos, 1.0f, dashRingRad, dashRingWidth, Color.Yellow);
                if (dunkRingWidth > 0)
                {
                    zGraphics.AddRing(drawPos, 1.0f, dunkRingRad, dunkRingWidth, Color.White);
                }
                else
                    dunking = false;
                if (smiteRingWidth > 0)
                {
                    zGraphics.AddRing(drawPos, 1.0f, smiteRingRad, smiteRingWidth, Color.Gold);
                }
                else
                    smiting = false;

                for(int i = 0; i < kMaxMissiles; i++)
                {
                    if (knightMissiles[i] != null)
                    {
                        zGraphics.AddRing(knightMissiles[i].Position, 1.0f, knightMissiles[i].Radius, 4, Color.White);
                    }
                }
                if(swordCount > 0)
                    zGraphics.AddRing(drawPos, 1.0f, swordRingRad, swordRingWidth, Color.Red);

                gfx.Draw(zGraphics);
		}

		/// <summary>
		/// Ignored while shielded or invincible. Damage is reduced by Resistance and floored at
		/// 0.25: with a Resistance of 1.75, a hit of 5 deals 3.25 and a hit of 1 deals 0.25. Health
		/// stops at 0, and death is processed by the next Update. The particle count and spread use
		/// the unreduced amount, and when origin coincides with the knight the particles get zero
		/// velocity.
		/// </summary>
		public void TakeDamage(float amount, Vector2 origin,
            ParticleBarn particleBarn, SoundBank soundBank)
		{
            if (shieldCount > 0 || isInvincible)
                return;
            float actualAmount = Math.Max(0.25f,amount - (strength*Vars.strengthResistMult - 0.25f));
            damage = actualAmount;
            damageCount = 2;
            RunStats.Current.damageTaken += damage;
            health = Math.Max(0, health - actualAmount);
            painTicker = 1.0f;
            cardPower += Vars.damageRegenMult*actualAmount;
			int nParticles = (int)(7.5f*amount);
            float spread = 10.0f * amount;

			for (int i = 0; i < nParticles; ++i)
			{
				Vector2 bvecN = body.pos - origin;
				Vector2 towardsSource = (bvecN.LengthSquared() > 1e-6f) ? Vector2.Normalize(body.pos - origin) : new Vector2(0.0f);
				Vector2 vel = towardsSource*MathHelper.Lerp(25.0f, spread, (float)random.NextDouble());
                particleBarn.AddParticle(body.pos + body.rad*ZombieGfx.RandomVector(random), vel,
                    ZombieGfx.RandomizeColor(random, Color.Red, 50));
			}

            soundBank.PlayCue("metal_impact");
		}

        /// <summary>
        /// Every call adds to the run's damageDone total, including the smite's 0.
        /// </summary>
        private void DoDamage(Zombie z, float amount, Vector2 origin, Sound soundList, ParticleBarn particleBarn, SoundBank soundBank)
        {
            z.TakeDamage(amount, origin, soundList, particleBarn, soundBank);
            RunStats.Current.damageDone += amount;
        }

        /// <summary>
        /// Recomputes the derived stats from the base values and stats. Current health is not
        /// clamped to a new maxHealth. During Zealotry the strength bonus to swing speed is left
        /// out. Dexterity, luck and intangibles do not enter these formulas.
        /// </summary>
        public void refreshStats()
        {
            maxHealth = baseMaxHealth;
            hitPower = baseHitPower + strength * Vars.strengthDamageMult;
             if(swordCount > 0)
        swingSpeed = baseSwingSpeed;
             else
                 swingSpeed = baseSwingSpeed + strength * Vars.strengthSwingSpeedMult;
            speed = baseSpeed + devotion * Vars.devotionKnightSpeedMult;
        }

        public bool ClickPause
        {
            get { return clickPause; }
            set { clickPause = value; }
        }

        public bool DeathSmite
        {
            get { return deathSmite; }
            set { deathSmite = value; }
        }

        public float Time
        {
            get { return time; }
            set { time = value; }
        }

        public float SoundPause
        {
            get { return soundPause; }
            set { soundPause = value; }
        }

        /// <summary>
        /// Dt units needed to refill card power from 0 to 100 at the passive regen rate; a rate of
        /// 6 per unit gives about 16.7.
        /// </summary>
        public float CardRegen
        {
            get { return 100f/ (3f * (charisma * Vars.aetherRegenMult + 1)); }
        }

        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public float HitPower
        {
            get { return hitPower; }
        }

        public float Resistance
        {
            // The same reduction that TakeDamage subtracts from incoming damage.
            get { return strength * Vars.strengthResistMult - 0.25f; }
        }

        public int Deaths
        {
            get { return deaths; }
            set { deaths = value; }
        }

        public bool EnderDeployed
        {
            get { return enderDeployed; }
            set { enderDeployed = value; }
        }

        public Vector2 Pos
        {
            get { return body.pos; }
            set { body.pos = value; }
        }

        

        public bool isAlive()
		{
			return alive;
		}

		public void setAlive(bool b)
		{
			alive = b;
		}

		/// <summary>
		/// Adds health, capped at maxHealth.
		/// </summary>
		public void Heal(float amount)
		{
			health = Math.Min(maxHealth, health + amount);
		}

		public float getHealth()
		{
			return health;
		}

		public float getMaxHealth()
		{
			return maxHealth;
		}

        public int getLevel()
        {
            return level;
        }

        public void setLevel(int level)
        {
            this.level = level;
        }

        public int TotalExp
        {
            get { return totalExp; }
            set { totalExp = value; }
        }

		public int PrevExpToLevel
		{
			get { return prevExpToLevel; }
            set { prevExpToLevel = value; }
		}

        public int ExpToLevel
        {
            get { return expToLevel; }
            set { expToLevel = value; }
        }

        public int StatPointsLeft
        {
            get { return statPointsLeft; }
            set { statPointsLeft = value; }
        }

        public int SkillPointsLeft
        {
            get { return skillPointsLeft; }
            set { skillPointsLeft = value; }
        }

        public int HandSize
        {
            get { return handSize; }
            set { handSize = value; }
        }

        public double getDistance()
        {
            return detectionRange;
        }

        public void setDistance(double d)
        {
            detectionRange = d;
        }

        public float getRadius()
        {
            return body.rad;
        }

        public float ShieldCount
        {
            get { return shieldCount; }
            set { shieldCount = value; }
        }

        public float[] Immunity
        {
            get { return immunity; }
            set { immunity = value; }
        }

        public float CardPower
        {
            get { return cardPower; }
            set { cardPower = value; }
        }

        /// <summary>
        /// Each stat setter stores the value and immediately calls refreshStats to recompute the
        /// derived values.
        /// </summary>
        public int Strength
        {
            get { return strength; }
            set { 
                strength = value;
                this.refreshStats();
            }
        }

        public int Dexterity
        {
            get { return dexterity; }
            set { 
                dexterity = value;
                this.refreshStats();
            }
        }

        public int Charisma
        {
            get { return charisma; }
            set { 
                charisma = value;
                this.refreshStats();
            }
        }

        public int Intangibles
        {
            get { return intangibles; }
            set { 
                intangibles = value;
                this.refreshStats();
            }
        }

        public int Luck
        {
            get { return luck; }
            set { 
                luck = value;
                this.refreshStats();
            }
        }

        public int Devotion
        {
            get { return devotion; }
            set
            {
                devotion = value;
                this.refreshStats();
            }
        }

        public Skill[] SkillArray
        {
            get { return skillArray; }
            set { skillArray = value; }
        }

        public Missile[] KnightMissiles
        {
            get { return knightMissiles; }
            set { knightMissiles = value; }
        }

        public int[] BeastID
        {
            get { return beastID; }
            set { beastID = value; }
        }

        public int SkillSelected
        {
            get { return skillSelected; }
            set { skillSelected = value; }
        }

        public int MaxWaveID
        {
            get { return maxWaveID; }
            set { maxWaveID = value; }
        }


        public float Damage
        {
            get { return damage; }
            set { damage = value; }
        }

        public float DamageCount
        {
            get { return damageCount; }
            set { damageCount = value; }
        }

        public KnightClass KnightClass
        {
            get { return knightClass; }
            set { knightClass = value; }
        }

        /// <summary>
        /// Keeps the knight's circle inside the world rectangle by clamping its centre to at least
        /// rad from each edge. With worldMinX 0 and rad 10, X is held at 10 or more.
        /// </summary>
        public void Constrain()
        {
            if (body.pos.X <= (worldMinX + body.rad))
            {
                body.pos.X = worldMinX + body.rad;
            }
            if (body.pos.X >= (worldMaxX - body.rad))
            {
                body.pos.X = worldMaxX - body.rad;
            }
            if (body.pos.Y >= (worldMaxY - body.rad))
            {
                body.pos.Y = worldMaxY - body.rad;
            }
            if (body.pos.Y <= (worldMinY + body.rad))
            {
                body.pos.Y = worldMinY + body.rad;
            }
        }


	}
}
