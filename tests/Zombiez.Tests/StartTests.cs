/*
 * Checks the start-up sequence that the fixture recorded while launching the game. Also checks
 * that a ZGraphics batch with a raised screenMin draws its box in the upper half of a small render
 * target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
            // Intro time must not advance while the logo shows, and each of the two key presses
            // must leave it at or past its threshold.
            Assert.Equal(0.0f, game.introDuringLogo);
            Assert.True(game.introAfterFirstKey >= 7.8f);
            Assert.True(game.introAfterSecondKey >= 16.3f);
            // Invoke reads the menu mode on the game thread.
            Assert.Equal(MenuMode.Main, game.Invoke(() => game.Menu.mode));
        }

        [Fact]
        public void ABatchMappedToTheUpperHalfIsDrawnThere()
        {
            Color[] pixels = game.Invoke(() =>
            {
                GraphicsDevice device = game.Game.GraphicsDevice;
                ZGraphics batch = new ZGraphics(device, 4, 6);
                // With screenMin (-1, 0, 1), the box is expected in the upper half of the 16x16
                // target.
                batch.screenMin = new Vector3(-1, 0, 1);
                batch.AddBox(Vector2.Zero, Vector2.UnitX, Vector2.UnitY, Vector2.One, 0.5f, Color.White);
                RenderTarget2D target = new RenderTarget2D(device, 16, 16);
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                batch.Draw(device, game.Game.contentList.simple, null);
                // Unbinding restores the back buffer before the target's pixels are read back.
                device.SetRenderTarget(null);
                Color[] data = new Color[16 * 16];
                target.GetData(data);
                target.Dispose();
                return data;
            });
            // Pixels are indexed as row*16+column, so 2*16+8 is row 2, column 8, near the top.
            // 13*16+8 is row 13, which must keep the black clear colour.
            Assert.Equal(Color.White, pixels[2 * 16 + 8]);
            Assert.Equal(Color.Black, pixels[13 * 16 + 8]);
        }
    }
}
