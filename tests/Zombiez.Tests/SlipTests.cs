/*
 * Checks two combat details on the game thread. First, every hit and splat queued within one frame
 * starts playing after a single Update. Second, a zombie's bite damage stays within a fixed band
 * over repeated swings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Zombiez.Tests
{
    /// <summary>
    /// The Game collection shares one GameFixture, so these tests run one after another against the
    /// same running game instead of in parallel.
    /// </summary>
    [Collection("Game")]
    public class SlipTests
    {
        readonly GameFixture game;
        public SlipTests(GameFixture game) { this.game = game; }

        [Fact]
        public void EveryHitAndSplatQueuedInAFramePlays()
        {
            game.Invoke(() =>
            {
                Sound sound = new Sound(game.Game.contentList);
                sound.QueueHit();
                sound.QueueHit();
                sound.QueueSplat();
                sound.QueueSplat();
                sound.Update();
                SoundEffectInstance[] hits = GameFixture.Get<SoundEffectInstance[]>(sound, "hitList");
                SoundEffectInstance[] splats = GameFixture.Get<SoundEffectInstance[]>(sound, "splatList");
                // The two queued hits are expected at indices 1 and 2 of the private list, which
                // GameFixture.Get reads by reflection.
                Assert.Equal(SoundState.Playing, hits[1].State);
                Assert.Equal(SoundState.Playing, hits[2].State);
                Assert.Equal(SoundState.Playing, splats[1].State);
                Assert.Equal(SoundState.Playing, splats[2].State);
            });
        }

        [Fact]
        public void ABiteDoesBetweenHitPowerAndAQuarterMore()
        {
            game.Invoke(() =>
            {
                Knight knight = new Knight(400.0f, 400.0f, 30.0f, 35.0f, 770.0f, 735.0f);
                Zombie zombie = new Zombie(410.0f, 400.0f);
                zombie.setCreep(0);
                GameFixture.Set(zombie, "hitPower", 4.0f);
                // With hitPower 4, each asserted loss lies between 4 - resist and 5 - resist,
                // where 5 is 4 plus a quarter. The 0.001 margin absorbs float rounding.
                float resist = knight.Strength * Vars.strengthResistMult - 0.25f;
                ParticleBarn particles = GameFixture.Get<ParticleBarn>(game.Battlefield, "particleBarn");
                for (int i = 0; i < 10; ++i)
                {
                    // Both fields are reset before every call, so each of the ten swings starts
                    // from the same attack state.
                    GameFixture.Set(zombie, "swinging", true);
                    GameFixture.Set(zombie, "attackWait", 0.0f);
                    float health = knight.getHealth();
                    GameFixture.Call(zombie, "Swing", knight, particles, game.Battlefield.soundBank, true, true);
                    Assert.InRange(health - knight.getHealth(), 4.0f - resist - 0.001f, 5.0f - resist + 0.001f);
                }
            });
        }
    }
}
