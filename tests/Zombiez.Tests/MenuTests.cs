/*
 * Drives the menus of the shared game with key presses through GameFixture and reads private
 * members by name with GameFixture.Get. Select steps the main selection down until it reaches an
 * entry, and each main-menu test starts with ToMainMenu. The options test puts the shared Options
 * values back at the end, and the exit test removes its handler, so later tests see the game as it
 * was.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Zombiez.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture game;
        public MenuTests(GameFixture game) { this.game = game; }

        /// <summary>
        /// The field is read as object and then converted, so the selection compares as a plain
        /// int.
        /// </summary>
        int MainSelection { get { return game.Invoke(() => Convert.ToInt32(GameFixture.Get<object>(game.Menu, "mainSelection"))); } }

        /// <summary>
        /// Down wraps round the four entries, so any entry is reached; an index that no entry has
        /// would loop forever.
        /// </summary>
        void Select(int entry)
        {
            while (MainSelection != entry)
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
        }

        [Fact]
        public void MainMenuMovesPlaysAndQuits()
        {
            game.ToMainMenu();
            int start = MainSelection;
            game.Press(Keys.Down);
            // The four entries wrap: from 0, Down gives 1, Up gives 0 again, and one more Up gives
            // 3.
            Assert.Equal((start + 1) % 4, MainSelection);
            game.Press(Keys.Up);
            Assert.Equal(start, MainSelection);
            game.Press(Keys.Up);
            Assert.Equal((start + 3) % 4, MainSelection);

            Select(0);
            Assert.Equal(MenuMode.Game, game.Invoke(() => game.Menu.mode));
            Assert.Equal(100.0f, game.Invoke(() => game.Knight.getHealth()));

            // Escape on the main menu asks the game to exit; the test cancels it to go on.
            game.ToMainMenu();
            bool exiting = false;
            // The handler records that an exit was asked for and also cancels it, so the shared
            // game keeps running.
            EventHandler<ExitingEventArgs> cancel = (sender, args) => { exiting = true; args.Cancel = true; };
            game.Invoke(() => game.Game.Exiting += cancel);
            game.Press(Keys.Escape);
            // menu.exit is reset as well, so later tests don't find it set.
            game.Invoke(() => { game.Game.Exiting -= cancel; game.Menu.exit = false; });
            Assert.True(exiting);
        }

        [Fact]
        public void OptionsToggleAndAreSavedForTheNextStartWhenTheListIsLeft()
        {
            game.ToMainMenu();
            // The same Options instance is read later, so the asserts see the toggles that the
            // menu makes.
            Options options = game.Invoke(() => GameFixture.Get<Options>(game.Game, "options"));
            bool fast = options.fastAndUgly, mist = options.mist, sound = options.sound;
            Select(1);
            // Keys are pressed only after the options list has fully faded in, which must happen
            // within 60 frames.
            Assert.True(game.FramesUntil(() => GameFixture.Get<float>(game.Menu, "optionsFade") >= 1.0f, 60));

            // The list opens on Back; Down wraps to Fast&Blocky, then Mist, then Sound.
            for (int i = 0; i < 3; ++i)
            {
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
            }
            Assert.Equal(!fast, options.fastAndUgly);
            Assert.Equal(!mist, options.mist);
            Assert.Equal(!sound, options.sound);
            // The audio engine's Volume follows the sound toggle: 1 when sound is on and 0 when it
            // is off.
            Assert.Equal(options.sound ? 1.0f : 0.0f, game.Invoke(() => game.Battlefield.audioEngine.GetGlobalVariable("Volume")));

            // Escape leaves the list and writes Options.xml, which a fresh Options then loads.
            game.Press(Keys.Escape);
            Options saved = new Options();
            saved.Load("Options.xml");
            Assert.Equal(!fast, saved.fastAndUgly);
            Assert.Equal(!mist, saved.mist);
            Assert.Equal(!sound, saved.sound);
            Assert.True(game.FramesUntil(() => GameFixture.Get<float>(game.Menu, "optionsFade") <= 0.0f, 60));

            // A new game takes them up.
            Select(0);
            Assert.Equal(!mist, game.Invoke(() => game.Battlefield.doMist));
            Assert.Equal(!fast, game.Invoke(() => GameFixture.Get<bool>(game.Game, "reduceResolution")));
            game.Invoke(() => { options.fastAndUgly = fast; options.mist = mist; options.sound = sound; });
        }

        [Fact]
        public void CreditsOpenAndGoBack()
        {
            game.ToMainMenu();
            Select(2);
            Assert.Equal(MenuMode.Credits, game.Invoke(() => game.Menu.mode));
            game.Frames(10);
            game.Press(Keys.Escape);
            Assert.Equal(MenuMode.Main, game.Invoke(() => game.Menu.mode));
        }

        [Fact]
        public void EscapePausesThePlayResumeGoesOnAndQuitLeaves()
        {
            game.NewGame();
            game.Press(Keys.Escape);
            Assert.Equal(MenuMode.Pause, game.Invoke(() => game.Menu.mode));
            // runStats.time must stand still while paused, so it is equal before and after 10
            // frames.
            float time = game.Invoke(() => GameFixture.Get<RunStats>(game.Game, "runStats").time);
            game.Frames(10);
            Assert.Equal(time, game.Invoke(() => GameFixture.Get<RunStats>(game.Game, "runStats").time));

            game.Press(Keys.Enter);
            Assert.Equal(MenuMode.Game, game.Invoke(() => game.Menu.mode));
            game.Frames(10);
            Assert.True(game.Invoke(() => GameFixture.Get<RunStats>(game.Game, "runStats").time) > time);

            game.Press(Keys.Escape);
            // In the pause menu, Enter on the first entry resumes play, and one Down followed by
            // Enter goes back to the main menu.
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.Equal(MenuMode.Main, game.Invoke(() => game.Menu.mode));
        }
    }
}
