/*
 * Plays the shared game through GameFixture: NewGame starts a run, Mouse, Click and Press feed
 * input, Frames and FramesUntil advance time, and Invoke reads or changes state inside the game.
 * Helpers place zombies and the knight directly, and GameFixture.Get reads private members by
 * name. The tests cover sword kills, wave turnover, a full field, the zombie knight's beams, cards
 * and skills, levelling, death and return, and the end of the last wave leading to a score
 * submitted to a local ScoreServer.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Zombiez.Stubs;
using Xunit;

namespace Zombiez.Tests
{
    [Collection("Game")]
    public class PlayTests
    {
        readonly GameFixture game;
        public PlayTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// The property is not wrapped in Invoke itself, so callers read it inside game.Invoke.
        /// </summary>
        UI Ui { get { return GameFixture.Get<UI>(game.Game, "ui"); } }

        // A creep walked in at pos, in a free slot of the field, as the battlefield places the
        // ones that come down the lane.
        Zombie AddZombie(Vector2 pos)
        {
            // FindIndex picks the first slot whose zombie is not alive; if every slot is alive it
            // gives -1, and the store then throws.
            return game.Invoke(() =>
            {
                Zombie[] field = game.Battlefield.zombieList;
                int slot = Array.FindIndex(field, z => !z.isAlive());
                Zombie zombie = new Zombie(pos.X, pos.Y);
                zombie.setCreep(0);
                ZGraphics world = game.Battlefield.worldGraphics;
                // The zombie is queued with the world's bounds, then made alive and moved to pos.
                zombie.setQueued(true, world.worldMin.X, world.worldMin.Y, world.worldMax.X, world.worldMax.Y);
                zombie.setAlive(true, game.Battlefield.soundBank);
                zombie.setX(pos.X);
                zombie.setY(pos.Y);
                field[slot] = zombie;
                return zombie;
            });
        }

        void PlaceKnight(Vector2 pos)
        {
            // pos and oldPos are set together, so the move adds no velocity to the knight's next
            // step.
            game.Invoke(() => { game.Knight.body.pos = game.Knight.body.oldPos = pos; });
        }

        // Pixels of the ground canvas that blood and gibs have stamped away from the ground's
        // own colour.
        int StampedPixels()
        {
            return game.Invoke(() =>
            {
                Texture2D ground = GameFixture.Get<Canvas>(game.Battlefield, "canvas").Texture;
                Color[] pixels = new Color[ground.Width * ground.Height];
                ground.GetData(pixels);
                Color grass = game.Battlefield.groundColor;
                // A pixel counts when its R, G and B differences from the ground colour sum to
                // more than 24; for example, ground (40, 90, 40) against a pixel of (50, 100, 50)
                // sums to 30 and counts.
                return pixels.Count(c => System.Math.Abs(c.R - grass.R) + System.Math.Abs(c.G - grass.G) + System.Math.Abs(c.B - grass.B) > 24);
            });
        }

        [Fact]
        public void ZombiesComeDownTheLaneAndTheSwordKillsThemForExperienceAndBlood()
        {
            game.NewGame();
            // Allows up to 3000 frames for the first zombie to be alive on the field.
            Assert.True(game.FramesUntil(() => game.Battlefield.zombieAliveCount > 0, 3000));

            Zombie zombie = game.Invoke(() => game.Battlefield.zombieList.First(z => z.isAlive()));
            int exp = game.Invoke(() => game.Knight.TotalExp);
            int stamped = StampedPixels();
            // At most 20 swings: each puts the knight 25 below the zombie, aims 10 above it, lets
            // 8 frames pass, clicks button 1 and then waits 40 frames.
            for (int i = 0; i < 20 && game.Invoke(() => zombie.isAlive()); ++i)
            {
                Vector2 at = game.Invoke(() => zombie.body.pos);
                PlaceKnight(at + new Vector2(0.0f, 25.0f));
                game.Mouse((int)at.X, (int)at.Y - 10);
                game.Frames(8);
                game.Click(1);
                game.Frames(40);
            }
            Assert.False(game.Invoke(() => zombie.isAlive()));
            Assert.True(game.Invoke(() => game.Knight.TotalExp) > exp);
            // Blood and gibs are given 60 frames to land on the ground canvas.
            game.Frames(60);
            Assert.True(StampedPixels() > stamped);
        }

        [Fact]
        public void KillingAWavesEnderBringsTheNextWave()
        {
            game.NewGame();
            ZombieQueue queue = GameFixture.Get<ZombieQueue>(game.Game, "zombieQueue");
            // Waits for the queue to hold zombies, at which point it must report wave 1.
            Assert.True(game.FramesUntil(() => queue.getCount() > 0, 600));
            Assert.Equal(1, game.Invoke(() => queue.Wave));

            Zombie ender = AddZombie(new Vector2(400.0f, 300.0f));
            game.Invoke(() => ender.setEnder(1));
            PlaceKnight(new Vector2(400.0f, 600.0f));
            // The ender is killed outright, and within 10 frames the queue must move on to wave 2.
            game.Invoke(() => ender.TakeDamage(1.0e6f, new Vector2(400.0f, 600.0f), game.Battlefield.soundList,
                GameFixture.Get<ParticleBarn>(game.Battlefield, "particleBarn"), game.Battlefield.soundBank));
            Assert.True(game.FramesUntil(() => queue.Wave == 2, 10));
        }

        [Fact]
        public void AnEnderComingDownTheLaneTakesACreepsPlaceInAFullField()
        {
            game.NewGame();
            ZombieQueue queue = GameFixture.Get<ZombieQueue>(game.Game, "zombieQueue");
            Zombie ender = new Zombie(700.0f, 5000.0f);
            bool placed = game.Invoke(() =>
            {
                Zombie[] field = game.Battlefield.zombieList;
                for (int i = 0; i < field.Length; ++i)
                {
                    // Every slot gets a live creep on a grid 64 wide, spaced 9 across and 18 down;
                    // for example, slot 65 sits at (109, 118).
                    field[i] = new Zombie(100.0f + i % 64 * 9.0f, 100.0f + i / 64 * 18.0f);
                    field[i].setCreep(0);
                    field[i].setAlive(true, null);
                }
                ender.setEnder(1);
                ender.setAlive(true, null);
                Zombie[] lane = GameFixture.Get<Zombie[]>(queue, "zombies");
                // The ender goes into the lane's first empty slot; if there is none, IndexOf gives
                // -1 and the store throws.
                lane[Array.IndexOf(lane, null)] = ender;
                // One battlefield update is run directly, after which the ender must be in the
                // field.
                game.Battlefield.Update(1.0f / 60.0f, game.Game.GraphicsDevice, queue, GameFixture.Get<Input>(game.Game, "input"));
                bool found = Array.IndexOf(field, ender) >= 0;
                // Every zombie in the field is then made not alive again, so later tests on the
                // shared game find free slots.
                foreach (Zombie zombie in field)
                    zombie.setAlive(false, null);
                return found;
            });
            Assert.True(placed);
        }

        [Fact]
        public void TheZombieKnightsBeamSlotsComeFreeAfterTheirSplash()
        {
            game.NewGame();
            game.Invoke(() =>
            {
                Knight knight = game.Knight;
                ParticleBarn particles = GameFixture.Get<ParticleBarn>(game.Battlefield, "particleBarn");
                ZombieQueue queue = GameFixture.Get<ZombieQueue>(game.Game, "zombieQueue");
                Zombie zknight = new Zombie(400.0f, 200.0f);
                zknight.setKnight(0);
                Missile[] slots = GameFixture.Get<Missile[]>(zknight, "zombieMissiles");
                Missile[] beams = new Missile[slots.Length];
                for (int i = 0; i < slots.Length; ++i)
                {
                    // A beam on the knight hits him in the next update.
                    slots[i] = beams[i] = new Missile(knight.body.pos, knight.body.pos + Vector2.UnitY, 4.0f, 18.0f, 2.0f, 1.0f, true);
                    // Each slot is filled and updated in turn, and the hit must leave that beam's
                    // Damage at 0.
                    zknight.updateKnight(1.0f / 60.0f, knight, particles, game.Battlefield.soundBank, game.Battlefield.zombieList, queue);
                    Assert.Equal(0.0f, beams[i].Damage);
                }
                // Drawing goes to a separate ZGraphics that is reset after every frame, until
                // every beam's Width reaches 0 or 600 frames pass.
                ZGraphics world = new ZGraphics(game.Game.GraphicsDevice, 6 * 14336, 6 * 30720);
                for (int frame = 0; frame < 600 && beams.Any(b => b.Width > 0.0f); ++frame)
                {
                    zknight.Draw(world);
                    world.Reset();
                }
                zknight.updateKnight(1.0f / 60.0f, knight, particles, game.Battlefield.soundBank, game.Battlefield.zombieList, queue);
                // After one more update, none of the slots may still hold one of these beams.
                Assert.DoesNotContain(slots, s => beams.Contains(s));
            });
        }

        [Fact]
        public void FullCardPowerDealsACardAndEachSkillActs()
        {
            game.NewGame();
            game.Invoke(() => game.Knight.CardPower = 100);
            game.Frames(3);
            // Within 3 frames of full card power, the hand must show at least two buttons with
            // images.
            Assert.True(game.Invoke(() => GameFixture.Get<Button[]>(Ui, "handList").Count(b => b != null && b.buttonImage != null)) >= 2);

            // Right-click spends the selected card through Knight.Release.
            int charges = game.Invoke(() => GameFixture.Get<Button[]>(Ui, "handList")[0].charges);
            game.Click(3);
            Assert.True(game.Invoke(() => GameFixture.Get<Button[]>(Ui, "handList")[0].charges) < charges);

            Vector2 home = new Vector2(400.0f, 500.0f);
            // The knight starts each skill from home, with the cursor 300 straight above him.
            PlaceKnight(home);
            game.Mouse(400, 200);

            // Smite hurts the zombies around the knight.
            Zombie near = AddZombie(home + new Vector2(30.0f, 0.0f));
            // near stands 30 to the right of home.
            float health = game.Invoke(() => near.Health);
            game.Invoke(() => game.Knight.Release(1, 1));
            game.Frames(30);
            Assert.True(game.Invoke(() => near.Health) < health);

            // Holy Beam flies at the cursor and hurts what it passes.
            Zombie ahead = AddZombie(new Vector2(400.0f, 300.0f));
            // ahead, at (400, 300), lies on the line from home (400, 500) to the cursor (400,
            // 200).
            health = game.Invoke(() => ahead.Health);
            PlaceKnight(home);
            game.Invoke(() => game.Knight.Release(4, 1));
            game.Frames(60);
            Assert.True(game.Invoke(() => ahead.Health) < health);

            // Succor heals the knight.
            PlaceKnight(home);
            // The knight is hurt by 40 first, so the heal has health to restore.
            game.Invoke(() => game.Knight.TakeDamage(40.0f, home, GameFixture.Get<ParticleBarn>(game.Battlefield, "particleBarn"), game.Battlefield.soundBank));
            health = game.Invoke(() => game.Knight.getHealth());
            game.Invoke(() => game.Knight.Release(5, 1));
            game.Frames(30);
            Assert.True(game.Invoke(() => game.Knight.getHealth()) > health);

            // Zealotry lengthens the sword.
            game.Invoke(() => game.Knight.Release(3, 1));
            game.Frames(2);
            Assert.True(game.Invoke(() => GameFixture.Get<KnightGfx>(game.Knight, "gfx").swordLength) > KnightGfx.baseSwordLength);

            // Dash makes the knight invincible while he hurtles.
            game.Invoke(() => game.Knight.Release(2, 1));
            game.Frames(1);
            // Health is read after one frame of the dash, and 40 damage must leave it unchanged.
            health = game.Invoke(() => game.Knight.getHealth());
            game.Invoke(() => game.Knight.TakeDamage(40.0f, home, GameFixture.Get<ParticleBarn>(game.Battlefield, "particleBarn"), game.Battlefield.soundBank));
            Assert.Equal(health, game.Invoke(() => game.Knight.getHealth()));
        }

        [Fact]
        public void EnoughExperienceGivesAPointThatTheLevelUpScreenSpends()
        {
            game.NewGame();
            // Setting TotalExp to exactly ExpToLevel must give level 2 and one stat point within 2
            // frames.
            game.Invoke(() => game.Knight.TotalExp = game.Knight.ExpToLevel);
            game.Frames(2);
            Assert.Equal(2, game.Invoke(() => game.Knight.getLevel()));
            Assert.Equal(1, game.Invoke(() => game.Knight.StatPointsLeft));

            game.Press(Keys.Space);
            Assert.True(game.Invoke(() => Ui.leveling));
            int strength = game.Invoke(() => game.Knight.Strength);
            // The strength button is found by its action state, and the mouse rests on its centre
            // for 3 frames before the click.
            Rectangle body = game.Invoke(() => GameFixture.Get<Button[]>(Ui, "buttonList")
                .First(b => b != null && b.GetState() == ButtonActionState.kAddStrength).Rectangle);
            game.Mouse(body.Center.X, body.Center.Y);
            game.Frames(3);
            game.Click(1);
            Assert.Equal(strength + 1, game.Invoke(() => game.Knight.Strength));
            // The click spends the only point, so strength rises by one and no points are left.
            Assert.Equal(0, game.Invoke(() => game.Knight.StatPointsLeft));
            game.Press(Keys.Space);
            Assert.False(game.Invoke(() => Ui.leveling));
        }

        [Fact]
        public void ADeadKnightComesBackAfterTheCountdownWithHisStats()
        {
            game.NewGame();
            game.Invoke(() => game.Knight.TotalExp = game.Knight.ExpToLevel);
            game.Frames(2);
            // The stats are set after the level-up, so the new knight can be checked to carry
            // them.
            game.Invoke(() => { game.Knight.Strength = 4; game.Knight.Luck = 3; });
            int exp = game.Invoke(() => game.Knight.TotalExp);
            game.Invoke(() => game.Knight.TakeDamage(1.0e6f, game.Knight.Pos, GameFixture.Get<ParticleBarn>(game.Battlefield, "particleBarn"), game.Battlefield.soundBank));
            Knight dead = game.Invoke(() => game.Knight);
            // The dead knight is kept so that the respawn can be seen replacing game.Knight with
            // another object within 800 frames.
            Assert.True(game.FramesUntil(() => Ui.knightDead, 10));

            Assert.True(game.FramesUntil(() => game.Knight != dead, 800));
            Knight knight = game.Invoke(() => game.Knight);
            Assert.True(game.Invoke(() => knight.isAlive()));
            Assert.Equal(2, game.Invoke(() => knight.getLevel()));
            Assert.Equal(exp, game.Invoke(() => knight.TotalExp));
            Assert.Equal(4, game.Invoke(() => knight.Strength));
            Assert.Equal(3, game.Invoke(() => knight.Luck));
            // The new knight keeps his level, experience and stats, and counts one death.
            Assert.Equal(1, game.Invoke(() => knight.Deaths));
        }

        [Fact]
        public void ClearingTheLastWaveLeadsToTheScoreScreenWhoseNameEntrySubmits()
        {
            ScoreServer server = new ScoreServer(0);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
            game.NewGame();
            ZombieQueue queue = GameFixture.Get<ZombieQueue>(game.Game, "zombieQueue");
            game.Invoke(() =>
            {
                // What wave 9 leaves once its knight is down: no more spawns and an empty field.
                queue.finished = true;
                Zombie[] lane = GameFixture.Get<Zombie[]>(queue, "zombies");
                Array.Clear(lane, 0, lane.Length);
                foreach (Zombie zombie in game.Battlefield.zombieList)
                    zombie.setAlive(false, game.Battlefield.soundBank);
            });
            // Within 400 frames the menu must switch to the score screen, and its rank lookup must
            // then finish.
            Assert.True(game.FramesUntil(() => game.Menu.mode == MenuMode.Score, 400));
            Assert.True(game.FramesUntil(() => GameFixture.Get<RankFuture>(game.Menu, "scoreRankFuture").Ready, 400));

            // The name is cleared first, so the four typed keys make up the whole name.
            game.Invoke(() => game.Menu.name = "");
            foreach (Keys key in new[] { Keys.B, Keys.O, Keys.R, Keys.S })
                game.Press(key);
            game.Press(Keys.Enter);
            Assert.Equal(MenuMode.Main, game.Invoke(() => game.Menu.mode));
            // The saved player name is compared in lower case, so the letter case that the keys
            // produce doesn't matter.
            Assert.Equal("bors", game.Invoke(() => GameFixture.Get<Options>(game.Game, "options").playerName).ToLowerInvariant());
            Assert.True(SpinWait.SpinUntil(() => !HighScores.Submitting, 10000));
            RankFuture rank = new RankFuture(int.MaxValue);
            Assert.True(SpinWait.SpinUntil(() => rank.Ready, 10000));
            // int.MaxValue is slower than any stored time, so a rank of 2 counts only the one run
            // submitted to this new server.
            Assert.Equal(2, rank.Rank);
        }
    }
}
