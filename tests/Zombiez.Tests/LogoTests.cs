/*
 * Runs a PistachioLogo on the shared game through game.Invoke and checks that it stays unfinished
 * over 170 steps of a sixtieth of a second, then finishes after one more half-second step.
 */
using Xunit;

namespace Zombiez.Tests
{
    [Collection("Game")]
    public class LogoTests
    {
        readonly GameFixture game;
        public LogoTests(GameFixture game) { this.game = game; }

        [Fact]
        public void DoneOnlyOnceTheAnimationsTimeHasPassed()
        {
            game.Invoke(() =>
            {
                ContentList content = game.Game.contentList;
                PistachioLogo logo = new PistachioLogo(game.Game.GraphicsDevice, content.white, content.logo_left_nut, content.logo_right_nut, content.logo_blot);
                // The 170 steps add up to about 2.83 s and the extra step reaches about 3.33 s, so
                // the animation must end between the two.
                for (int i = 0; i < 170; ++i)
                {
                    logo.Update(1.0f / 60.0f, game.Battlefield.soundBank);
                    logo.Draw();
                    Assert.False(logo.Done);
                }
                logo.Update(0.5f, game.Battlefield.soundBank);
                Assert.True(logo.Done);
            });
        }
    }
}
