using Xunit;

namespace Zombiez.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture game;
        public StartTests(GameFixture game) { this.game = game; }

        [Fact]
        public void LogoThenMainMenuIntroThatAKeySkips()
        {
            // The fixture started the real game, which loaded every texture, font, effect and
            // sound through the ContentManager and the XACT files through the AudioEngine.
            Assert.InRange(game.logoFrames, 60, 400);
            Assert.Equal(0.0f, game.introDuringLogo);
            Assert.True(game.introAfterFirstKey >= 7.8f);
            Assert.True(game.introAfterSecondKey >= 16.3f);
            Assert.Equal(MenuMode.Main, game.Invoke(() => game.Menu.mode));
        }
    }
}
