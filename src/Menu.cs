/*
 * Runs the title, options, credits, pause and end-of-run score screens as a small state machine
 * keyed on the public mode field. Each frame the host calls Update, which samples Escape once for
 * edge detection and hands off to the update for the current mode. It then calls Draw, which opens
 * one sprite batch, draws the matching screen and lays a flickering vignette over every mode
 * except Game. The host and this class talk through public fields: newGame, submitScore and exit
 * are only ever set to true here, while mode, time, knight and gameSuppressPause are shared with
 * outside code. The options list slides over the main list under optionsFade, and the high-score
 * tables are fetched only once the intro timeline has finished.
 */
using System;



using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace Zombiez
{
	class Menu
	{
		/// <summary>
		/// Pairs one credits line with its color so headings and names can share a loop.
		/// </summary>
		struct Line
		{
			public string text;
			public Color color;

			public Line(string text, Color color) {
				 this.text = text; this.color  = color;
			}
		}

		/// <summary>
		/// Count is not a menu row; it is the number of rows, used for wrap-around, and the order
		/// of the members is the top-to-bottom row order on screen.
		/// </summary>
		private enum MainSelection
		{
			Play,
			Options,
			Credits,
			Quit,
			Count
		}

		private enum OptionsSelection
		{
			Graphics,
			Mist,
			Sound,
			Back,
			Count
		}

		/// <summary>
		/// The member names are drawn as the pause labels by DrawPause through ToString, so
		/// renaming a member changes the visible text.
		/// </summary>
		private enum PauseSelection
		{
			Resume,
			Quit,
			Count
		}

		/// <summary>
		/// After the UI appears, the score columns show whatever entries exist for the first 3
		/// seconds of fetchTicker, then "Fetching..." until 10 seconds, then a connection warning
		/// while a table is still not Ready.
		/// </summary>
		private const float kSilentFetchTime = 3.0f;
		private const float kDisconnectWarningTime = 10.0f;

		/// <summary>
		/// Intro timeline in seconds of mainIntroTicker; each End is its Delay plus a duration, and
		/// DrawMain maps (ticker - Delay) / (End - Delay) into 0..1, so at 2.15 the subtitle alpha
		/// is 0.15 / 0.3 = 0.5.
		/// </summary>
		private const float kMainTitleDelay = 0.5f;
		private const float kMainTitleEnd = 0.5f + 0.25f;
		private const float kMainSubtitleDelay = 2.0f;
		private const float kMainSubtitleEnd = 2.0f + 0.3f;
		private const float kMainTitleScrollDelay = 2.8f;
		private const float kMainTitleScrollEnd = 2.8f + 1.5f;
		private const float kMainImgFadeDelay = 4.3f;
		private const float kMainImgFadeEnd = 4.3f + 2.0f;
		private const float kMainOnlineWarningInDelay = 7.3f;
		private const float kMainOnlineWarningInEnd = 7.3f + 0.5f;
		private const float kMainOnlineWarningOutDelay = 15.3f;
		private const float kMainOnlineWarningOutEnd = 15.3f + 0.5f;
		private const float kMainUiDelay = 15.8f;
		private const float kMainUiEnd = 15.8f + 0.5f;

		public MenuMode mode = MenuMode.Main;
		public string knight = "Sir Galahad";
		/// <summary>
		/// Run time in seconds, shown as m:ss.cc on the score screen and sent to RankFuture in
		/// milliseconds.
		/// </summary>
		public float time = 0.0f;
		public bool newGame = false;
		public bool submitScore = false;
		public bool exit = false;

		private SpriteBatch spriteBatch;

		/// <summary>
		/// Seconds since construction; feeds the sine that shakes the cursor sideways.
		/// </summary>
		private float cursorWiggle = 0.0f;

		private HighScores weeklyScores = new HighScores();
		private HighScores allTimeScores = new HighScores();
		/// <summary>
		/// Starts counting only after the intro ends, because UpdateMain returns early until then.
		/// </summary>
		private float fetchTicker = 0.0f;

		private bool escapePressed = false;
		/// <summary>
		/// Starts true so an Escape already held when the menu is built must be released before it
		/// counts as a press.
		/// </summary>
		private bool oldEscapeDown = true;

		/// <summary>
		/// These held-state flags start true for the same reason: input still down from before must
		/// be released before it can trigger anything. mainPressed is shared by the Main and
		/// Credits screens.
		/// </summary>
		private bool mainAny = true;
		private float mainIntroTicker = 0.0f;
		private bool mainTitleSoundPlayed = false;
		private bool mainSongPlayed = false;
		private MainSelection mainSelection = MainSelection.Play;
		private bool mainDown = true;
		private bool mainUp = true;
		private bool mainPressed = true;

		private OptionsSelection optionsSelection = OptionsSelection.Back;
		/// <summary>
		/// 0 means the main list is in place and 1 the options list; navigation and selection only
		/// work at either end, not mid-slide.
		/// </summary>
		private float optionsFade = 0.0f;
		/// <summary>
		/// Set to +4 or -4, so a full slide between the lists takes 0.25 seconds.
		/// </summary>
		private float optionsFadeVel = 0.0f;
		private Options options;

		/// <summary>
		/// Shared by the Credits and Score screens and reset to 0 when leaving them; upFade is
		/// fadeTicker / 2 clamped, a two-second fade-in.
		/// </summary>
		private float fadeTicker = 0.0f;
		private float upFade = 0.0f;
		/// <summary>
		/// When set, the next Game-mode update ignores Escape; UpdateGame clears it every frame, so
		/// it must be set again for each frame that should not pause.
		/// </summary>
		public bool gameSuppressPause = false;

		private PauseSelection pauseSelection = PauseSelection.Resume;
		private bool pauseDown = true;
		private bool pauseUp = true;
		/// <summary>
		/// Null until the first Score-mode update creates it, and set back to null when the name is
		/// confirmed so the next run gets a fresh request.
		/// </summary>
		private RankFuture scoreRankFuture = null;
		private float scoreRankOpacity = 0.0f;

		/// <summary>
		/// Used only to vary the vignette alpha each frame.
		/// </summary>
		private System.Random random = new System.Random();

		private Texture2D white;
		private Texture2D cursor;
		private SpriteFont font;
		private SpriteFont smallFont;

		private Texture2D title;
		private Texture2D vignette;
		private Texture2D forest;
		private Texture2D finish;

		private TextInput nameInput;
		/// <summary>
		/// Reads and writes the text-entry buffer directly; the constructor caps it at 11
		/// characters.
		/// </summary>
		public string name { get { return nameInput.name; } set { nameInput.name = value; } }

		public bool play { get { return (MenuMode.Game == mode || MenuMode.Pause == mode); } }
		public bool paused { get { return (MenuMode.Pause == mode); } }


		/// <summary>
		/// Keeps references to the given textures, fonts and options and creates its own
		/// SpriteBatch on the device. The options object is changed in place by the options screen
		/// and saved from here.
		/// </summary>
		public Menu(GraphicsDevice device, Options options,
					Texture2D white, Texture2D cursor, SpriteFont font, SpriteFont smallFont,
					Texture2D title, Texture2D vignette,
					Texture2D forest, Texture2D finish)
		{
			this.options = options;

			nameInput = new TextInput();
			nameInput.maxLength = 11;

			spriteBatch = new SpriteBatch(device);

			this.white = white;
			this.cursor = cursor;
			this.font = font;
			this.smallFont = smallFont;
			this.title = title;
			this.vignette = vignette;
			this.forest = forest;
			this.finish = finish;
		}

		/// <summary>
		/// Escape is resolved before handing off, so every mode sees the same escapePressed for
		/// this frame.
		/// </summary>
		public void Update(float dt, SoundBank soundBank) {
			cursorWiggle += dt;

			bool escapeDown = (Keyboard.GetState().IsKeyDown(Keys.Escape) ||
				               GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed);
			// True only on the frame the key or Back button goes from up to down; holding it gives
			// one press.
			escapePressed = oldEscapeDown ? false : escapeDown;
			oldEscapeDown = escapeDown;

			switch (mode) {
				case MenuMode.Main: { UpdateMain(dt, soundBank); } break;
				case MenuMode.Game: { UpdateGame(dt); } break;
				case MenuMode.Credits: { UpdateCredits(dt, soundBank); } break;
				case MenuMode.Pause: { UpdatePause(dt, soundBank); } break;
				case MenuMode.Score: { UpdateScore(dt); } break;
			}
		}

		public void Draw() {
			// NonPremultiplied blending makes the float alphas in the Color values below act as
			// straight transparency.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

			switch (mode) {
				case MenuMode.Main: { DrawMain(); } break;
				case MenuMode.Game: { DrawGame(); } break;
				case MenuMode.Credits: { DrawCredits(); } break;
				case MenuMode.Pause: { DrawPause(); } break;
				case MenuMode.Score: { DrawScore(); } break;
			}

			// The vignette alpha is redrawn at random from 128 to 159 each frame (Next excludes
			// its upper bound), which gives the flicker.
			if (MenuMode.Game != mode) {
				int width = spriteBatch.GraphicsDevice.Viewport.Width;
				int height = spriteBatch.GraphicsDevice.Viewport.Height;
				spriteBatch.Draw(vignette,
								 new Microsoft.Xna.Framework.Rectangle(0, 0, width, height),
								 new Color(255, 255, 255, random.Next(128, 160)));
			}

			spriteBatch.End();
		}

		/// <summary>
		/// Advances the intro, starts score fetches once the UI is visible, and handles keyboard
		/// and mouse navigation for both the main and options lists.
		/// </summary>
		private void UpdateMain(float dt, SoundBank soundBank) {
			mainIntroTicker += dt;

			KeyboardState k = Keyboard.GetState();
			// Any key or mouse button counts here; it is used only to skip ahead in the intro.
			bool any = (k.GetPressedKeys().Length > 0 ||
			       Mouse.GetState().LeftButton == ButtonState.Pressed ||
			       Mouse.GetState().MiddleButton == ButtonState.Pressed ||
			       Mouse.GetState().RightButton == ButtonState.Pressed);
			bool anyNow = (any && !mainAny);
			mainAny = any;

			// The first fresh press jumps to the end of the notice fade-in (7.8 s) so the notice
			// is fully shown; a press during the notice jumps to 16.3 s, when the UI is fully
			// shown. A press at 3 s sets the ticker to 7.8, and both sound cues below fire on that
			// same frame.
			if (anyNow) {
				if (mainIntroTicker < kMainOnlineWarningInEnd) {
					mainIntroTicker = kMainOnlineWarningInEnd;
				}
				else if (mainIntroTicker < kMainUiEnd) {
					mainIntroTicker = kMainUiEnd;
				}
			}

			// mainTitleSoundPlayed is never reset, so this cue plays once per Menu; mainSongPlayed
			// is cleared on Play, and because the ticker is not reset the song starts again on the
			// first Main update after returning.
			if (mainIntroTicker > kMainTitleDelay && !mainTitleSoundPlayed) {
				soundBank.PlayCue("knight_menu");
				mainTitleSoundPlayed = true;
			}

			if (mainIntroTicker > kMainImgFadeDelay && !mainSongPlayed) {
				soundBank.PlayCue("Ballahad");
				mainSongPlayed = true;
			}

			// Until the UI has fully faded in, no fetches start and no menu input is read.
			if (mainIntroTicker <= kMainUiEnd)
				return;

			// Fetch is called on every frame that a table is not Ready and no submission is under
			// way.
			if (!HighScores.Submitting) {
				if (!weeklyScores.Ready) {
					weeklyScores.Fetch(168);
				}
				if (!allTimeScores.Ready) {
					allTimeScores.Fetch(876000);
				}
			}

			fetchTicker += dt;

			bool downPressed = (Keyboard.GetState().IsKeyDown(Keys.Down) ||
			                    Keyboard.GetState().IsKeyDown(Keys.S));
			bool upPressed = (Keyboard.GetState().IsKeyDown(Keys.Up) ||
			                  Keyboard.GetState().IsKeyDown(Keys.W));
			bool selectPressed = (Keyboard.GetState().IsKeyDown(Keys.Enter) ||
								  Keyboard.GetState().IsKeyDown(Keys.Space) ||
								  Mouse.GetState().LeftButton == ButtonState.Pressed ||
								  Mouse.GetState().MiddleButton == ButtonState.Pressed ||
								  Mouse.GetState().RightButton == ButtonState.Pressed);
			// Edge detection: a select input must be released and pressed again to act, so holding
			// Enter does not repeat.
			bool pressedNow = (selectPressed && !mainPressed);
			mainPressed = selectPressed;

			optionsFade = MathHelper.Clamp(optionsFade + dt * optionsFadeVel, 0.0f, 1.0f);

			MainSelection oldMain = mainSelection;
			OptionsSelection oldOptions = optionsSelection;

			// Down wraps at the end; for example, Quit (3) + 1 equals Count (4), so the selection
			// becomes Play.
			if (!mainDown && downPressed) {
				if (optionsFade <= 0.0f) {
					mainSelection = ((1 + (int) mainSelection == ((int) MainSelection.Count)) ?
										(MainSelection) 0 : (MainSelection) (1 + (int) mainSelection));
				}
				if (optionsFade >= 1.0f) {
					optionsSelection = ((1 + (int) optionsSelection == ((int) OptionsSelection.Count)) ?
										(OptionsSelection) 0 : (OptionsSelection) (1 + (int) optionsSelection));
				}
			}
			// Up wraps the other way: from index 0 it goes to Count - 1.
			if (!mainUp && upPressed) {
				if (optionsFade <= 0.0f) {
					mainSelection = (((int) mainSelection == 0) ?
										(MainSelection) ((int) MainSelection.Count - 1) : (MainSelection) ((int) mainSelection - 1));
				}
				if (optionsFade >= 1.0f) {
					optionsSelection = (((int) optionsSelection == 0) ?
										(OptionsSelection) ((int) OptionsSelection.Count - 1) : (OptionsSelection) ((int) optionsSelection - 1));
				}
			}
			
			mainDown = downPressed;
			mainUp = upPressed;

			// One cue per frame in which either selection moved.
			if (mainSelection != oldMain || optionsSelection != oldOptions) {
				soundBank.PlayCue("boom");
			}

			if (optionsFade <= 0.0f) {
				// Playing marks every input as held so the key that started the game is not seen
				// as a fresh press when the menu comes back. The early return skips the other
				// branches this frame.
				if ((pressedNow && MainSelection.Play == mainSelection)) {
					mainDown = true;
					mainUp = true;
					mainPressed = true;
					mode = MenuMode.Game;
					newGame = true;
					mainSongPlayed = false;
					soundBank.PlayCue("boom");
					return;
				}
				else if ((pressedNow && MainSelection.Options == mainSelection)) {
					optionsFadeVel = 4.0f;
					soundBank.PlayCue("boom");
				}
				else if ((pressedNow && MainSelection.Credits == mainSelection)) {
					mode = MenuMode.Credits;
					soundBank.PlayCue("boom");
				}
				else if (escapePressed || (pressedNow && MainSelection.Quit == mainSelection)) {
					exit = true;
				}
			} else if (optionsFade >= 1.0f) {
				if (pressedNow && OptionsSelection.Graphics == optionsSelection) {
					options.fastAndUgly = !options.fastAndUgly;
					soundBank.PlayCue("boom");
				}
				else if (pressedNow && OptionsSelection.Mist == optionsSelection) {
					options.mist = !options.mist;
					soundBank.PlayCue("boom");
				}
				else if (pressedNow && OptionsSelection.Sound == optionsSelection) {
					options.sound = !options.sound;
					soundBank.PlayCue("boom");
				}
				else if (escapePressed || (pressedNow && OptionsSelection.Back == optionsSelection)) {
					options.Save("Options.xml");
					optionsFadeVel = -4.0f;
					soundBank.PlayCue("boom");
				}
			}
		}

		/// <summary>
		/// Escape opens the pause menu unless the host set gameSuppressPause for this frame.
		/// </summary>
		private void UpdateGame(float dt) {
			if (escapePressed && !gameSuppressPause) {
				mode = MenuMode.Pause;
			}
			gameSuppressPause = false;
		}

		/// <summary>
		/// Uses the mainPressed flag shared with the main screen, so the click that opened Credits
		/// is still held and does not close it straight away.
		/// </summary>
		private void UpdateCredits(float dt, SoundBank soundBank) {
			fadeTicker += dt;
			upFade = MathHelper.Clamp(fadeTicker / 2.0f, 0.0f, 1.0f);

			bool selectPressed = (Keyboard.GetState().IsKeyDown(Keys.Enter) ||
								  Keyboard.GetState().IsKeyDown(Keys.Space) ||
								  Mouse.GetState().LeftButton == ButtonState.Pressed ||
								  Mouse.GetState().MiddleButton == ButtonState.Pressed ||
								  Mouse.GetState().RightButton == ButtonState.Pressed);
			bool pressedNow = (selectPressed && !mainPressed);
			mainPressed = selectPressed;

			if (escapePressed || pressedNow) {
				soundBank.PlayCue("boom");
				mode = MenuMode.Main;
				// Resetting fadeTicker makes the next Credits or Score screen fade in from the
				// start.
				fadeTicker = 0.0f;
			}
		}

		/// <summary>
		/// Unlike the main screen, pressedNow here is the raw held state of the select inputs, not
		/// an edge.
		/// </summary>
		private void UpdatePause(float dt, SoundBank soundBank) {
			PauseSelection oldPause = pauseSelection;

			bool downPressed = (Keyboard.GetState().IsKeyDown(Keys.Down) ||
								Keyboard.GetState().IsKeyDown(Keys.S));
			bool upPressed = (Keyboard.GetState().IsKeyDown(Keys.Up) ||
							  Keyboard.GetState().IsKeyDown(Keys.W));
			bool pressedNow;
			bool selectPressed = (Keyboard.GetState().IsKeyDown(Keys.Enter) ||
								  Keyboard.GetState().IsKeyDown(Keys.Space) ||
								  Mouse.GetState().LeftButton == ButtonState.Pressed ||
								  Mouse.GetState().MiddleButton == ButtonState.Pressed ||
								  Mouse.GetState().RightButton == ButtonState.Pressed);
			pressedNow = selectPressed;

			if (!pauseDown && downPressed) {
				pauseSelection = ((1 + (int) pauseSelection == ((int) PauseSelection.Count)) ?
									(PauseSelection) 0 : (PauseSelection) (1 + (int) pauseSelection));
			}
			if (!pauseUp && upPressed) {
				pauseSelection = (((int) pauseSelection == 0) ?
									(PauseSelection) ((int) PauseSelection.Count - 1) : (PauseSelection) ((int) pauseSelection - 1));
			}
			
			pauseDown = downPressed;
			pauseUp = upPressed;

			if (pauseSelection != oldPause) {
				soundBank.PlayCue("boom");
			}

			// Escape always resumes, whichever row is selected.
			if (escapePressed || (pressedNow && PauseSelection.Resume == pauseSelection)) {
				mode = MenuMode.Game;
			}
			// Quitting puts the selection back on Resume for the next pause and plays two stop
			// cues. The intro ticker keeps its value, so the main UI appears at once.
			if ((pressedNow && PauseSelection.Quit == pauseSelection)) {
				pauseSelection = PauseSelection.Resume;
				mode = MenuMode.Main;
				soundBank.PlayCue("stop_cue");
				soundBank.PlayCue("silence");
			}
		}

		/// <summary>
		/// Handles name entry, asks for the run's rank, and on Enter stores the name and sends the
		/// host back to the main menu with submitScore set.
		/// </summary>
		private void UpdateScore(float dt) {
			nameInput.Update();

			fadeTicker += dt;
			upFade = MathHelper.Clamp(fadeTicker / 2.0f, 0.0f, 1.0f);

			if (null == scoreRankFuture) {
				// The rank request gets the time in whole milliseconds; 83.456 s becomes 83456.
				scoreRankFuture = new RankFuture((int) (1000 * time));
			} else if (scoreRankFuture.Ready) {
				// Once the rank is known, its text fades in at 6 per second, reaching full opacity
				// in about 0.17 s.
				scoreRankOpacity = MathHelper.Clamp(scoreRankOpacity += 6 * dt, 0.0f, 1.0f);
			}

			// An empty name is replaced by a default, saved as the player name, and submitScore is
			// raised for the host.
			if (Keyboard.GetState().IsKeyDown(Keys.Enter)) {
				if (name.Length == 0) {
					name = "Galahad";
				}
				options.playerName = name;
				options.Save("Options.xml");

				scoreRankFuture = null;
				scoreRankOpacity = 0.0f;
				submitScore = true;
				// New HighScores objects and fetchTicker = 0 make the main screen fetch both
				// tables again and restart its silent, fetching and warning timing.
				weeklyScores = new HighScores();
				allTimeScores = new HighScores();
				fetchTicker = 0.0f;
				fadeTicker = 0.0f;
				mode = MenuMode.Main;
			}
		}

		/// <summary>
		/// Draws the cursor centred on (x, y) with a black shadow offset by `shadow` pixels down
		/// and right, at the same alpha. The wiggle amplitude uses integer division: a size of 55
		/// gives 55 / 15 = 3, so the sideways offset is -3 to 3 pixels.
		/// </summary>
		private void DrawCursor(int x, int y, int size, int shadow, Color color) {
			int wiggle = (int) (size / 15 * Math.Sin(5.0f * cursorWiggle));

			// Shadow
			spriteBatch.Draw(cursor, new Microsoft.Xna.Framework.Rectangle(x + wiggle + shadow - size / 2, y + shadow - size / 2, size, size), new Color(Color.Black, color.A));
			spriteBatch.Draw(cursor, new Microsoft.Xna.Framework.Rectangle(x + wiggle - size / 2, y - size / 2, size, size), color);
		}

		private void DrawMain() {
			int width = spriteBatch.GraphicsDevice.Viewport.Width;
			int height = spriteBatch.GraphicsDevice.Viewport.Height;

			float titleIntroScale = MathHelper.Clamp((mainIntroTicker - kMainTitleDelay) / (kMainTitleEnd - kMainTitleDelay), 0.0f, 1.0f);
			float subtitleIntroAlpha = MathHelper.Clamp((mainIntroTicker - kMainSubtitleDelay) / (kMainSubtitleEnd - kMainSubtitleDelay), 0.0f, 1.0f);
			// Hermite with zero tangents gives an ease-in, ease-out curve from 0 to 1, so the
			// title and subtitle glide up by up to 270 pixels.
			float titleIntroX = MathHelper.Hermite(0.0f, 0.0f, 1.0f, 0.0f, MathHelper.Clamp((mainIntroTicker - kMainTitleScrollDelay) / (kMainTitleScrollEnd - kMainTitleScrollDelay), 0.0f, 1.0f));
			float imgIntroAlpha = MathHelper.Clamp((mainIntroTicker - kMainImgFadeDelay) / (kMainImgFadeEnd - kMainImgFadeDelay), 0.0f, 1.0f);
			// The notice alpha is the smaller of a fade-in ramp and a fade-out ramp; at 15.55 s
			// the fade-out ramp gives (15.8 - 15.55) / 0.5 = 0.5.
			float warningIntroAlpha = Math.Min(MathHelper.Clamp((mainIntroTicker - kMainOnlineWarningInDelay)/ (kMainOnlineWarningInEnd - kMainOnlineWarningInDelay), 0.0f, 1.0f), MathHelper.Clamp((kMainOnlineWarningOutEnd - mainIntroTicker) / (kMainOnlineWarningOutEnd - kMainOnlineWarningOutDelay), 0.0f, 1.0f));
			float uiAlpha = MathHelper.Clamp((mainIntroTicker - kMainUiDelay) / (kMainUiEnd - kMainUiDelay), 0.0f, 1.0f);

			// The background darkens to its final grey over the first second of the intro.
			spriteBatch.Draw(white,
							 new Microsoft.Xna.Framework.Rectangle(0, 0, width, height),
							 new Color(new Vector3(0.05f, 0.05f, 0.05f) * MathHelper.Clamp(mainIntroTicker, 0.0f, 1.0f)));

			spriteBatch.Draw(title,
							 new Microsoft.Xna.Framework.Rectangle(0, 0, width, height),
							 new Color(1.0f, 1.0f, 1.0f, imgIntroAlpha));

			string[] warning = new string[] {
												"Notice!",
												"",
												"This game records data",
												"about your play experience",
												"and computer hardware for",
												"development purposes.",
											};
			spriteBatch.Draw(white,
							 new Microsoft.Xna.Framework.Rectangle(0, 0, width, height),
							 new Color(0.0f, 0.0f, 0.0f, 0.5f * warningIntroAlpha));
			spriteBatch.Draw(white,
							 new Microsoft.Xna.Framework.Rectangle(100, 225, width - 200, height - 450),
							 new Color(0.0f, 0.0f, 0.0f, 0.5f * warningIntroAlpha));
			for (int i = 0; i < warning.Length; ++i) {
				DrawHorizontallyCenteredString(warning[i], 270.0f + i * 35.0f, 0.6f, new Color(1.0f, 1.0f, 1.0f, warningIntroAlpha), true);
			}

			Color titleColor = new Color(211, 39, 39);
			DrawHorizontallyCenteredString("Knight", 270.0f + titleIntroX * -270.0f, 0.9f, new Color(titleColor, titleIntroScale), false);
			DrawHorizontallyCenteredString("Of the Living Dead", 400.0f + titleIntroX * -270.0f, 0.34f, new Color(1.0f, 1.0f, 1.0f, subtitleIntroAlpha), false);

			Color uiColor = new Color(Color.White, uiAlpha);
			// The two lists swap places as optionsFade goes from 0 to 1: at 0 the main list sits
			// at 645 and the options list at 945, and at 0.5 both sit at 795.
			float mainY = 645.0f + 300.0f * optionsFade;
			float optionsY = 645.0f + 300.0f * (1.0f - optionsFade);
			TextFx.DrawString(spriteBatch, smallFont, "Play",      new Vector2(385.0f, mainY +  0.0f), uiColor, 0.52f);
			TextFx.DrawString(spriteBatch, smallFont, "Options",   new Vector2(385.0f, mainY + 23.0f), uiColor, 0.52f);
			TextFx.DrawString(spriteBatch, smallFont, "Credits",   new Vector2(385.0f, mainY + 46.0f), uiColor, 0.52f);
			TextFx.DrawString(spriteBatch, smallFont, "Quit",      new Vector2(385.0f, mainY + 69.0f), uiColor, 0.52f);
			int x = 350;
			// Cursor y is the list top + 14 + 23 per row; Credits (row 2) with optionsFade at 0
			// gives 645 + 14 + 46 = 705.
			int y = (int) mainY + 14 + 23 * (int) mainSelection;
			DrawCursor(x, y, 55, 1, uiColor);

			TextFx.DrawString(spriteBatch, smallFont, "Fast&Blocky: " + (options.fastAndUgly ? "On" : "Off"), new Vector2(385.0f, optionsY +  0.0f), uiColor, 0.52f);
			TextFx.DrawString(spriteBatch, smallFont, "Mist: " + (options.mist ? "On" : "Off"), new Vector2(385.0f, optionsY + 23.0f), uiColor, 0.52f);
			TextFx.DrawString(spriteBatch, smallFont, "Sound: " + (options.sound ? "On" : "Off"),  new Vector2(385.0f, optionsY + 46.0f), uiColor, 0.52f);
			TextFx.DrawString(spriteBatch, smallFont, "Back", new Vector2(385.0f, optionsY + 69.0f), uiColor, 0.52f);
			x = 350;
			y = (int) optionsY + 14 + 23 * (int) optionsSelection;
			DrawCursor(x, y, 55, 1, uiColor);

			HighScores[] scores = new HighScores[] { weeklyScores, allTimeScores };
			String[] label = new String[] { "Weekly Best", "All Time Best" };
			float[] baseX = new float[] { 20.0f, 660.0f };
			float[] textX = new float[] { 42.0f, 675.0f };
			for (int j = 0; j < 2; ++j) {
				Vector2 textPos = new Vector2(baseX[j], 260.0f);
				TextFx.DrawString(spriteBatch, smallFont, label[j], new Vector2(textX[j], textPos.Y), uiColor, 0.45f);
				textPos.Y += 35.0f;

				// Entries are drawn when the table is Ready, or silently during the first seconds
				// of the fetch, and names are cut to 7 characters to fit the column.
				if (scores[j].Ready || fetchTicker < kSilentFetchTime) {
					for (int i = 0; i < scores[j].ScoreCount; ++i) {
						string name = scores[j].Scores[i].name;
						name = (name.Length > 7 ? name.Substring(0, 7) : name);
						float time = scores[j].Scores[i].time;
						// 83.456 s is shown as 1:23.45; the hundredths come from 100 * 0.456 =
						// 45.6, which truncates to 45.
						string minsec = string.Format("{0}:{1:00}.{2:00}",
													  (int) (time / 60.0f),
													  (int) (time % 60.0f),
													  (int) (100.0f * (time - (int) time)));
						TextFx.DrawString(spriteBatch, smallFont, name, textPos, uiColor, 0.45f);
						TextFx.DrawString(spriteBatch, smallFont, minsec, textPos + new Vector2(120.0f, 0.0f), uiColor, 0.45f);
						textPos.Y += 25.0f;
					}
				} else if (fetchTicker < kDisconnectWarningTime) {
					TextFx.DrawString(spriteBatch, smallFont, "Fetching...", textPos + new Vector2(18.0f, 0.0f), uiColor, 0.45f);
				} else {
					string[] disconnected = new string[] { "      Warning!", "       Cannot", "      connect", "      to score", "         server.", "   Scores may", "not be posted." };
					for (int i = 0; i < disconnected.Length; ++i) {
						TextFx.DrawString(spriteBatch, smallFont, disconnected[i], textPos + new Vector2(0.0f, i * 25.0f), uiColor, 0.45f);
					}
				}
			}
		}

		private void DrawGame() {
		}

		/// <summary>
		/// A heading block centred across the full width, then two columns, each centred within its
		/// own half of the viewport.
		/// </summary>
		private void DrawCredits() {
			int width = spriteBatch.GraphicsDevice.Viewport.Width;
			int height = spriteBatch.GraphicsDevice.Viewport.Height;

			spriteBatch.Draw(white,
							 new Microsoft.Xna.Framework.Rectangle(0, 0, width, height),
							 new Color(new Vector3(0.05f, 0.05f, 0.05f) * MathHelper.Clamp(fadeTicker, 0.0f, 1.0f)));
			spriteBatch.Draw(forest,
							 new Rectangle(0, 0, width, height),
							 new Color(new Vector4(0.2f, 0.2f, 0.2f, upFade)));

			DrawHorizontallyCenteredString("Credits", 40.0f, 0.45f, Color.White, false);

			float yPos = 160;

			Color color1 = Color.White;
			Color color2 = new Color(211, 39, 39);
			Line[] line0 = new Line[] { new Line("Hollow Oak Games", color2), new Line("Alex Morgan", color1), new Line("Sam Taylor", color1) };
			for (int i = 0; i < line0.Length; ++i) {
				DrawHorizontallyCenteredString(line0[i].text, yPos, 0.6f, line0[i].color, true);
				yPos += 30;
			}

			// Adds an extra blank row between the top block and the columns.
			yPos += 30;

			Line[] line1 = new Line[] { new Line("Playtesters", color2),
										new Line("Chris Parker", color1), new Line("Dana Reed", color1), new Line("Jordan Blake", color1), new Line("Casey Quinn", color1),
										new Line("Morgan Ellis", color1), new Line("Riley Hayes", color1), new Line("Taylor Brooks", color1),
										new Line("Jamie Cole", color1), new Line("Avery Lane", color1), new Line("Drew Foster", color1), new Line("Robin Shaw", color1) };
			for (int i = 0; i < line1.Length; ++i) {
				// A viewport width of half with an x offset of 0 centres these lines in the left
				// half.
				DrawHorizontallyCenteredString(line1[i].text, yPos + i * 30.0f, 0.6f, width / 2, 0, line1[i].color, true);
			}

			Line[] line2 = new Line[] { new Line("Photo Credits", color2),
										new Line("nightowl42", color1), new Line("mossyrock", color1), new Line("paleLantern", color1),
										new Line("Sound Credits", color2),
										new Line("Bellwether", color1), new Line("QRS", color1), new Line("", color1),
										new Line("Very Special Thanks To", color2),
										new Line("10tons Entertainment", color1), new Line("George Lucas", color1) };
			for (int i = 0; i < line2.Length; ++i) {
				// The same half-width with an x offset of half the width centres these lines in
				// the right half.
				DrawHorizontallyCenteredString(line2[i].text, yPos + i * 30.0f, 0.6f, width / 2, width / 2, line2[i].color, true);
			}

			DrawHorizontallyCenteredString("Back", 691.0f, 0.55f, Color.White, true);

			DrawCursor(350, 705, 55, 1, Color.White);

			// A dark overlay drawn last fades from opaque to clear over the first second, so the
			// screen fades in.
			spriteBatch.Draw(white,
							 new Microsoft.Xna.Framework.Rectangle(0, 0, width, height),
							 new Color(new Vector4(0.05f, 0.05f, 0.05f, MathHelper.Clamp(1.0f - fadeTicker, 0.0f, 1.0f))));
		}

		/// <summary>
		/// The oversized rectangle covers the whole viewport, whatever its size, with a
		/// half-transparent black wash over the game behind it.
		/// </summary>
		private void DrawPause() {
			spriteBatch.Draw(white,
							 new Microsoft.Xna.Framework.Rectangle(-1000, -1000, 10000, 10000),
							 new Color(0, 0, 0, 128));

			DrawHorizontallyCenteredString("Paused", 280.0f, 0.9f, Color.White, true);

			float x = 350.0f;
			float y = 360.0f;
			for (int i = 0; i < (int) PauseSelection.Count; ++i) {
				if ((int) pauseSelection == i) {
					// The cursor sits 52 pixels left of the label and 25 pixels below its top.
					DrawCursor((int) x - 52, (int) y + 25, 70, 1, Color.White);
				}
				string text = ((PauseSelection) i).ToString();
				TextFx.DrawString(spriteBatch, smallFont, text, new Microsoft.Xna.Framework.Vector2(x, y), Color.White, 0.9f);
				y += 50;
			}
		}

		/// <summary>
		/// Shows the knight's title, the run time, the rank once known and the name being typed,
		/// fading in like the credits.
		/// </summary>
		private void DrawScore() {
			int width = spriteBatch.GraphicsDevice.Viewport.Width;
			int height = spriteBatch.GraphicsDevice.Viewport.Height;

			spriteBatch.Draw(white,
							 new Microsoft.Xna.Framework.Rectangle(0, 0, width, height),
							 new Color(new Vector3(0.05f, 0.05f, 0.05f) * MathHelper.Clamp(fadeTicker, 0.0f, 1.0f)));

			spriteBatch.Draw(finish,
							 new Microsoft.Xna.Framework.Rectangle(0, 0, width, height),
							 new Color(1.0f, 1.0f, 1.0f, upFade));

			Color barColor = new Color(211, 39, 39);

			string[] line = new string[] { "Sanctified this", "unholy land", "in" };

			string minsec = string.Format("{0}:{1:00}.{2:00}",
										  (int) (time / 60.0f),
										  (int) (time % 60.0f),
										  (int) (100.0f * (time - (int) time)));

			DrawHorizontallyCenteredString(knight, 15.0f, 0.425f, barColor, false);
			for (int i = 0; i < line.Length; ++i) {
				DrawHorizontallyCenteredString(line[i], 86.0f + i * 56.0f, 0.35f, Color.White, false);
			}
			DrawHorizontallyCenteredString(minsec, 260.0f, 0.6f, barColor, false);
			// Opacity rises above zero only after the rank future is Ready, so Rank is read only
			// once it exists.
			if (scoreRankOpacity > 0.0f) {
				DrawHorizontallyCenteredString("Rank", 385.0f, 0.35f, new Color(Color.White, scoreRankOpacity), false);
				DrawHorizontallyCenteredString(scoreRankFuture.Rank.ToString(), 440.0f, 0.6f, new Color(barColor, scoreRankOpacity), false);
			}
			DrawHorizontallyCenteredString("Name", 570.0f, 0.35f, Color.White, false);

			spriteBatch.Draw(white,
							 new Microsoft.Xna.Framework.Rectangle(70, 635, width - 140, 80),
							 new Color(0, 0, 0, 127));
			DrawHorizontallyCenteredString(nameInput.name, 635.0f, 0.435f, barColor, false);
			DrawHorizontallyCenteredString("Visit www.scoreboard.example for more stats", 730.0f, 0.445f, barColor, true);

			// A final dark overlay fades away over the first second, as on the credits screen.
			spriteBatch.Draw(white,
							 new Microsoft.Xna.Framework.Rectangle(0, 0, width, height),
							 new Color(new Vector4(0.05f, 0.05f, 0.05f, MathHelper.Clamp(1.0f - fadeTicker, 0.0f, 1.0f))));
		}

		/// <summary>
		/// Centres text across the whole viewport using the small or the large font scaled by
		/// `scale`; a string wider than the viewport gets a negative x.
		/// </summary>
		private void DrawHorizontallyCenteredString(string str, float y, float scale, Color color, bool small) {
			int width = spriteBatch.GraphicsDevice.Viewport.Width;
			int height = spriteBatch.GraphicsDevice.Viewport.Height;

			if (small) {
				Vector2 textSize = smallFont.MeasureString(str);
				textSize *= scale;
				Vector2 textPos = new Vector2(0.5f * (width - textSize.X), y);
				TextFx.DrawString(spriteBatch, smallFont, str, textPos, color, scale);
			}
			else {
				Vector2 textSize = font.MeasureString(str);
				textSize *= scale;
				Vector2 textPos = new Vector2(0.5f * (width - textSize.X), y);
				TextFx.DrawString(spriteBatch, font, str, textPos, color, scale);
			}
		}

		/// <summary>
		/// Centres text within a band `width` pixels wide that starts at xPos, so callers can
		/// centre inside part of the screen.
		/// </summary>
		private void DrawHorizontallyCenteredString(string str, float y, float scale, int width, int xPos, Color color, bool small) {
			if (small) {
				Vector2 textSize = smallFont.MeasureString(str);
				textSize *= scale;
				Vector2 textPos = new Vector2(0.5f * (width - textSize.X) + xPos, y);
				TextFx.DrawString(spriteBatch, smallFont, str, textPos, color, scale);
			}
			else {
				Vector2 textSize = font.MeasureString(str);
				textSize *= scale;
				Vector2 textPos = new Vector2(0.5f * (width - textSize.X) + xPos, y);
				TextFx.DrawString(spriteBatch, font, str, textPos, color, scale);
			}
		}
	}
}
