/*
 * Simulates one enemy in a top-down arena. A per-type set method fills in size, look, health,
 * speed, aim prediction, reach and experience value, and Update then runs once per tick: death
 * handling, the type's movement and attack routine, stun and immunity countdowns, graphics, and
 * clamping to the world. Movement is Verlet-style: velocity is read as pos minus oldPos, so
 * teleports move oldPos as well and knockback is applied by nudging oldPos. Melee types share
 * updateCreep and Swing, which pair a swingDelay cooldown with an attackWait wind-up before damage
 * lands on the Knight. Spitters, the acidic ender and the knight type keep their own missile
 * slots, which their update routines advance and Draw renders as rings. setQueued must run before
 * the zombie acts, because it stores the world bounds that Constrain, SetToEdge and InBounds read.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez
{
	class Zombie
	{
		/// <summary>
		/// Shared by all zombies, so every roll for colours, prediction, damage, sounds and spawn
		/// angle draws from one sequence.
		/// </summary>
		private static Random random = new Random();
		/// <summary>
		/// Dot-product limit between dir and the direction to the target: 0.25 means anything
		/// within about 75.5 degrees to either side counts as facing for a melee swing.
		/// </summary>
		private const float zFacingThreshold = 0.25f;
		/// <summary>
		/// Stricter dot-product limit, about 25.8 degrees to either side, used before a spit or a
		/// beam spell, so ranged attacks need the zombie nearly lined up.
		/// </summary>
		private const float zShootingThreshold = 0.90f;
		/// <summary>
		/// Number of missile slots that the spitter and knight loops scan when firing, moving,
		/// hit-testing and drawing.
		/// </summary>
		private const int kMaxMissiles = 8;

		public Body body;
		public Vector2 dir;
		public Vector2 spawnDir;
		private string name;
		private float speed;
		private float prediction;
		/// <summary>
		/// tubeHealth is separate from health; only TubeUpdate drains it, and it starts between 1
		/// and 2.
		/// </summary>
		private float health, maxHealth, tubeHealth;
		/// <summary>
		/// Cooldown lowered by dt times swingSpeed; a swing may start once it reaches zero, and
		/// Swing then resets it to 60.
		/// </summary>
		private float swingDelay;
		/// <summary>
		/// Knight-type countdown between spells, also scaled by swingSpeed.
		/// </summary>
		private float spellDelay;
		private float swingSpeed;
        private float baseSwingSpeed;
		/// <summary>
		/// While above zero TakeDamage ignores every hit; in this class it is set by setImmuneCount
		/// and by the exploder rule in TakeDamage.
		/// </summary>
		private float immuneCount;
		/// <summary>
		/// While above zero the AI routines skip steering and attacks, and the stun visual pulses.
		/// </summary>
		private float stunCount;
		/// <summary>
		/// Sword-spell timer for the knight type: the sword cast sets it to 8 and updateKnight
		/// lowers it by dt.
		/// </summary>
		private float swordCount;
		public int lastSmite;
		public int lastDunk;
		private int expValue;
		private float hitPower;
        private int waveID; //only applies to ender/knight

        // creep zombie method variables
        private Vector2 toSmartTarget;
        
        // spitter variables
        private Vector2 oppVec;
        private bool flee;

        // knight variables
        private Vector2 shotVec;
        private Vector2 currentVec;
        private float beamRingRad;
        private float beamRingWidth;
        private Color beamRingColor;

        private Color spitColor;

        // zombie output skills
        private Missile[] zombieMissiles;
        /// <summary>
        /// Set to 1 by every hit and lowered by 2.5 per unit of dt, so it lasts 0.4 units; while it
        /// is above zero Update does not turn dir with velocity, and the graphics receive it.
        /// </summary>
        private float painTicker;

		/// <summary>
		/// One timer per Knight missile slot and one per battlefield explosion slot; Update lowers
		/// each by dt and stops it at zero.
		/// </summary>
		private float[] missileImmunity;
		private float[] explosionImmunity;

		/// <summary>
		/// Scratch distance, normally to the Knight; updateSpitter overwrites it with distances to
		/// the world edge.
		/// </summary>
		private float distToTarget;
		private float baseSwingRange;
        private float swingRange;
        private float seekRange;
		/// <summary>
		/// queued changes only through setQueued; alive changes through setAlive, the death branch
		/// of Update and TubeUpdate.
		/// </summary>
		private bool alive, queued;
		/// <summary>
		/// Direction flags for the stun shimmer and for the knight's pulsing sword ring.
		/// </summary>
		private bool stunGoingUp, swordGoingUp;
		private bool shooting;
		private bool swinging;
        private ZombieType type;
        private ZombieType subtype;
		/// <summary>
		/// Self-destruct countdown for the exploder; whenever it is at or below 1, updateExploder
		/// drains health.
		/// </summary>
		private float explodeTimer;
		/// <summary>
		/// Multiplier on the oldPos nudge in TakeDamage: 1 by default, lower for the heavy types.
		/// </summary>
		private float knockback;
		/// <summary>
		/// Greeting timer used by updateKnight.
		/// </summary>
		private float soundPause;
        /// <summary>
        /// False until the knight type's first summon spell; while false the greeting cue can play
        /// and the spell choice is forced to the summon.
        /// </summary>
        private bool playOnce;
		/// <summary>
		/// World rectangle stored by setQueued; Constrain, SetToEdge and InBounds all read it, so
		/// their results only make sense after the zombie has been queued.
		/// </summary>
		private float worldMinX, worldMinY, worldMaxX, worldMaxY;
		/// <summary>
		/// Last hit amount and how long it stays reported: damageCount starts at 2.0 on a hit and
		/// Update lowers it by dt.
		/// </summary>
		private float damage, damageCount;
		/// <summary>
		/// Wind-up between starting a swing and the hit landing; Update lowers it by dt, and Swing
		/// deals damage only once it is zero.
		/// </summary>
		private float attackWait;

		/// <summary>
		/// Three graphics holders: UpdateGfx, DrawGfx and AddGfxToGibBarn use beastGfx if set, else
		/// knightGfx if set, else gfx.
		/// </summary>
		private ZombieGfx gfx;
        private BeastGfx beastGfx;
        private KnightGfx knightGfx;

		/// <summary>
		/// Builds an inactive zombie at (x, y) with oldPos equal to pos, so it starts with zero
		/// velocity; a set method must then give it a type and stats, and setAlive makes it active.
		/// </summary>
		public Zombie(float x, float y)
		{
			body = new Body(this);
			body.type = (uint)BodyType.kZombie;
			body.collides = (uint)BodyType.kAll;
			body.pos.X = x;
			body.pos.Y = y;
			body.oldPos.X = x;
			body.oldPos.Y = y;
			body.drag = 0.5f;
			dir = new Vector2(0, 1);
			spawnDir = new Vector2(0, 0);
			// A random value in [1, 2), so zombies run through TubeUpdate last different times.
			tubeHealth = 1 + (float)random.NextDouble();
			swingDelay = 15.0f;
			lastSmite = -1;
			lastDunk = -1;
			toSmartTarget = new Vector2(0, 1);
			painTicker = 0;
			// Sized to match the Knight's missile array and the battlefield's explosion array, one
			// timer per slot.
			missileImmunity = new float[Knight.kMaxMissiles];
			explosionImmunity = new float[Battlefield.kMaxExplosions];
			alive = false;
			gfx.Initialize();
			knockback = 1;
			name = "Unknown Zombie";
		}

		/// <summary>
		/// Basic melee type. prediction falls in [0, 0.5), so the creep leads its target at most
		/// halfway between straight pursuit and the smoothed intercept, and speed gets up to 0.01
		/// of random jitter. The level argument is not read.
		/// </summary>
		public void setCreep(int level){
			body.rad = 6.0f;
			gfx.headColor = ZombieGfx.RandomizeColor(random, Color.Olive, 15);
			gfx.bodyColor = ZombieGfx.RandomizeColor(random, Color.SaddleBrown, 15);
			gfx.leftColor = ZombieGfx.RandomizeColor(random, Color.DarkGoldenrod, 15);
			gfx.rightColor = ZombieGfx.RandomizeColor(random, Color.DarkGoldenrod, 15);
			health = Vars.creepOneHealth;
			maxHealth = health;
			swingSpeed = Vars.creepOneSwingSpeed;
			speed = Vars.creepOneSpeed + (float)(random.NextDouble() * 0.01);
			prediction = MathHelper.Lerp(0.0f, 0.5f, (float)random.NextDouble());
			swingRange = 15.0f;
			expValue = Vars.creepOneExp;
			hitPower = Vars.creepOneDamage;
			type = ZombieType.Creep;
			name = "Zombie Creep";
		}

		public void setCreepBeta(int level)
		{
			body.rad = 6.0f;
			gfx.headColor = ZombieGfx.RandomizeColor(random, Color.OliveDrab, 15);
			gfx.bodyColor = ZombieGfx.RandomizeColor(random, Color.SaddleBrown, 15);
			gfx.leftColor = ZombieGfx.RandomizeColor(random, Color.PaleGreen, 15);
			gfx.rightColor = ZombieGfx.RandomizeColor(random, Color.PaleGreen, 15);
			health = Vars.creepBetaHealth;
			maxHealth = health;
			swingSpeed = Vars.creepBetaSwingSpeed;
			speed = Vars.creepBetaSpeed + (float)(random.NextDouble() * 0.01);
			prediction = MathHelper.Lerp(0.0f, 0.5f, (float)random.NextDouble());
			swingRange = 15.0f;
			expValue = Vars.creepBetaExp;
			hitPower = Vars.creepBetaDamage;
			type = ZombieType.CreepBeta;
			name = "Creep Beta";
		}

		/// <summary>
		/// Like setCreep, but prediction falls in [0.65, 0.95), so it leads the Knight's movement
		/// much more, and its speed has no jitter.
		/// </summary>
		public void setCreepAdv(int level){
			body.rad = 6.0f;
			gfx.headColor = ZombieGfx.RandomizeColor(random, Color.Olive, 15);
			gfx.bodyColor = ZombieGfx.RandomizeColor(random, Color.Black, 15);
			gfx.leftColor = ZombieGfx.RandomizeColor(random, Color.DarkGoldenrod, 15);
			gfx.rightColor = ZombieGfx.RandomizeColor(random, Color.DarkGoldenrod, 15);
			health = Vars.creepTwoHealth;
			maxHealth = health;
			swingSpeed = Vars.creepTwoSwingSpeed;
			speed = Vars.creepTwoSpeed;
			prediction = MathHelper.Lerp(0.65f, 0.95f, (float)random.NextDouble());
			swingRange = 15.0f;
			expValue = Vars.creepTwoExp;
			hitPower = Vars.creepTwoDamage;
			type = ZombieType.CreepAdv;
			name = "Creepier Zombie";
		}

		/// <summary>
		/// Strongest creep stats, wider colour variation (25) and the same high prediction range as
		/// setCreepAdv; the knight type's summon spell queues this type.
		/// </summary>
		public void setCreepUlt(int level){
			body.rad = 6.0f;
			gfx.headColor = ZombieGfx.RandomizeColor(random, Color.Gold, 25);
			gfx.bodyColor = ZombieGfx.RandomizeColor(random, Color.DarkGoldenrod, 25);
			gfx.leftColor = ZombieGfx.RandomizeColor(random, Color.Gold, 25);
			gfx.rightColor = ZombieGfx.RandomizeColor(random, Color.Gold, 25);
			health = Vars.creepThreeHealth;
			maxHealth = health;
			swingSpeed = Vars.creepThreeSwingSpeed;
			speed = Vars.creepThreeSpeed;
			prediction = MathHelper.Lerp(0.65f, 0.95f, (float)random.NextDouble());
			swingRange = 15.0f;
			expValue = Vars.creepThreeExp;
			hitPower = Vars.creepThreeDamage;
			type = ZombieType.CreepUlt;
			name = "Creepiest Zombie";
		}

		/// <summary>
		/// Larger melee type with swingSpeed fixed at 120, twice the 60 used by several other
		/// types, so a swingDelay of 60 drains in half the time.
		/// </summary>
		public void setWarrior(int level){
			body.rad = 9.0f;
			gfx.headColor = ZombieGfx.RandomizeColor(random, Color.DarkOliveGreen, 25);
			gfx.bodyColor = ZombieGfx.RandomizeColor(random, Color.DarkGreen, 25);
			gfx.leftColor = ZombieGfx.RandomizeColor(random, Color.DarkOliveGreen, 25);
			gfx.rightColor = ZombieGfx.RandomizeColor(random, Color.DarkOliveGreen, 25);
			health = Vars.warriorHealth;
			maxHealth = health;
			swingSpeed = 120.0f;
			speed = Vars.warriorSpeed;
			prediction = MathHelper.Lerp(0.0f, 0.5f, (float)random.NextDouble());
			swingRange = 20.0f;
			expValue = Vars.warriorExp;
			hitPower = Vars.warriorDamage;
			type = ZombieType.Warrior;
			name = "Zombie Warrior";
		}

		/// <summary>
		/// Ranged type. It allocates the spit slots that updateSpitter and Draw need, and its
		/// prediction range is a low [0, 0.15).
		/// </summary>
		public void setSpitter(int level){
			body.rad = 7.0f;
			body.mass = 2.0f;
			gfx.headColor = ZombieGfx.RandomizeColor(random, Color.SpringGreen, 15);
			gfx.bodyColor = ZombieGfx.RandomizeColor(random, Color.Transparent, 15);
			gfx.leftColor = ZombieGfx.RandomizeColor(random, Color.SpringGreen, 15);
			gfx.rightColor = ZombieGfx.RandomizeColor(random, Color.SpringGreen, 15);

            spitColor = Color.SpringGreen;
            zombieMissiles = new Missile[kMaxMissiles];

			health = Vars.spitterHealth;
			maxHealth = health;
			swingSpeed = Vars.spitterReloadSpeed;
			speed = Vars.spitterSpeed;
			prediction = MathHelper.Lerp(0.0f, 0.15f, (float)random.NextDouble());
			swingRange = 18;
			swingDelay = 15.0f;
			expValue = Vars.spitterExp;
			hitPower = Vars.spitterDamage;
			type = ZombieType.Spitter;
			name = "Zombie Spitter";
		}

		/// <summary>
		/// Self-destructing type. An explodeTimer of 5 means updateExploder starts draining health
		/// after 4 units of dt even if the zombie never reaches the Knight; hitPower grows with
		/// level, so level 3 gives 4. swingSpeed 0 keeps swingDelay fixed except where
		/// updateExploder resets it.
		/// </summary>
		public void setExploder(int level){
			body.rad = 9.0f;
			body.mass = 3.0f;
			gfx.headColor = ZombieGfx.RandomizeColor(random, Color.Red, 15);
			gfx.bodyColor = ZombieGfx.RandomizeColor(random, new Color(50, 0, 0), 15);
			gfx.leftColor = ZombieGfx.RandomizeColor(random, Color.Red, 15);
			gfx.rightColor = ZombieGfx.RandomizeColor(random, Color.Red, 15);
			explodeTimer = 5.0f;
			health = Vars.exploderHealth;
			maxHealth = health;
			swingSpeed = 0.0f;
			speed = Vars.exploderSpeed;
			prediction = MathHelper.Lerp(0.0f, 0.05f, (float)random.NextDouble());
			swingRange = 15.0f;
			expValue = Vars.exploderExp;
			hitPower = 1 + level;
			type = ZombieType.Exploder;
			name = "Zombie Exploder";
		}

		/// <summary>
		/// Big acid-spitting ender. type ends as Ender with subtype Spitter, so updateEnder routes
		/// it to updateSpitter and Draw renders its spit through the subtype test. waveID records
		/// the level for the death handling in Update.
		/// </summary>
		public void setBruiser(int level){

			gfx.headColor = ZombieGfx.RandomizeColor(random, new Color(255, 156, 0), 25);
			gfx.bodyColor = ZombieGfx.RandomizeColor(random, new Color(175, 255, 0), 25);
			gfx.leftColor = ZombieGfx.RandomizeColor(random, new Color(255, 156, 0), 25);
			gfx.rightColor = ZombieGfx.RandomizeColor(random, new Color(255, 156, 0), 25);
			type = ZombieType.Bruiser;
			name = "Zombie Bruiser";

            waveID = level;

            body.rad = 16.0f;
            body.mass = 5.0f;
            knockback = 0.5f;

            spitColor = Color.GreenYellow;
            // 64 slots, eight times the spitter's allocation.
            zombieMissiles = new Missile[kMaxMissiles * 8];

            health = Vars.bruiserHealth;
            maxHealth = health;
            swingSpeed = 60.0f;
            speed = Vars.bruiserSpeed;
            prediction = MathHelper.Lerp(0.0f, 0.5f, (float)random.NextDouble());
            swingRange = 30.0f;
            expValue = Vars.bruiserExp;
            hitPower = Vars.bruiserDamage;
            type = ZombieType.Ender;
            subtype = ZombieType.Spitter;
            name = "Acidic Ender";
		}

		/// <summary>
		/// Largest ender. Radius 21, mass 25 and knockback 0.25 make a hit shove it a quarter as
		/// far as a default zombie; subtype Titan routes it through updateCreep with a 70-unit
		/// reach and prediction 0, so it walks straight at the Knight.
		/// </summary>
		public void setTitan(int level){
            body.rad = 21.0f;
            body.mass = 25.0f;
            knockback = 0.25f;

			gfx.headColor = ZombieGfx.RandomizeColor(random, new Color(255, 156, 0), 25);
			gfx.bodyColor = ZombieGfx.RandomizeColor(random, Color.Gold, 25);
			gfx.leftColor = ZombieGfx.RandomizeColor(random, new Color(255, 156, 0), 25);
			gfx.rightColor = ZombieGfx.RandomizeColor(random, new Color(255, 156, 0), 25);

            waveID = level;

            health = Vars.titanHealth;
            maxHealth = health;
            swingSpeed = 60;
            speed = Vars.titanSpeed;
            prediction = 0.0f;
            swingRange = 70;
            expValue = Vars.titanExp;
            hitPower = Vars.titanDamage;
            type = ZombieType.Ender;
            subtype = ZombieType.Titan;
            name = "Titan Ender";
        }

		/// <summary>
		/// Level-scaled ender with subtype Creep. For level 3 this gives swingSpeed 60 + 3.6 =
		/// 63.6, expValue 20 and hitPower 4; health is level raised to Vars.enderHealthMult times
		/// 100, so level 1 always gives 100.
		/// </summary>
		public void setEnder(int level) {
            body.rad = 6.0f;
            knockback = 0.75f;

            gfx.headColor = ZombieGfx.RandomizeColor(random, Color.Yellow, 25);
            gfx.bodyColor = ZombieGfx.RandomizeColor(random, Color.Gold, 25);
            gfx.leftColor = ZombieGfx.RandomizeColor(random, Color.Yellow, 25);
            gfx.rightColor = ZombieGfx.RandomizeColor(random, Color.Yellow, 25);
            
			waveID = level;
			health = (float) Math.Pow(level, Vars.enderHealthMult)*100;
			maxHealth = health;
			swingSpeed = 60.0f + level * 1.2f;
			speed = Vars.enderSpeed + (float)(random.NextDouble() * 0.01);
			prediction = MathHelper.Lerp(0.0f, 0.5f, (float)random.NextDouble());
			swingRange = 15.0f;
			expValue = 5 + level * 5;
			hitPower = 1 + level;
			type = ZombieType.Ender;
            subtype = ZombieType.Creep;
            name = "Zombie Ender";
		}

        /// <summary>
        /// Sets up the knight type with its own KnightGfx, which then takes over updating, drawing
        /// and gibbing from gfx. baseSwingSpeed and baseSwingRange are kept so updateKnight can
        /// restore them after the sword spell. spellDelay 550 at swingSpeed 60 holds off the first
        /// spell for about 9.2 units of dt.
        /// </summary>
        public void setKnight(int level)
        {
            body.rad = 15.0f;
            body.mass = 50.0f;
            knockback = 0.5f;
            knightGfx = new KnightGfx();
            knightGfx.Initialize();
            knightGfx.tintAmount = 1.0f;
            knightGfx.tintColor = new Color(25, 25, 25);
            knightGfx.swordColor = Color.Gold;
            knightGfx.plumeColor = Color.Goldenrod;

            spellDelay = 550.0f;
            zombieMissiles = new Missile[kMaxMissiles];

            health = Vars.zKnightHealth;
            maxHealth = health;
            baseSwingSpeed = 60.0f;
            swingSpeed = baseSwingSpeed;
            speed = Vars.zKnightSpeed;
            prediction = MathHelper.Lerp(0.0f, 0.5f, (float)random.NextDouble());
            baseSwingRange = 50;
            swingRange = baseSwingRange;
            expValue = Vars.zKnightExp;
            hitPower = Vars.zKnightDamage;
            type = ZombieType.Knight;
            name = "Arthur the Accursed";
        }
		
		/// <summary>
		/// Per-tick driver: death handling first, then the type's AI, then the immunity and stun
		/// timers, graphics refresh and clamping to the world.
		/// </summary>
		public void Update(float dt, Knight k, ParticleBarn particleBarn, GibBarn gibBarn, Zombie[] zombieList, Explosion[] explosionList, Sound soundList, ZombieQueue zombieQueue, SoundBank soundBank)
		{
			// Displacement since the last step. Blending 0.2 of it into dir turns the zombie
			// toward where it is moving; this is skipped while painTicker runs, which keeps the
			// facing steady while knockback moves the body.
			Vector2 vel = body.pos - body.oldPos;
			// Set in-game directionality
			if (painTicker <= 0.0f)
				dir = Vector2.Normalize(dir + 0.2f * vel);

			// Death branch, taken on any tick where health is at or below zero.
			if (health <= 0)
			{
				soundList.QueueSplat();

				// Switch types
				if(type == ZombieType.Exploder)
				{
					// Uses the first explosion slot whose Alive is false; if every slot is busy,
					// no explosion is made and the explode cue does not play.
					for (int i = 0; i < explosionList.Length; ++i) {
						if (!explosionList[i].Alive) {
							explosionList[i] = new Explosion(body.pos, 100, 10);
							explosionList[i].Alive = true;
							soundBank.PlayCue("zombie_explode");
							break;
						}
					}	
				}

                // Records the ender's waveID on the Knight, clears EnderDeployed and grants
                // exactly the experience between the Knight's previous and current level
                // thresholds.
                if (type == ZombieType.Ender)
                {
                    k.MaxWaveID = waveID;
                    k.EnderDeployed = false;
                    k.SoundPause = 2.5f;
                    soundBank.PlayCue("ender_dead");
                    soundBank.PlayCue("knight_enderdead");
                    k.TotalExp += k.ExpToLevel - k.PrevExpToLevel;
                }

                // Picks one of two speeches depending on whether k.Time is under 300. It then hits
                // every live zombie for its full health through TakeDamage, which ignores any
                // zombie whose immunity is running, and empties queue slots that hold live
                // zombies.
                if (type == ZombieType.Knight)
                {
                    soundBank.PlayCue("zknight_death");
                    k.SoundPause = 5f;
                    if (k.Time < 300f)
                    {
                        soundBank.PlayCue("knight_finish");
                    }
                    else
                    {
                        soundBank.PlayCue("knight_speech2");
                    }

                    for (int i = 0; i < zombieList.Length; ++i)
                    {
                        if (zombieList[i].isAlive())
                        {
                            zombieList[i].TakeDamage(zombieList[i].health, zombieList[i].body.pos, soundList, particleBarn, soundBank);
                        }
                    }
                    
                    for (int i = 0; i < zombieQueue.Zombies.Length; ++i)
                    {
                        if (zombieQueue.Zombies[i] != null)
                        {
                            if (zombieQueue.Zombies[i].isAlive())
                            {
                                zombieQueue.Zombies[i] = null;
                            }
                        }
                    }
                }
			
				alive = false;
				
				// Spawn gibs and flip off
				UpdateGfx(0.0001f);
				// The UpdateGfx call just above uses a near-zero dt, so the pose is refreshed
				// without advancing; the parts are then scattered with force 60 and spin 6.
				AddGfxToGibBarn(gibBarn, random, 60, 6);
				// Parks the body at (1000, 1000) and moves oldPos with it, so it carries no
				// velocity into later physics steps.
				body.pos.X = 1000f;
				body.pos.Y = 1000f;
				body.oldPos.X = 1000f;
				body.oldPos.Y = 1000f;
			}

			// A fresh hit sets pain to 1.0, which fades to zero after 0.4 units of dt at 2.5 per
			// unit.
			painTicker = Math.Max(painTicker - 2.5f * dt, 0);
			// While the Knight is dead, every zombie is held under at least one unit of stun;
			// setStunCount never shortens a longer stun.
			if (k.isAlive()==false)
			{
				setStunCount(1.0f);
			}

			// Dispatch by type. Creep variants, Warrior, Titan, Bruiser and Bait share
			// updateCreep; enders choose a routine by subtype inside updateEnder.
			switch(type) {
				case ZombieType.Creep: updateCreep(dt, k, particleBarn, soundBank, zombieList); break;
				case ZombieType.CreepBeta: updateCreep(dt, k, particleBarn, soundBank, zombieList); break;
				case ZombieType.CreepAdv: updateCreep(dt, k, particleBarn, soundBank, zombieList); break;
				case ZombieType.CreepUlt: updateCreep(dt, k, particleBarn, soundBank, zombieList); break;
				case ZombieType.Warrior: updateCreep(dt, k, particleBarn, soundBank, zombieList); break;
				case ZombieType.Spitter: updateSpitter(dt, k, particleBarn, soundBank, zombieList); break;
				case ZombieType.Exploder: updateExploder(dt, k, particleBarn, soundBank, zombieList); break;

                case ZombieType.Titan: updateCreep(dt, k, particleBarn, soundBank, zombieList); break;
				case ZombieType.Bruiser: updateCreep(dt, k, particleBarn, soundBank, zombieList); break;
                case ZombieType.Bait: updateCreep(dt, k, particleBarn, soundBank, zombieList); break;
                case ZombieType.Ender: updateEnder(dt, k, particleBarn, soundBank, zombieList); break;
				
				case ZombieType.Knight: updateKnight(dt, k, particleBarn, soundBank, zombieList, zombieQueue); break;
			}
			// Each immunity timer drops by dt and stops at zero.
			for (int i = 0; i < missileImmunity.Length; ++i) {
				missileImmunity[i] = Math.Max(missileImmunity[i] - dt, 0);
			}
			for (int i = 0; i < explosionImmunity.Length; ++i) {
				explosionImmunity[i] = Math.Max(explosionImmunity[i] - dt, 0);
			}

			// Update stun gfx amount
			if (stunCount > 0) {
                // The knight type recovers from stun twice as fast as other types.
                if (ZombieType == ZombieType.Knight)
                {
                    stunCount = Math.Max(stunCount - (dt * 2.0f), 0.0f);
                }
                else
                {
				    stunCount = Math.Max(stunCount - dt, 0.0f);    
                }
				
				// stunAmount bounces between 0 and 0.75 at one unit per dt while stunned; once the
				// stun ends it fades back to 0 without bouncing.
				if (gfx.stunAmount <= 0.0f) {
					stunGoingUp = true;
				} 
				if (gfx.stunAmount >= 0.75f) {
					stunGoingUp = false;
				}

				if (stunGoingUp) {
					gfx.stunAmount += dt;
				} else {
					gfx.stunAmount -= dt;
				}
			} else if (gfx.stunAmount > 0.0f) {
				stunGoingUp = false;
				gfx.stunAmount -= dt;
			}

			// Each tick has a 1 in 3000 chance of the first moan and, only when that roll misses,
			// another 1 in 3000 chance of the second.
			if (random.Next(0, 3000) == 0) {
				soundBank.PlayCue("zombie_moan1");
			} else if (random.Next(0, 3000) == 0) {
				soundBank.PlayCue("zombie_moan3");
			}

			// Constrain runs after the AI, so it clamps wherever the AI moved the body this tick.
			UpdateGfx(dt);
			Constrain();

			damageCount = Math.Max(damageCount - dt, 0);
			attackWait = Math.Max(attackWait - dt, 0);
		}

		/// <summary>
		/// Shared melee chase. It steers toward a blend of the straight line to the Knight and the
		/// smoothed predicted intercept, only walks while more than three body radii beyond reach,
		/// and inside that band keeps closing in while calling Swing. While stunned it only cancels
		/// a swing whose wind-up has ended.
		/// </summary>
		public void updateCreep(float dt, Knight k, ParticleBarn particleBarn, SoundBank soundBank, Zombie[] zombieList) 
		{
			if (stunCount <= 0) {
                // Reach is the Knight's getRadius plus this zombie's swingRange, measured centre
                // to centre.
                float range = k.getRadius() + swingRange;
				Vector2 toTarget = k.body.pos - body.pos;
                // Predicted meeting point, given the Knight's last displacement and this zombie's
                // current step length; the offset to it is capped at 100 units so distant
                // predictions do not dominate.
                Vector2 target = AI.PredictCollision(k.body.pos, k.body.oldPos, body.pos, (body.pos - body.oldPos).Length());
                Vector2 lerpTarget = target - body.pos;
                float len = lerpTarget.Length();
                if (len > 100.0f)
                {
                    lerpTarget *= 100.0f / len;
                }
                // Eases 2.5% of the way per update, so a sudden change in the Knight's movement
                // takes many updates to reach the lead.
                toSmartTarget = Vector2.Lerp(toSmartTarget, lerpTarget, 0.025f);


                // prediction sets the blend: 0 gives pure pursuit of the Knight's current
                // position, while 0.95 nearly follows the smoothed intercept.
                Vector2 toSmartTargetNormalized = Vector2.Normalize(Vector2.Lerp(Vector2.Normalize(toTarget), Vector2.Normalize(toSmartTarget), prediction));
				distToTarget = toTarget.Length();
                // Turns 0.75 of the way per update, far faster than the 0.05 used by the spitter,
                // exploder and ender routines.
                dir = Vector2.Normalize(dir + 0.75f * toSmartTargetNormalized);
				// Far band. Example: if k.getRadius() returned 12 and swingRange is 15, range is
				// 27; with body.rad 6 the zombie only walks, without attacking, while more than 27
				// + 18 = 45 units away.
				if (distToTarget - range > (body.rad * 3)) {
                    body.pos += (speed) * toSmartTargetNormalized;
					// Out of reach, the cooldown holds at 15 if it was at least 15; if it was
					// already below 15, it runs to 0, resets to 60 and drains back to 15. A creep
					// arriving from afar therefore waits 15 / swingSpeed before its first swing
					// starts, 0.25 units of dt at swingSpeed 60.
					swingDelay = Math.Max(swingDelay >= 15 ? 15 : 0, 
                                          swingDelay - dt * swingSpeed);
					if (swingDelay <= 0)
					{
						swingDelay = 60f;
					}
				} else {
					
					// Attack if not in hit
					swingDelay -= dt * swingSpeed;

					// Move in if out of hit
                    if (distToTarget - range> 0) {
                        // Between reach and the far band the zombie keeps walking in while
                        // counting down; inside reach it stands and swings.
                        body.pos += (speed) * toSmartTargetNormalized;
						// Cancel if moving target out of range or too far away, without waiting
						if (attackWait <= 0 && swinging == true) {
							swinging = false;
						}// end if
					}
					bool facingTarget = Vector2.Dot(dir, toSmartTargetNormalized) > zFacingThreshold;
                    // Swing is told the Knight is in reach only when strictly inside range. The
                    // bite cue plays only when Swing reports a landed hit, the type is not the
                    // knight type and the Knight's ShieldCount is zero or less; random.Next(1, 3)
                    // picks suffix 1 or 2.
                    if (Swing(k, particleBarn, soundBank, facingTarget, distToTarget - range < 0) == true && type != ZombieType.Knight && k.ShieldCount <= 0)
						soundBank.PlayCue("zombie_bite" + random.Next(1, 3));
				}
			} else if (attackWait <= 0 && swinging)
				swinging = false;
		}

		/// <summary>
		/// Ranged behaviour by distance band: beyond 300 it walks in, under 150 it backs away and
		/// may start fleeing when it is within 50 of the world edge, and otherwise it holds
		/// position. It spits only from 150 or farther, once swingDelay is spent and it faces the
		/// Knight within zShootingThreshold. The spit loop below runs even while stunned, so spit
		/// already in flight keeps moving.
		/// </summary>
		public void updateSpitter(float dt, Knight k, ParticleBarn particleBarn, SoundBank soundBank, Zombie[] zombieList) 
		{
			// Normal Hit
			if (stunCount <= 0) {
				Vector2 toTarget = k.body.pos - body.pos;
				Vector2 toTargetNormalized = Vector2.Normalize(toTarget);
				distToTarget = toTarget.Length();

				bool inMiddle = false;
				if (distToTarget > 300) { // Far
					dir = Vector2.Normalize(dir + 0.05f * Vector2.Normalize(toTarget));
					body.pos += (speed) * Vector2.Normalize(toTarget);
					swingDelay -= dt * swingSpeed;
				}
                
				if (distToTarget < 150) { // Close
					inMiddle = true;
					// SetToEdge projects the position outward from the world centre to the
					// boundary, so this length is the distance to the edge along that ray.
					Vector2 edge = SetToEdge(body.pos) - body.pos;
					distToTarget = edge.Length();
					if (distToTarget < 50) {
						flee = true;
						// The flee heading points away from that edge point, back toward the
						// interior.
						oppVec = -(edge.LengthSquared() > 1e-6f ? Vector2.Normalize(SetToEdge(body.pos) - body.pos) : Vector2.Normalize(SetToEdge(body.pos) - body.pos * 0.001f));
					}
					body.pos -= (speed) * Vector2.Normalize(toTarget);
					swingDelay -= dt * swingSpeed;
				}
                
				if (flee) {
					dir = Vector2.Normalize(dir + 0.05f * Vector2.Normalize(oppVec));
					body.pos += (speed) * Vector2.Normalize(oppVec);
					Vector2 edge = oppVec - body.pos;
					distToTarget = edge.Length();
					if (distToTarget < 50)
						flee = false;
				}
				
				// Attack if not in hit
				if (swingDelay <= 0) {
					if (flee) {
						dir = Vector2.Normalize(dir + 1f * Vector2.Normalize(toTarget));
					} else {
						dir = Vector2.Normalize(dir + 0.05f * Vector2.Normalize(toTarget));
					}	
					if (!inMiddle) {
						bool facingTarget = Vector2.Dot(dir, toTargetNormalized) > zShootingThreshold;
						if (facingTarget == true) {
                            currentVec = body.pos + dir * body.rad;
                            float spitSpeed = 3.0f;
                            float spitRadius = 3.0f;
                            // Damage falls in [hitPower, 1.25 × hitPower); for example, hitPower 8
                            // gives 8 up to 10.
                            float mydamage = (float)random.NextDouble() * (hitPower * 1.25f - hitPower) + hitPower;
                            // Uses the first empty slot; with all eight busy the spit is dropped,
                            // though the cue still plays and the cooldown still resets.
                            for (int i = 0; i < kMaxMissiles; ++i)
                            {
                                if (zombieMissiles[i] == null)
                                {
                                    zombieMissiles[i] = new Missile(currentVec, k.body.pos, spitSpeed, spitRadius, 2f, mydamage, true);
                                    break;
                                }
                            }
							
							soundBank.PlayCue("zombie_spit");
							swingDelay = 60f;
						}// end shoot
					}// end if not in middle
				}
				swingDelay -= dt * swingSpeed;
            }
            // Update spit
            for (int i = 0; i < kMaxMissiles; ++i)
            {
                // Each live spit moves by Speed along Normal, sheds 0 or 1 particle and loses dt
                // of Life; expired spit frees its slot before the hit test.
                if (zombieMissiles[i] != null)
                {
                    zombieMissiles[i].Position += zombieMissiles[i].Speed * zombieMissiles[i].Normal;
                    int count = random.Next(0, 2);
                    SpawnParticles(particleBarn, count, 1, zombieMissiles[i].Position, ZombieGfx.RandomizeColor(random, spitColor, 100));
                    zombieMissiles[i].Life -= dt;
                    if (zombieMissiles[i].Life <= 0)
                    {
						zombieMissiles[i] = null;
						continue;
					}
                    
                    // A hit needs the centres closer than spit radius + 3 + the Knight's body
                    // radius. A hit damages the Knight, frees the slot and ends the loop, so at
                    // most one spit lands per update and later slots neither move nor test until
                    // the next update.
                    float dist = zombieMissiles[i].Radius + 3 + k.body.rad;
                    Vector2 delta = zombieMissiles[i].Position - k.body.pos;
                    float mag = delta.Length();
                    if (mag - dist < 0 && k.isAlive())
                    {
                        k.TakeDamage(zombieMissiles[i].Damage, body.pos, particleBarn, soundBank);
                        soundBank.PlayCue("zombie_splash");
                        zombieMissiles[i].Speed = 0;
                        zombieMissiles[i].Damage = 0;
                        zombieMissiles[i].Splashing = false;
                        zombieMissiles[i] = null;
                        break;
                    }
                }
            }
		}

		/// <summary>
		/// Walks straight at the Knight until within reach, then arms the fuse by setting
		/// explodeTimer to 1. Whenever the timer is at or below 1, the zombie stops, loses one
		/// health and pushes the timer back by 0.2, so it bleeds one point per 0.2 units of dt
		/// until the death branch in Update sets off the explosion. The fuse keeps burning while
		/// stunned.
		/// </summary>
		public void updateExploder(float dt, Knight k, ParticleBarn particleBarn, SoundBank soundBank, Zombie[] zombieList) 
		{
			if (stunCount <= 0) {
				float range = k.getRadius() + swingRange;
				Vector2 toTarget = k.body.pos - body.pos;
				distToTarget = toTarget.Length();
				dir = Vector2.Normalize(dir + 0.05f * Vector2.Normalize(toTarget));
				if (distToTarget - range > 0) {
					body.pos += (speed) * Vector2.Normalize(toTarget);
					
				} else  if (swingDelay <= 15){
					// With swingSpeed 0, swingDelay changes only here; it starts at 15, so the
					// first arrival arms the fuse, and the 60 set here blocks re-arming.
					explodeTimer = 1.0f;
					swingDelay = 60;
				}
			}

			// Counts down on every update. From the initial 5, the drain starts after 4 units of
			// dt even if the Knight is never reached, and any hit in TakeDamage jumps the timer
			// straight to 1.
			explodeTimer -= dt;
			if (explodeTimer <= 1.0f) {
				speed = 0;
                // Each drained point also shows as a 1-point hit through damage, damageCount and
                // painTicker.
                health--;
				damage = 1;
				damageCount = 2.0f;
				painTicker = 1.0f;
				Vector2 delta = body.pos - body.pos;
				Vector2 impulse = delta.LengthSquared() > 1e-6f ? Vector2.Normalize(body.pos - body.pos) : new Vector2(0);
				int count = 1;
				float vel = 3;
				for (int i = 0; i < count; ++i) {
					Vector2 newVel = impulse * MathHelper.Lerp(25, vel, (float)random.NextDouble());
					particleBarn.AddParticle(body.pos, newVel, Color.Black);
				}

				body.oldPos -= 0.05f * impulse * knockback;
				soundBank.PlayCue("zombie_hit" + random.Next(1, 3));
				explodeTimer += 0.2f;
			}
		}

		/// <summary>
		/// Routes enders by subtype: Spitter uses updateSpitter, Titan and Creep use updateCreep,
		/// and only other subtypes reach the melee routine below. That routine uses the same
		/// prediction and smoothing as updateCreep, but it turns at 0.05 per update and starts
		/// attacking only once inside reach, not three radii outside it.
		/// </summary>
		public void updateEnder(float dt, Knight k, ParticleBarn particleBarn, SoundBank soundBank, Zombie[] zombieList) 
		{
            // Handle subtypes
            if (subtype == ZombieType.Spitter)
            {
                updateSpitter(dt, k, particleBarn, soundBank, zombieList);
                return;
            } 
            else if (subtype == ZombieType.Titan || subtype == ZombieType.Creep)
            {
                updateCreep(dt, k, particleBarn, soundBank, zombieList);
                return;
            }

			// Normal functionality
			if (stunCount <= 0) {
				float range = k.getRadius() + swingRange;
				Vector2 toTarget = k.body.pos - body.pos;				
                Vector2 target = AI.PredictCollision(k.body.pos, k.body.oldPos, body.pos, (body.pos - body.oldPos).Length());
                Vector2 lerpTarget = target - body.pos;
                float len = lerpTarget.Length();
                if (len > 100.0f)
                {
                    lerpTarget *= 100.0f / len;
                }
                toSmartTarget = Vector2.Lerp(toSmartTarget, lerpTarget, 0.025f);


                Vector2 toSmartTargetNormalized = Vector2.Normalize(Vector2.Lerp(Vector2.Normalize(toTarget), Vector2.Normalize(toSmartTarget), prediction));
				distToTarget = toTarget.Length();
				dir = Vector2.Normalize(dir + 0.05f * toSmartTargetNormalized);
                if (distToTarget - range > 0) {
                    body.pos += (speed) * toSmartTargetNormalized;
                    // Cancel if moving target out of range or too far away, without waiting
					swingDelay = Math.Max(swingDelay >= 15 ? 15 : 0, 
                                          swingDelay - dt * swingSpeed);
					if (swingDelay <= 0)
					{
						swingDelay = 60f;
					}
					if (attackWait <= 0 && swinging == true)
						swinging = false;
				} else {
					// Attack if not in hit
					swingDelay -= dt * swingSpeed;
					bool facingTarget = Vector2.Dot(dir, toSmartTargetNormalized) > zFacingThreshold;
					if (Swing(k, particleBarn, soundBank, facingTarget, true) == true)
						soundBank.PlayCue("zombie_bite" + random.Next(1, 3));
				}
			}// end if not stun
		}


		/// <summary>
		/// Drives the knight type in this order: greeting cue, its purple missiles, then either the
		/// sword phase or the normal phase. The sword phase uses updateCreep with quadrupled reach.
		/// The normal phase swings when in reach; otherwise it keeps a distance band, fires a
		/// pending beam once the cast ring has faded, and casts a new spell whenever spellDelay is
		/// spent.
		/// </summary>
		public void updateKnight(float dt, Knight k, ParticleBarn particleBarn, SoundBank soundBank, Zombie[] zombieList, ZombieQueue zombieQueue) {
			// soundPause starts at 0, so the greeting plays on the first update and then waits
			// 1000 units of dt; it stops for good once the first summon sets playOnce.
			soundPause = Math.Max(soundPause - dt, 0);
			if (soundPause <= 0 && playOnce==false) {
				soundBank.PlayCue("zknight_hello");
				soundPause = 1000;
			}

            // Update spit attack
            for (int i = 0; i < kMaxMissiles; ++i)
            {
                // Knight missiles whose Damage was zeroed by a hit stop moving and cannot hit
                // again. They remain in their slot so Draw can animate the splash until Width
                // reaches zero, and then free it.
                if (zombieMissiles[i] != null && zombieMissiles[i].Damage <= 0 && zombieMissiles[i].Width <= 0)
                    zombieMissiles[i] = null;
                // Only missiles with Damage left move, shed particles and can hit; splashing ones
                // are skipped here and left to Draw.
                if (zombieMissiles[i] != null && zombieMissiles[i].Damage > 0)
                {
                    zombieMissiles[i].Position += zombieMissiles[i].Speed * zombieMissiles[i].Normal;
                    for (int j = 0; j < 5; ++j)
                    {
                        // angle covers 0 to π, and direction picks the half-plane, so particles
                        // scatter around the whole rim of the missile.
                        float angle = (float)random.Next(0, 3141) / 1000.0f;
                        int direction;
                        if (random.Next(0,2) == 0)
                        {
                            direction = -1;
                        }
                        else
                        {
                            direction = 1;
                        }
                        // Particle positions are truncated to whole units.
                        SpawnParticles(particleBarn, 1, 1, new Vector2((int)(zombieMissiles[i].Position.X + zombieMissiles[i].Radius * Math.Cos(angle)), 
                                                                    (int)(zombieMissiles[i].Position.Y + (direction * (zombieMissiles[i].Radius * Math.Sin(angle))))), 
                                    ZombieGfx.RandomizeColor(random, Color.Purple, 50));
                    }

                    zombieMissiles[i].Life -= dt;
                    if (zombieMissiles[i].Life <= 0)
                    {
						zombieMissiles[i] = null;
						continue;
					}
                    
                    // Same test as the spit: missile radius + 3 + the Knight's radius. On a hit
                    // the missile stays in its slot with Splashing set, and the break stops later
                    // slots for this update.
                    float dist = zombieMissiles[i].Radius + 3 + k.body.rad;
                    Vector2 delta = zombieMissiles[i].Position - k.body.pos;
                    float mag = delta.Length();
                    if (mag - dist < 0)
                    {
                        k.TakeDamage(zombieMissiles[i].Damage, body.pos, particleBarn, soundBank);
                        zombieMissiles[i].Speed = 0;
                        zombieMissiles[i].Damage = 0;
                        zombieMissiles[i].Splashing = true;
                        break;
                    }
                }
            }

			// Sword phase, 8 units of dt long. The ring pulses: while its width rises its radius
			// shrinks, and the direction flips whenever the width reaches zero or a quarter of
			// body.rad.
			if (swordCount > 0) {
				swordCount -= dt;
                if (beamRingWidth <= 0)
                {
                    swordGoingUp = false;
                }
                if (beamRingWidth >= 0.25f * body.rad)
                {
                    swordGoingUp = true;
                }

                if (swordGoingUp)
                {
                    beamRingRad += dt * 15.0f * body.rad;
                    beamRingWidth -= dt * 0.5f * body.rad;
                }
                else
                {
                    beamRingRad -= dt * 15.0f * body.rad;
                    beamRingWidth += dt * 0.5f * body.rad;
                }

                // For the first 2.85 units of the phase (swordCount above 5.15) the sword grows
                // each update instead of moving, with length gaining dt / 1.5 of itself and width
                // dt / 4.5; after that the knight type chases with updateCreep.
                if (swordCount > 0.15f + 5f)
                {
                    knightGfx.swordLength *= 1f + dt / 1.5f;
                    knightGfx.swordWidth *= 1f + dt / 4.5f;
                }
                else
                {
				
				    updateCreep(dt, k, particleBarn, soundBank, zombieList);
                }
                if (swordCount < 2.0f)
                {
                    // For the last 2 units the sword flickers. The modulus is always 2 here,
                    // because 1 + (int)(swordCount - 0.25) is 1 or 2, so the colour alternates
                    // every 0.05 of swordCount: at 1.00, 20 % 2 = 0 gives Gold, and at 0.96, 19 %
                    // 2 = 1 gives beamRingColor.
                    knightGfx.swordColor = Color.Lerp(Color.Gold, beamRingColor, MathHelper.Clamp((int)(swordCount*20.0f) % Math.Max(1 + (int)(swordCount - 0.25f), 2),0,1));
                } else {
                    knightGfx.swordColor = beamRingColor;
                }
                // Sword stats: reach becomes 4 × 50 = 200, swing rate 120 and speed 0.19; the
                // normal phase restores the base values on each of its updates.
                swingRange = baseSwingRange * 4;
                swingSpeed = 120;
                speed = 0.19f;
			} else { 
                // Normal phase. The ring from the last cast keeps expanding by 35 × body.rad per
                // dt and thinning by 0.5 × body.rad per dt; with body.rad 15, a cast width of
                // 11.25 is gone after 1.5 units of dt.
                swordCount = 0;
                knightGfx.swordColor = Color.Gold;
                knightGfx.swordLength = KnightGfx.baseSwordLength;
                knightGfx.swordWidth = KnightGfx.baseSwordWidth;
                swingRange = baseSwingRange;
                swingSpeed = baseSwingSpeed;
                speed = 0.1f;
                // shockwave
				beamRingRad += dt * 35.0f * body.rad;                
                beamRingWidth -= dt * 0.5f * body.rad;
                if (stunCount <= 0) {
                    swingDelay -= dt * swingSpeed;

                    float range = k.getRadius() + swingRange;
				    Vector2 toTarget = k.body.pos - body.pos;
				    Vector2 toTargetNormalized = Vector2.Normalize(toTarget);
				    distToTarget = toTarget.Length();
                    dir = Vector2.Normalize(dir + 0.05f * toTargetNormalized);

                    // In reach it only swings and returns, so spells neither count down nor launch
                    // during melee.
                    if (distToTarget - range < 0)
                    {
					    bool facingTarget = Vector2.Dot(dir, toTargetNormalized) > zFacingThreshold;
					    Swing(k, particleBarn, soundBank, facingTarget, true);

                        return;
				    } else {

					    // Move in if out of hit
					    if (attackWait <= 0 && swinging == true) {
						    swinging = false;
					    }// end if
					    // movedIn ends false only when a band below walks toward the Knight
					    // (beyond 350 or under 100); the beam spell needs it true.
					    bool movedIn = true;

                        // launch spell
                        if (shooting == false) {
						    if (distToTarget > 350) { // Far
							    dir = Vector2.Normalize(dir + 0.05f * toTargetNormalized);
                                body.pos += (speed) * Vector2.Normalize(toTarget);
							    movedIn = false;
						    }

						    if (distToTarget < 150 && distToTarget > 100) { // Close
							    body.pos -= (speed) *  toTargetNormalized;
							    swingDelay -= dt * swingSpeed;
						    }

                            if (distToTarget < 100) { // Medium
                                dir = Vector2.Normalize(dir + 0.05f * toTargetNormalized);
							    body.pos += (speed) * Vector2.Normalize(toTarget);
							    movedIn = false;
						    }
                            
					    }

					    // A beam cast sets shooting, and the missile launches on the first update
					    // after the cast ring's width drops below zero. It aims at the predicted
					    // intercept for speed 4, plus up to one Knight radius of jitter on each
					    // axis.
					    if (shooting == true && beamRingWidth < 0) {
						    soundBank.PlayCue("zknight_spell");
						    shooting = false;
                            currentVec = body.pos;
                            float shotSpeed = 4.0f;
                            shotVec = AI.PredictCollision(k.body.pos, k.body.oldPos, body.pos, shotSpeed); 
						    shotVec.X += random.Next((int)-k.body.rad, (int)k.body.rad);
						    shotVec.Y += random.Next((int)-k.body.rad, (int)k.body.rad);

						    float shotRadius = 18.0f;
						    float shotWidth = 2.0f;
						    // Damage falls in [2 × hitPower, 3 × hitPower); for example, hitPower
						    // 10 gives 20 up to 30.
						    float mydamage = (float)random.NextDouble() * hitPower + hitPower * 2;

                            // If all eight slots are busy, the beam is lost, since shooting is
                            // already cleared.
                            for (int i = 0; i < kMaxMissiles; ++i)
                            {
                                if (zombieMissiles[i] == null)
                                {                           
                                    zombieMissiles[i] = new Missile(currentVec, shotVec, shotSpeed, shotRadius, shotWidth, mydamage, true);
                                    break;
                                }
                            }
					    }
                    
                        // spellDelay counts down by dt × swingSpeed, so 240 at swingSpeed 60 takes
                        // 4 units of dt. Until playOnce is set the cast is always 1, making the
                        // first spell a summon; after that it is 0, 1 or 2 at random, and a cast
                        // whose own test fails leaves spellDelay spent, so another roll happens on
                        // the next update.
                        if (spellDelay <= 0 ) {
							int cast = 1;

							if (playOnce == true)
								cast = random.Next(0, 3);

                            switch (cast) {
                                case 0:
									// The beam needs facing within zShootingThreshold and movedIn;
									// its ring width is 0.25 × 15 × 3 = 11.25 at the knight type's
									// radius.
									bool facingTarget = Vector2.Dot(dir, toTargetNormalized) > zShootingThreshold;
								    if (facingTarget == true && movedIn == true) {
									    soundBank.PlayCue("zknight_beam");
									    beamRingRad = 0;
									    beamRingWidth = 0.25f * body.rad * 3;
									    beamRingColor = Color.Purple;
                                        shooting = true;
									    spellDelay = 240;
								    }	
                                    break;
                                case 1:
                                    // The first summon is certain; later ones succeed on a 1 in 2
                                    // roll. Each summon makes four setSwarm calls for CreepUlt
                                    // with arguments 20 and 0.
                                    if (random.Next(0,2) == 0 || playOnce == false)
									{
                                        soundBank.PlayCue("zknight_army");
										beamRingRad = 0;
										beamRingWidth = 0.25f * body.rad * 3;
										beamRingColor = Color.Goldenrod;
										spellDelay = 420;
										zombieQueue.setSwarm(ZombieType.CreepUlt, 20, 0);
										zombieQueue.setSwarm(ZombieType.CreepUlt, 20, 0);
										zombieQueue.setSwarm(ZombieType.CreepUlt, 20, 0);
										zombieQueue.setSwarm(ZombieType.CreepUlt, 20, 0);
									}
									playOnce = true;
                                    break;
                                case 2:
								    // Only starts when no sword phase is running; spellDelay 120
								    // then waits until the phase ends, since spells are not
								    // counted down during it.
								    if (swordCount <= 0) {
									    beamRingRad = 0;
									    beamRingWidth = 0.25f * body.rad;
									    beamRingColor = new Color(25, 25, 25);
									    soundBank.PlayCue("zknight_sword");						
									    spellDelay = 120;
									    swordCount = 8.0f;
								    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            spellDelay -= dt * swingSpeed;
                        }
				    }// end if still normal hit
			    }// end if still
			}// end if
		}// end update

		/// <summary>
		/// Emits count particles at source, each moving along the line from the zombie centre
		/// through source at a speed between 25 and vel.
		/// </summary>
		private void SpawnParticles(ParticleBarn particleBarn, int count, float vel, Vector2 source, Color color) {
			for (int i = 0; i < count; ++i) {
				Vector2 impulse = Vector2.Normalize(source - body.pos);
				Vector2 newVel = impulse * MathHelper.Lerp(25, vel, (float)random.NextDouble());
				particleBarn.AddParticle(source, newVel, color);
			}
		}

		/// <summary>
		/// Two-step attack shared by the melee routines. A call with swingDelay spent and no swing
		/// pending starts a swing: it queues the attack animation, sets attackWait, resets
		/// swingDelay to 60 and returns false. A later call after attackWait reaches zero deals
		/// damage if inRange and returns true; out of reach, the swing stays pending until a
		/// routine cancels it.
		/// </summary>
		private bool Swing(Knight k, ParticleBarn particleBarn, SoundBank soundBank, bool facingTarget, bool inRange) {
            // If currently swinging, only available for certain length of time
			if (swinging == true && attackWait <= 0) {
				if (inRange) {
					// A random share between hitPower and 1.25 × hitPower. Example: with hitPower
					// 4 the hit does 4 to 5 damage.
					float damageMod = (float)random.NextDouble() * (1.25f * hitPower - hitPower) + hitPower;
					k.TakeDamage(damageMod, body.pos, particleBarn, soundBank);
					swinging = false;
					return true;
				}
			}
            
			// Try to attack
			if (swingDelay <= 0 && swinging == false) {
				QueueAttackGfx();
				// With swingSpeed 60 the wind-up is 0.75 units of dt for most types and 0.4 for
				// the knight type.
				attackWait = (type == ZombieType.Knight) ? (24.0f / swingSpeed) : (45.0f / swingSpeed);
				swinging = true;
				swingDelay = 60;
				if (type == ZombieType.Knight && swordCount > 0)
					soundBank.PlayCue("zknight_swing");
				return false;
			}
            
			return false;
		}

		/// <summary>
		/// Lighter update with no AI, bounds or immunity timers. tubeHealth drains 0.0333 per dt,
		/// so the range of 1 to 2 lasts about 30 to 60 units of dt; the zombie is then marked dead
		/// and gibbed with half the force of a normal death.
		/// </summary>
		public void TubeUpdate(float dt, GibBarn gibBarn)
		{
			Vector2 vel = body.pos - body.oldPos;
			dir = Vector2.Normalize(dir + 0.1f * vel);

			tubeHealth -= 0.0333f * dt;
			if (tubeHealth <= 0) {
				alive = false;
				AddGfxToGibBarn(gibBarn, random, 30, 6);
			}
			
			UpdateGfx(dt);
		}

		/// <summary>
		/// Draws missile rings, then the body. Splashing missiles grow their radius by 35/60 ×
		/// body.rad and shrink their width by 0.5/60 × body.rad on every draw call, so splash speed
		/// follows the draw rate: at the knight type's radius 15, a width of 2 is gone after 16
		/// draws, and updateKnight then frees the slot. Rings not yet splashing get up to one extra
		/// unit of random width as a shimmer.
		/// </summary>
		public void Draw(ZGraphics zGraphics) {
            // Draw spit
			if (type == ZombieType.Spitter || subtype == ZombieType.Spitter) {
				for (int i = 0; i < kMaxMissiles; ++i) {
					if (zombieMissiles[i] != null) {
                        if (zombieMissiles[i].Width > 0)
                        {
                            float ringWidth;
                            if (zombieMissiles[i].Splashing == false)
                            {
                                ringWidth = (float)random.NextDouble() + zombieMissiles[i].Width;
                            }
                            else
                            {
                                zombieMissiles[i].Radius += 35f / 60f * body.rad;
                                zombieMissiles[i].Width -= 0.5f / 60f * body.rad;
                                ringWidth = zombieMissiles[i].Width;
                            }

						    zGraphics.AddRing(zombieMissiles[i].Position, 10, zombieMissiles[i].Radius, ringWidth, spitColor);
                        }
					}
				}
			}

			if (type == ZombieType.Knight) {
				if (beamRingWidth > 0)
					zGraphics.AddRing(body.pos, 1, beamRingRad, beamRingWidth, beamRingColor);

                for (int i = 0; i < kMaxMissiles; ++i)
                {
                    if (zombieMissiles[i] != null)
					{ 
                        if (zombieMissiles[i].Width > 0)
                        {
                            float ringWidth;
                            if (zombieMissiles[i].Splashing == false)
                            {
                                ringWidth = (float)random.NextDouble() + zombieMissiles[i].Width;
                            }
                            else
                            {
                                zombieMissiles[i].Radius += 35f / 60f * body.rad;
                                zombieMissiles[i].Width -= 0.5f / 60f * body.rad;
                                ringWidth = zombieMissiles[i].Width;
                            }
                            zGraphics.AddRing(zombieMissiles[i].Position, 10, zombieMissiles[i].Radius, ringWidth, Color.Purple);
                        }
                    }
                }
			}

			DrawGfx(zGraphics);
		}

		/// <summary>
		/// Casts a box away from lightPos that grows longer with distance: it reaches 4 × body.rad
		/// plus 5% of the distance, offset by 0.75 of that extra. Example: 400 units from the light
		/// gives shadowScale 20 and alpha 255 / 1.5 = 170. A zombie exactly on the light uses UnitX
		/// as its direction.
		/// </summary>
		public void DrawShadow(ZGraphics zGraphics, Vector2 lightPos) {
			Vector2 pos = body.pos;
			float height = 4.0f * body.rad;

			Vector2 lightVec = pos - lightPos;
			float dist = lightVec.Length();
			Vector2 lightDir;
			if (dist > 1.0e-5f)
				lightDir = lightVec / dist;
			else
				lightDir = Vector2.UnitX;

			float shadowScale = 0.05f * dist;
			Vector2 forward = (height + shadowScale) * lightDir;
			Vector2 perp = height * new Vector2(-lightDir.Y, lightDir.X);

			// Make shadows more faint closer to their caster
			byte shadowAlpha = (byte)(255.0f / (1.0f + 0.025f * shadowScale));

			zGraphics.AddBox(pos + 0.75f * shadowScale * lightDir, forward, perp,
				Vector2.Zero, 0.5f, new Color((byte)0, (byte)0, (byte)0, shadowAlpha));
		}

		// --------------------------------------------------------------------
		// INTERFACE
		// --------------------------------------------------------------------

		public void setAlive(bool b, SoundBank soundBank) {
			alive = b;
		}

		public bool isQueued() {
			return queued;
		}

		/// <summary>
		/// Stores the world rectangle. When b is true it places the zombie on the boundary: it
		/// takes a point 10 units from the centre, in spawnDir rotated through ZombieGfx.Rotate by
		/// a random amount up to 0.125, or in a random direction when spawnDir is zero, and
		/// projects it outward with SetToEdge. setX and setY move oldPos too, so the jump adds no
		/// velocity, and drag drops from 0.5 to 0.1.
		/// </summary>
		public void setQueued(bool b, float worldMinX, float worldMinY,
			float worldMaxX, float worldMaxY) {

			queued = b;
			if (b) {
				this.worldMaxX = worldMaxX;
				this.worldMinX = worldMinX;
				this.worldMaxY = worldMaxY;
				this.worldMinY = worldMinY;

				// Chose spawn
				Vector2 spawn = new Vector2(
					worldMinX + 0.5f * (worldMaxX - worldMinX),
					worldMinY + 0.5f * (worldMaxY - worldMinY));

				if (spawnDir.LengthSquared() > 0) {
					spawn += 10 * ZombieGfx.Rotate(spawnDir, (float)(0.125 * random.NextDouble()));
				} else {
					spawn += 10 * ZombieGfx.Rotate(Vector2.UnitX,
						(float)(2 * Math.PI * random.NextDouble()));
				}
				setX(SetToEdge(spawn).X);
				setY(SetToEdge(spawn).Y);

				body.drag = 0.1f;
			}

		}

		/// <summary>
		/// Clamps the centre so the whole body stays inside the world rectangle; enders and the
		/// knight type are pushed an extra 5 units inside once they touch an edge. Only pos
		/// changes, so the clamp also cuts the velocity read on the next step.
		/// </summary>
		public void Constrain() {
            if (type == ZombieType.Ender || type == ZombieType.Knight)
            {
                // Enforce world bounds
                if (body.pos.X <= worldMinX + body.rad) {
				    body.pos.X = worldMinX + body.rad + 5;
			    }
			    if (body.pos.X >= worldMaxX - body.rad) {
				    body.pos.X = worldMaxX - body.rad - 5;
			    }
			    if (body.pos.Y >= worldMaxY - body.rad) {
				    body.pos.Y = worldMaxY - body.rad - 5;
			    }
			    if (body.pos.Y <= worldMinY + body.rad) {
				    body.pos.Y = worldMinY + body.rad + 5;
				}
            } else {
			    if (body.pos.X <= worldMinX + body.rad) {
				    body.pos.X = worldMinX + body.rad;
			    }
			    if (body.pos.X >= worldMaxX - body.rad) {
				    body.pos.X = worldMaxX - body.rad;
			    }
			    if (body.pos.Y >= worldMaxY - body.rad) {
				    body.pos.Y = worldMaxY - body.rad;
			    }
			    if (body.pos.Y <= worldMinY + body.rad) {
				    body.pos.Y = worldMinY + body.rad;
			    }
            }
		}

		/// <summary>
		/// Projects a point from the world centre onto the rectangle boundary along the same ray.
		/// It maps the point into [-0.5, 0.5] on each axis, scales so the larger component is
		/// exactly 0.5, and maps back. Example: a world of 0 to 200 by 0 to 100 and point (150, 50)
		/// give v = (0.25, 0), scaled to (0.5, 0), so the result is (200, 50). The exact centre
		/// falls back to UnitX and lands on the middle of the right edge.
		/// </summary>
		public Vector2 SetToEdge(Vector2 vec) {
			Vector2 v = new Vector2(
				(vec.X - worldMinX) / (worldMaxX - worldMinX) - 0.5f,
				(vec.Y - worldMinY) / (worldMaxY - worldMinY) - 0.5f);
			if (v.LengthSquared() < 1.0e-14f)
				v = Vector2.UnitX;
			v = v / (2 * Math.Max(Math.Abs(v.X), Math.Abs(v.Y)));
			return new Vector2(
				(v.X + 0.5f) * (worldMaxX - worldMinX) + worldMinX,
				(v.Y + 0.5f) * (worldMaxY - worldMinY) + worldMinY);
		}

		/// <summary>
		/// True while the centre lies less than one body radius outside the world rectangle on each
		/// axis, so a zombie arriving from beyond the edge counts as in bounds before its centre
		/// crosses the edge.
		/// </summary>
		public bool InBounds() {
			if (body.pos.X <= worldMinX - body.rad) {
				return false;
			}
			if (body.pos.X >= worldMaxX + body.rad) {
				return false;
			}
			if (body.pos.Y >= worldMaxY + body.rad) {
				return false;
			}
			if (body.pos.Y <= worldMinY - body.rad) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Applies a hit unless the zombie is immune. Exploders turn any hit into 0.01 damage, 60
		/// of immunity and a fuse at 1, so any hit starts their fuse. Hits spray (int)(amount / 4)
		/// particles, so 10 damage makes 2 and anything under 4 makes none. They also push oldPos
		/// back along the line from origin by 0.05 × amount × knockback, which becomes velocity
		/// away from the hit on the next step: 10 damage with knockback 0.5 gives 0.25.
		/// </summary>
		public void TakeDamage(float amount, Vector2 origin, Sound soundList, ParticleBarn particleBarn, SoundBank soundBank)
		{
			// Immunity
			if (immuneCount > 0)
				return;
			// Exploder Logic
			if (type == ZombieType.Exploder) {
				explodeTimer = 1.0f;
				amount = 0.01f;
				immuneCount = 60;
			}

			health -= amount;
			damage = amount;
			damageCount = 2.0f;
			painTicker = 1.0f;

			// Spray particles
			Vector2 dir = body.pos - origin;
			// A hit from the zombie's own position gives no direction, so there is no push and the
			// particles get zero velocity.
			Vector2 impulse = dir.LengthSquared() > 1e-6f
				? Vector2.Normalize(body.pos - origin) : new Vector2(0);
			int count = (int)(0.25f * amount);
			float vel = 1 * amount;
			for (int i = 0; i < count; ++i) {
				Vector2 newVel = impulse * MathHelper.Lerp(25, vel,
					(float)random.NextDouble());
				particleBarn.AddParticle(body.pos + body.rad
					* ZombieGfx.RandomVector(random), newVel,
					ZombieGfx.RandomizeColor(random, Color.Lime, 100));
			}

			body.oldPos -= 0.05f * amount * impulse * knockback;
			soundList.QueueHit();
		}
        /// <summary>
        /// Feeds the active graphics holder the pose, health fraction and pain. For the knight type
        /// the attack phase passed is (int)(swingDelay + 45) % 60, so a fresh 60 gives 45 and a
        /// delay of 15 gives 0.
        /// </summary>
        private void UpdateGfx(float dt)
        {
            Vector2 vel = body.pos - body.oldPos;
            if (beastGfx != null)
            {
                beastGfx.Update(dt, body.pos, dir, body.rad, health / maxHealth, painTicker);
            }
            else if (knightGfx != null)
            {
                knightGfx.Update(dt, body.pos, dir, vel, body.rad, ((int)(swingDelay + 45) % 60), health / maxHealth, painTicker);
            }
            else
            {
                gfx.Update(dt, body.pos, dir, vel, body.rad, health / maxHealth, painTicker, swingSpeed);
            }
        }

        private void DrawGfx(ZGraphics zGraphics)
        {
            if (beastGfx != null)
            {
                beastGfx.Draw(zGraphics);
            }
            else if (knightGfx != null)
            {
                knightGfx.Draw(zGraphics);
            }
            else
            {
                gfx.Draw(zGraphics);
            }
        }

        private void AddGfxToGibBarn(GibBarn gibBarn, Random rand, float force, float rotForce)
        {
            if (beastGfx != null)
            {
                beastGfx.AddToGibBarn(gibBarn, random, force, rotForce);
            }
            else if (knightGfx != null)
            {
                knightGfx.AddToGibBarn(gibBarn, random, force, rotForce);
            }
            else
            {
                gfx.AddToGibBarn(gibBarn, random, force, rotForce);
            }
        }

        /// <summary>
        /// Flags the attack animation on beastGfx when it is set, otherwise on gfx.
        /// </summary>
        private void QueueAttackGfx()
        {
            if (beastGfx != null)
            {
                beastGfx.attackNextChance = true;
            }
            else
            {
                gfx.attackNextChance = true;
            }
        }

		// Getters
		public float getX() { return body.pos.X; }
		public float getY() { return body.pos.Y; }

		// Setters
		public void setX(float x) { body.oldPos.X += x - body.pos.X; body.pos.X = x; }
		/// <summary>
		/// Both setters shift oldPos by the same amount as pos, which keeps velocity unchanged
		/// across a teleport.
		/// </summary>
		public void setY(float y) { body.oldPos.Y += y - body.pos.Y; body.pos.Y = y; }

		// Examiners
		public bool isAlive() { return alive; }
		
		// Info
		public string Name {
			get { return name; }
			set { name = value; }
		}
		public float Health {
			get { return health; }
		}

		public float MaxHealth {
			get { return maxHealth; }
			set { maxHealth = value; }
		}

		public void setImmuneCount(float f) {
			immuneCount = f;
		}

		public float getImmuneCount(){
			return immuneCount;
		}

		/// <summary>
		/// Only ever lengthens the stun; the StunCount setter below replaces it outright.
		/// </summary>
		public void setStunCount(float f) {
            stunCount = Math.Max(f, stunCount);
		}

		public float StunCount {
			get { return stunCount; }
			set { stunCount = value; }
		}

		/// <summary>
		/// One and a half times the body radius, so a creep's 6 gives 9.
		/// </summary>
		public float getRadius() {
			return body.rad * 1.5f;
		}

		public int getExpValue() {
			return expValue;
		}
        
        public ZombieType SubType
        {
            get { return subtype; }
            set { subtype = value; }
        }

        public ZombieType ZombieType
        {
            get { return type; }
            set { type = value; }
        }

		public float HitPower {
			get { return hitPower; }
			set { hitPower = value; }
		}

		public float Damage {
			get { return damage; }
			set { damage = value; }
		}

		public float DamageCount {
			get { return damageCount; }
			set { damageCount = value; }
		}

        /// <summary>
        /// Null unless a set method or this setter allocated it; only the spitter, bruiser and
        /// knight set methods do so.
        /// </summary>
        public Missile[] MissileList
        {
            get { return zombieMissiles; }
            set { zombieMissiles = value; }
        }

		public float[] MissileImmunity {
			get { return missileImmunity; }
			set { missileImmunity = value; }
		}

		public float[] ExplosionImmunity {
			get { return explosionImmunity; }
			set { explosionImmunity = value; }
		}

        public int WaveID
        {
            get { return waveID; }
            set { waveID = value; }
        }

        public float SoundPause
        {
            get { return soundPause; }
            set { soundPause = value; }
        }
	}
}
