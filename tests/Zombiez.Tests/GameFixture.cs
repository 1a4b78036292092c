using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zombiez.Tests
{
    /// <summary>
    /// Runs the real game, one frame at a time, on a thread of its own (its GL context lives
    /// there), in a scratch folder where it writes Options.xml. Keys go through MonoGame's own
    /// keyboard list and the mouse through xdotool, so the game reads them as a player's.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;
        internal Gamez Game;

        public GameFixture()
        {
            string dir = Path.Combine(Path.GetTempPath(), "zombiez-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.Start();
            Invoke(() =>
            {
                Game = new Gamez();
                Game.RunOneFrame();
            });
            Start();
        }

        // What the start showed, for StartTests: frames of logo before it was done, the menu's
        // intro clock while the logo was up, and that clock after each of two key presses.
        internal int logoFrames;
        internal float introDuringLogo;
        internal float introAfterFirstKey, introAfterSecondKey;

        /// <summary>
        /// The logo plays out, then the main menu's intro, which a key press skips a stage of.
        /// </summary>
        void Start()
        {
            PistachioLogo logo = Invoke(() => Get<PistachioLogo>(Game, "logo"));
            while (!Invoke(() => logo.Done) && logoFrames < 1000)
            {
                Frames(1);
                logoFrames++;
            }
            introDuringLogo = Invoke(() => Get<float>(Menu, "mainIntroTicker"));
            Frames(2);
            Press(Keys.Space);
            introAfterFirstKey = Invoke(() => Get<float>(Menu, "mainIntroTicker"));
            Press(Keys.Space);
            introAfterSecondKey = Invoke(() => Get<float>(Menu, "mainIntroTicker"));
        }

        public void Invoke(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            Invoke(() => { result = func(); });
            return result;
        }

        public void Frames(int count)
        {
            Invoke(() => { for (int i = 0; i < count; ++i) Game.RunOneFrame(); });
        }

        /// <summary>
        /// Runs frames until the condition holds, at most max of them; says whether it held.
        /// </summary>
        public bool FramesUntil(Func<bool> condition, int max)
        {
            return Invoke(() =>
            {
                for (int i = 0; i < max && !condition(); ++i)
                    Game.RunOneFrame();
                return condition();
            });
        }

        static List<Keys> HeldKeys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>
        /// Holds a key for a few frames, then lets it go for one.
        /// </summary>
        public void Press(Keys key, int frames = 2)
        {
            Invoke(() => HeldKeys.Add(key));
            Frames(frames);
            Invoke(() => HeldKeys.Remove(key));
            Frames(1);
        }

        /// <summary>
        /// Moves the pointer to a point of the game window, or presses or releases a button
        /// (1 left, 3 right), through the X server.
        /// </summary>
        public void Mouse(int x, int y)
        {
            Invoke(() => Microsoft.Xna.Framework.Input.Mouse.SetPosition(x, y));
        }

        public static void Button(int button, bool down)
        {
            using (Process xdo = Process.Start("xdotool", (down ? "mousedown " : "mouseup ") + button))
                xdo.WaitForExit();
        }

        public void Click(int button, int frames = 3)
        {
            Button(button, true);
            Frames(frames);
            Button(button, false);
            Frames(1);
        }

        /// <summary>
        /// The game keeps its parts in private fields: tests reach them by name.
        /// </summary>
        public static T Get<T>(object target, string name)
        {
            return (T)Field(target.GetType(), name).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            Field(target.GetType(), name).SetValue(target, value);
        }

        static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(name);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
        }

        internal Menu Menu { get { return Get<Menu>(Game, "menu"); } }
        internal Battlefield Battlefield { get { return Get<Battlefield>(Game, "battlefield"); } }
        internal Knight Knight { get { return Battlefield.knight; } }

        /// <summary>
        /// From wherever the game is, back to the main menu's main list.
        /// </summary>
        public void ToMainMenu()
        {
            Invoke(() => { Menu.mode = MenuMode.Main; Set(Menu, "optionsFadeVel", -4.0f); });
            Frames(2);
            FramesUntil(() => Get<float>(Menu, "optionsFade") <= 0.0f, 60);
        }

        /// <summary>
        /// Main menu, Play: a new game, past the first run's tutorial pause.
        /// </summary>
        public void NewGame()
        {
            ToMainMenu();
            Invoke(() => Set(Menu, "mainSelection", Enum.ToObject(Field(typeof(Menu), "mainSelection").FieldType, 0)));
            Press(Keys.Enter);
            // Any key closes the first run's tutorial once its cooldown is over.
            FramesUntil(() => Get<UI>(Game, "ui").firstRun && Get<float>(Get<UI>(Game, "ui"), "firstCooldown") <= 0.0f, 100);
            Press(Keys.LeftControl);
            FramesUntil(() => !Get<UI>(Game, "ui").firstRun, 10);
        }

        public void Dispose()
        {
            Invoke(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
