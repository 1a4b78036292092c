/*
 * Draws the game's heads-up display and level-up menu, and turns mouse, keyboard and wheel input
 * into card and stat actions for a knight. Each frame the caller runs one of the two Update
 * overloads: the one taking a zombie array is for normal play, and the shorter one is for the
 * level-up menu. It then calls the matching Draw or DrawLevelMenu. Both Update overloads call
 * refreshKnight, which copies the knight's stats into fields that the draw code reads, and deals a
 * new card into the hand when card power reaches 100. The hand (handList), the menu buttons
 * (buttonList) and the flags firstRun, knightDead and leveling are shared by all of these paths.
 * Initialize must run before the first Update. The caller must also set screenWidth, screenMin,
 * cardList, zombieList, white and the fonts, because the first in-game Update builds the layout
 * from them and the draw code uses them.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Zombiez
{
    /// <summary>
    /// Screen layout is computed once from screenWidth and screenMin, so changing either after the
    /// first in-game Update has no effect until init is cleared again by Initialize.
    /// </summary>
    class UI
    {
        /// <summary>
        /// Tooltip text for the level menu: set by the hover code in the menu Update and read only
        /// by DrawLevelMenu.
        /// </summary>
        private string message = "";
        /// <summary>
        /// Background tint for a skill tooltip: each channel is a quarter of the hovered button's
        /// frame colour, and the alpha is replaced when drawn.
        /// </summary>
        private Color hoverColor = Color.White;
        /// <summary>
        /// white, font and bigFont start null and are not loaded here, so the owner must assign
        /// them before any Draw call, since every fill and string goes through them.
        /// </summary>
        public UI(GraphicsDevice device, ContentList contentList)
        {
            white = null;
            font = null;
            bigFont = null;
            random = new Random();
            // Reused buffer for the clock text: UpdateTimeString clears and refills it each frame
            // instead of building a new string; the eight characters it writes fit in the initial
            // capacity.
            this.timeString = new StringBuilder(16);
            this.contentList = contentList;
            // Slots 0 to 14 receive skill buttons and slots 55 to 63 receive the menu's stat and
            // Done buttons; the slots between stay null and every loop over the array skips them.
            buttonList = new Button[kMaxButtons];
            // Only the first maxHandSize slots are filled with cards, so maxHandSize must stay at
            // or below this length of 8 or the selection code indexes past the end.
            handList = new Button[kMaxCards];
            spriteBatch = new SpriteBatch(device);
            // Separate renderer used only to draw the cursor; Draw and DrawLevelMenu copy the
            // world renderer's bounds into it every frame before drawing, so its own construction
            // sizes only matter until then.
            mouseGraphics = new ZGraphics(device, 1024, 1536);
            simpleFx = contentList.simple;
        }
        /// <summary>
        /// Picks the knight's identity and arms the one-time layout build; run it before the first
        /// Update, and again to rebuild the hand and buttons for a new run.
        /// </summary>
        public void Initialize()
        {
            // Next(0, 100) returns 0 to 99, so only a roll of 0 (1 in 100) gives the second name
            // and portrait; every other roll gives the first.
            int randGal = random.Next(0, 100);
            if (randGal != 0)
            {
                name = "Sir Galahad";
                portrait = contentList.galahad;
            }
            else
            {
                name = "Sir Ulrich";
                portrait = contentList.german;
            }
            // Clearing init makes the next in-game Update recompute the layout, rebuild the hand
            // and the skill buttons, and restart the tutorial.
            knightDead = false;
            init = false;
        }
        /// <summary>
        /// Gameplay-frame input handling. It needs the previous frame's input states, so it must be
        /// called once per frame; skipping frames would make a held key look like a new press.
        /// </summary>
        public void Update(float dt, Knight k, SoundBank soundBank, Zombie[] zombieList, RunStats runStats, Input input, bool disableLevelMenu)
        {
            // Previous states are copied before the new ones are read, so every "down now, up
            // before" test below fires only on the frame a key or button is first pressed.
            keyStatePrevious = keyStateCurrent;
            mouseStatePrevious = mouseStateCurrent;

            mouseStateCurrent = Mouse.GetState();
            keyStateCurrent = Keyboard.GetState();

            // The displayed name is pushed into the run statistics every frame, so the stats
            // always carry the name chosen by Initialize.
            runStats.knightName = name;

            // Runs before the init block so that maxHandSize already holds the knight's HandSize
            // when the empty hand is built below.
            refreshKnight(k, dt, input);
            // One-time setup after Initialize: it sets the tutorial flags, derives every HUD and
            // menu position from screenWidth, builds the skill and menu buttons, and deals the
            // starting card.
            if (!init)
            {
                // The tutorial starts visible, and refreshKnight will not let input dismiss it
                // until this half-second cooldown has run down.
                firstRun = true;
                firstCooldown = .5f;
                //sets up menu and hud dims
                this.portraitDim = screenWidth / 4;
                // Everything scales from portraitDim, a quarter of screenWidth; with screenWidth
                // 400 this gives portraitDim 100, levelDim 33 and skillDim 50 under integer
                // division.
                this.levelDim = this.portraitDim / 3;

                // Continuing the 400 example: portraitMin becomes (13, 0) since 2*33/5 is 13, and
                // levelMin becomes (0, 81) since 100 - 3*33/5 is 100 - 19, so the level badge
                // overlaps the portrait's lower left.
                this.portraitMin = new Point(2 * this.levelDim / 5, 0);
                this.levelMin = new Point(0, this.portraitDim - 3 * this.levelDim / 5);

                this.skillDim = this.portraitDim / 2;
                this.prayMin = new Point(0, this.levelMin.Y + 12 * this.skillDim / 5);
                this.dunkMin = new Point(0, this.prayMin.Y + 6 * this.skillDim / 5);
                this.shotMin = new Point(0, this.dunkMin.Y + 6 * this.skillDim / 5);
                this.swordMin = new Point(0, this.shotMin.Y + 6 * this.skillDim / 5);
                this.passiveMin = new Point(0, this.swordMin.Y + 6 * this.skillDim / 5);

                this.nameMin = new Point(this.portraitMin.X + this.portraitDim, 0);
                // The name and health bar stretch to 1.25 screen widths from the left edge; with
                // screenWidth 400 and nameMin.X 113 the width is 500 - 113 = 387.
                this.nameWidth = (int)(screenWidth * 1.25) - this.nameMin.X;
                this.nameHeight = 2 * this.portraitDim / 5;

                this.healthMin = new Point(this.nameMin.X, this.nameMin.Y + this.nameHeight);
                this.healthHeight = this.portraitDim / 4;

                this.xpMin = new Point(this.healthMin.X, this.healthMin.Y + this.healthHeight);
                this.xpHeight = this.healthHeight / 2;

                // These points are first computed relative to the layout origin; the block below
                // then shifts them by screenMin in one pass.
                this.powerMin = new Point((int)(screenWidth * 1.4), this.portraitMin.Y);
                this.cardMin = new Point((int)(screenWidth * 2.05), this.portraitMin.Y + this.healthHeight * 2);

                this.levelUpMin = new Point((int)(screenWidth * 1.6), 0);
                this.levelUpWidth = (int)(screenWidth * .75);
                this.levelUpHeight = 2 * this.portraitDim / 5;

                // Each point is offset by screenMin exactly once here. The leveling-menu points
                // below are built from nameMin and portraitMin after this shift, so they must not
                // be shifted again.
                this.portraitMin += screenMin;
                this.levelMin += screenMin;
                this.prayMin += screenMin;
                this.dunkMin += screenMin;
                this.shotMin += screenMin;
                this.swordMin += screenMin;
                this.passiveMin += screenMin;
                this.nameMin += screenMin;
                this.levelUpMin += screenMin;
                this.powerMin += screenMin;
                this.cardMin += screenMin;
                this.healthMin += screenMin;
                this.xpMin += screenMin;

                // The level menu panel is nearly square: with screenWidth 400, levelingDim is 688
                // and levelingHeight is 688 - 22 = 666.
                this.levelingDim = (int)(this.screenWidth * 1.72f);
				this.levelingHeight = levelingDim - this.screenWidth / 18;
                this.topRightBoxWidth = this.portraitDim * 2;
                // Anchor of the level menu; the stat boxes, the plus buttons and the Done bar are
                // all placed relative to it, so moving it moves the whole menu.
                this.topRightBox = new Point((int)(this.nameMin.X + screenWidth * .025f), (int)(this.portraitMin.Y + screenWidth * .215f));
                this.pointBoxWidth = this.topRightBoxWidth / 2;
                this.statBoxDim = this.topRightBoxWidth / 3;
                this.statBoxWidth = this.statBoxDim * 2;
                this.statNameWidth = this.topRightBoxWidth;
                this.statNameHeight = this.portraitDim / 3;
                // Column holding the "+" buttons, just right of the stat value boxes; its Y is not
                // used, since each plus button takes its Y from its stat box.
                this.upgradeStatBox = new Point(this.topRightBox.X + this.statBoxWidth, this.topRightBox.Y + this.portraitDim * 2 + this.screenWidth / 9);

                // Stats are stacked four statNameHeight units apart, which leaves room for each
                // name strip drawn one statNameHeight above its value box.
                this.strengthBox = new Point(this.topRightBox.X, this.topRightBox.Y + this.portraitDim + 3 * this.statNameHeight);
                this.charismaBox = new Point(this.topRightBox.X, this.strengthBox.Y + 4 * this.statNameHeight);
                this.luckBox = new Point(this.topRightBox.X, this.charismaBox.Y + 4 * this.statNameHeight);
                this.devotionBox = new Point(this.topRightBox.X, this.luckBox.Y + 4 * this.statNameHeight);

                // Each three-skill group shares a single rectangle, so its three buttons sit on
                // top of one another; only the level-1 button of each group is drawn or
                // hover-tested.
                this.skillOneOneBox = new Point(this.nameMin.X + (int)(this.portraitDim * 2.9), this.topRightBox.Y + this.portraitDim * 2);
                this.skillOneTwoBox = new Point(this.skillOneOneBox.X + this.portraitDim * 2, this.topRightBox.Y + this.portraitDim * 2);
                this.skillTwoOneBox = new Point(this.nameMin.X + (int)(this.portraitDim * 2.9), this.skillOneOneBox.Y + (int)(this.portraitDim * 1.5));
                this.skillTwoTwoBox = new Point(this.skillTwoOneBox.X + this.portraitDim * 2, this.skillOneTwoBox.Y + (int)(this.portraitDim * 1.5));
                this.skillThreeOneBox = new Point(this.nameMin.X + (int)(this.portraitDim * 3.9), this.skillTwoOneBox.Y + (int)(this.portraitDim * 1.5));

                // Template for an empty hand slot: a square 1.25 portraitDim wide at cardMin with
                // no image. A null buttonImage is what the rest of the class treats as "no card
                // here".
                this.emptyCard = new Button(new Rectangle(this.cardMin.X, this.cardMin.Y, (int)(this.portraitDim * 1.25), (int)(this.portraitDim * 1.25)), ButtonActionState.kCard, null, "", "", Color.Black, 0, 0, 0);

                // Only slots below maxHandSize get an empty card; later slots stay null and are
                // skipped when drawing and by the number-key selection.
                for (int i = 0; i < this.maxHandSize; i++)
                    this.handList[i] = new Button(this.emptyCard.Rectangle, ButtonActionState.kCard, null, "", "", Color.Black, 0, 0, 0);

                // initCrusader receives the content list and runs before SkillArray is read below,
                // so for that class the skill buttons are built from whatever it sets up.
                KnightClass kClass = k.KnightClass;

                if (kClass == KnightClass.Crusader)
                    k.initCrusader(this.contentList);

                // Five groups of three buttons are copied from SkillArray entries 0 to 14, with i1
                // stepping by 3 between groups. The groups differ in their shared rectangle and in
                // the trailing arguments passed to the Button constructor.
                int i1 = 0;
                for (int i = 0; i < 3; i++)
                {
                    this.buttonList[i + i1] = new Button(new Rectangle(this.skillOneTwoBox.X, this.skillOneTwoBox.Y,
                        (int)(this.portraitDim * 1.25f), (int)(this.portraitDim * 1.25f)), ButtonActionState.kSkill,
                    k.SkillArray[i + i1].SkillImage, k.SkillArray[i + i1].FrameColor, k.SkillArray[i + i1].Message,
                    k.SkillArray[i + i1].Name,
                    k.SkillArray[i + i1].LevelRequired, k.SkillArray[i + i1].SkillNumber,
                    k.SkillArray[i + i1].SkillLevel, k.SkillArray[i + i1].SkillCost, k.SkillArray[i + i1].Passive, false, false);
                }
                i1 += 3;
                // This group and the fourth pass the skill's Charges before Passive, so they use a
                // different Button constructor from the other three groups.
                for (int i = 0; i < 3; i++)
                {
                    this.buttonList[i + i1] = new Button(new Rectangle(this.skillTwoTwoBox.X, this.skillTwoTwoBox.Y,
                        (int)(this.portraitDim * 1.25f), (int)(this.portraitDim * 1.25f)), ButtonActionState.kSkill,
                    k.SkillArray[i + i1].SkillImage, k.SkillArray[i + i1].FrameColor, k.SkillArray[i + i1].Message,
                    k.SkillArray[i + i1].Name,
                    k.SkillArray[i + i1].LevelRequired, k.SkillArray[i + i1].SkillNumber,
                    k.SkillArray[i + i1].SkillLevel, k.SkillArray[i + i1].SkillCost, k.SkillArray[i + i1].Charges, k.SkillArray[i + i1].Passive, false);
                }
                i1 += 3;
                for (int i = 0; i < 3; i++)
                {
                    this.buttonList[i + i1] = new Button(new Rectangle(this.skillOneOneBox.X, this.skillOneOneBox.Y,
                        (int)(this.portraitDim * 1.25f), (int)(this.portraitDim * 1.25f)), ButtonActionState.kSkill,
                    k.SkillArray[i + i1].SkillImage, k.SkillArray[i + i1].FrameColor, k.SkillArray[i + i1].Message,
                    k.SkillArray[i + i1].Name,
                    k.SkillArray[i + i1].LevelRequired, k.SkillArray[i + i1].SkillNumber,
                    k.SkillArray[i + i1].SkillLevel, k.SkillArray[i + i1].SkillCost, k.SkillArray[i + i1].Passive, false, false);
                }
                i1 += 3;
                for (int i = 0; i < 3; i++)
                {
                    this.buttonList[i + i1] = new Button(new Rectangle(this.skillTwoOneBox.X, this.skillTwoOneBox.Y,
                        (int)(this.portraitDim * 1.25f), (int)(this.portraitDim * 1.25f)), ButtonActionState.kSkill,
                    k.SkillArray[i + i1].SkillImage, k.SkillArray[i + i1].FrameColor, k.SkillArray[i + i1].Message,
                    k.SkillArray[i + i1].Name,
                    k.SkillArray[i + i1].LevelRequired, k.SkillArray[i + i1].SkillNumber,
                    k.SkillArray[i + i1].SkillLevel, k.SkillArray[i + i1].SkillCost, k.SkillArray[i + i1].Charges, k.SkillArray[i + i1].Passive, false);
                }
                i1 += 3;
                for (int i = 0; i < 3; i++)
                {
                    this.buttonList[i + i1] = new Button(new Rectangle(this.skillThreeOneBox.X, this.skillThreeOneBox.Y,
                        (int)(this.portraitDim * 1.25f), (int)(this.portraitDim * 1.25f)), ButtonActionState.kSkill,
                    k.SkillArray[i + i1].SkillImage, k.SkillArray[i + i1].FrameColor, k.SkillArray[i + i1].Message,
                    k.SkillArray[i + i1].Name,
                    k.SkillArray[i + i1].LevelRequired, k.SkillArray[i + i1].SkillNumber,
                    k.SkillArray[i + i1].SkillLevel, k.SkillArray[i + i1].SkillCost, k.SkillArray[i + i1].Passive, true, false);
                }
                i1 += 3;

                // i1 ends at 15, so all fifteen skill buttons are added to cardList, which becomes
                // the pool that new cards are drawn from.
                for (int i = 0; i < i1; i++)
                {
                    this.cardList.addCard(this.buttonList[i]);
                }
                // The Done button's rectangle matches the "DONE" label that DrawLevelMenu draws,
                // so a click on the label closes the menu.
                buttonList[55] = new Button(new Rectangle(this.topRightBox.X, (this.topRightBox.Y + this.levelingDim) - 7, this.levelingDim, this.levelingDim / 9), ButtonActionState.kDone, "");
                // The four "+" buttons sit in the upgrade column, each level with its stat's value
                // box, matching the plus labels drawn in DrawLevelMenu.
                buttonList[56] = new Button(new Rectangle(this.upgradeStatBox.X, this.strengthBox.Y, this.statBoxDim, this.statBoxDim), ButtonActionState.kAddStrength, "");
                buttonList[57] = new Button(new Rectangle(this.upgradeStatBox.X, this.charismaBox.Y, this.statBoxDim, this.statBoxDim), ButtonActionState.kAddCharisma, "");
                buttonList[58] = new Button(new Rectangle(this.upgradeStatBox.X, this.luckBox.Y, this.statBoxDim, this.statBoxDim), ButtonActionState.kAddLuck, "");
                buttonList[59] = new Button(new Rectangle(this.upgradeStatBox.X, this.devotionBox.Y, this.statBoxDim, this.statBoxDim), ButtonActionState.kAddDevotion, "");
                // Buttons 60 to 63 cover each stat's name strip and value box together; they only
                // drive hover tooltips and do nothing when clicked.
                buttonList[60] = new Button(new Rectangle(this.strengthBox.X, this.strengthBox.Y - this.statNameHeight, this.statNameWidth, this.statNameHeight + this.statBoxDim), ButtonActionState.kStatStrength, "");
                buttonList[61] = new Button(new Rectangle(this.charismaBox.X, this.charismaBox.Y - this.statNameHeight, this.statNameWidth, this.statNameHeight + this.statBoxDim), ButtonActionState.kStatCharisma, "");
                buttonList[62] = new Button(new Rectangle(this.luckBox.X, this.luckBox.Y - this.statNameHeight, this.statNameWidth, this.statNameHeight + this.statBoxDim), ButtonActionState.kStatLuck, "");
                buttonList[63] = new Button(new Rectangle(this.devotionBox.X, this.devotionBox.Y - this.statNameHeight, this.statNameWidth, this.statNameHeight + this.statBoxDim), ButtonActionState.kStatDevotion, "");

                // The starting hand is a new Button copied from pool card 9, so using up its
                // charges never changes the pool entry.
                Button tempCard = cardList.getCard(9);

                this.handList[0] = new Button(tempCard.Rectangle, ButtonActionState.kCard, tempCard.buttonImage, tempCard.message, tempCard.name, tempCard.FrameColor,
                    tempCard.skillNumber, tempCard.skillLevel, tempCard.charges);
                // Slot 0 starts selected and cardSelected matches it; the selection code assumes
                // exactly one slot has selected set at a time.
                this.handList[0].selected = true;

                cardSelected = 0;

                this.init = true;
            }

            // The mouse position stays in world coordinates here, because it is compared with
            // zombie body positions.
            this.mouseVec = new Vector2(input.pos.X, input.pos.Y);
            // Escape skips the tutorial at once; the cooldown is made negative so refreshKnight's
            // half-second guard does not hold it open.
            if ((keyStateCurrent.IsKeyDown(Keys.Escape) && keyStatePrevious.IsKeyUp(Keys.Escape)))
            {
                this.firstRun = false;
                this.firstCooldown = -1;
            }
            // Card use, the level menu and hover checks all wait until the knight is alive and the
            // tutorial is gone.
            if (!this.knightDead && !firstRun)
            {

                // Space opens the level menu by setting leveling; the caller can block this with
                // disableLevelMenu.
                if (!disableLevelMenu && keyStateCurrent.IsKeyDown(Keys.Space) && keyStatePrevious.IsKeyUp(Keys.Space))
                {
                    soundBank.PlayCue("boom");
                    this.leveling = true;
                }

                // Right-click fires the selected card. If the selected slot holds no card, the
                // same click moves the selection to the next slot instead, wrapping from the last
                // slot back to 0.
                if (this.mouseStateCurrent.RightButton == ButtonState.Pressed && this.mouseStatePrevious.RightButton == ButtonState.Released)
                {
                    if (this.handList[cardSelected] != null && this.handList[cardSelected].buttonImage != null && this.handList[cardSelected].selected)
                    {
                        // Nothing is spent unless k.Release returns true, so a refused release
                        // keeps the card and all of its charges.
                        if (k.Release(this.handList[cardSelected].skillNumber, this.handList[cardSelected].skillLevel))
                        {
                            this.handList[cardSelected].charges -= 1;
                            // At zero charges the slot becomes a fresh empty card that stays
                            // selected, and only then is the card counted as used; e.g. a 3-charge
                            // card counts once, on its third successful release.
                            if (this.handList[cardSelected].charges <= 0)
                            {
                                this.handList[cardSelected] = new Button(this.emptyCard.Rectangle, ButtonActionState.kCard, null, "", "", Color.Black, 0, 0, 0);
                                this.handList[cardSelected].selected = true;
                                runStats.cardsUsed++;
                            }

                        }
                    }
                    else if (this.handList[maxHandSize - 1].selected)
                    {
                        // Wrapping from the last slot of the current hand back to slot 0 keeps the
                        // cursor inside the first maxHandSize slots.
                        this.handList[maxHandSize - 1].selected = false;
                        this.handList[0].selected = true;
                        this.cardSelected = 0;
                    }

                    else
                    {
                        // Steps forward by one slot. cardSelected moves together with the flags,
                        // so the index and the selected slot stay in step.
                        this.handList[cardSelected].selected = false;
                        this.handList[++this.cardSelected].selected = true;

                    }

                }

                // Scrolling the wheel down moves to the next card. The 0.2 s scrollTimer throttles
                // this to one step per fifth of a second however far the wheel turns.
                if (this.mouseStateCurrent.ScrollWheelValue < this.mouseStatePrevious.ScrollWheelValue && this.scrollTimer <= 0)
                {
                    this.scrollTimer = .2f;
                    if (this.handList[maxHandSize - 1].selected)
                    {
                        this.handList[maxHandSize - 1].selected = false;
                        this.handList[0].selected = true;
                        this.cardSelected = 0;
                    }
                    else
                    {
                        this.handList[cardSelected].selected = false;
                        this.handList[++this.cardSelected].selected = true;

                    }
                }

                // Scrolling the wheel up moves to the previous card, wrapping from slot 0 to the
                // last slot of the current hand, with the same throttle.
                if (this.mouseStateCurrent.ScrollWheelValue > this.mouseStatePrevious.ScrollWheelValue && this.scrollTimer <= 0)
                {
                    this.scrollTimer = .2f;
                    if (this.handList[0].selected)
                    {
                        this.handList[0].selected = false;
                        this.handList[maxHandSize - 1].selected = true;
                        this.cardSelected = maxHandSize - 1;
                    }
                    else
                    {
                        this.handList[cardSelected].selected = false;
                        this.handList[--this.cardSelected].selected = true;
                    }
                }

                // Q steps backward through the hand like scrolling up, but fires once per key
                // press with no throttle.
                if (keyStateCurrent.IsKeyDown(Keys.Q) && keyStatePrevious.IsKeyUp(Keys.Q))
                {
                    if (this.handList[0].selected)
                    {
                        this.handList[0].selected = false;
                        this.handList[maxHandSize - 1].selected = true;
                        this.cardSelected = maxHandSize - 1;
                    }
                    else
                    {
                        this.handList[cardSelected].selected = false;
                        this.handList[--this.cardSelected].selected = true;
                    }
                }
                // F and E both step forward, wrapping at the end of the hand like the other
                // forward moves.
                if ((keyStateCurrent.IsKeyDown(Keys.F) && keyStatePrevious.IsKeyUp(Keys.F)) ||
                        (keyStateCurrent.IsKeyDown(Keys.E) && keyStatePrevious.IsKeyUp(Keys.E)))
                {
                    if (this.handList[maxHandSize - 1].selected)
                    {
                        this.handList[maxHandSize - 1].selected = false;
                        this.handList[0].selected = true;
                        cardSelected = 0;
                    }
                    else
                    {
                        this.handList[cardSelected].selected = false;
                        this.handList[++this.cardSelected].selected = true;
                    }
                }
                // The throttle only runs down while this block runs, so it pauses during the
                // tutorial and while the knight is dead.
                this.scrollTimer -= dt;

                // Checks whether the mouse is over a zombie. The last living zombie in range wins,
                // because the loop does not stop at the first hit.
                bool mouseOnZombie = false;
                for (int i = 0; i < zombieList.Length; ++i)
                {
                    if (zombieList[i].isAlive())
                    {
                        // The hit radius adds 20 units to the zombie's own radius; e.g. with
                        // radius 15 the mouse counts as over it when it is less than 35 units from
                        // the centre.
                        float radius = 20 + zombieList[i].getRadius();
                        Vector2 diff = this.mouseVec - zombieList[i].body.pos;
                        float dist = diff.Length();
                        if (dist - radius < 0.0f)
                        {
                            this.state = HoverActionState.kZombie;
                            this.hoverZombie = zombieList[i];
                            mouseOnZombie = true;
                        }
                    }
                }

                // If the mouse is over no zombie, the hover state resets to blank so no stale
                // zombie hover is kept.
                if (!mouseOnZombie)
                {
                    this.state = HoverActionState.kBlank;
                }

                // Keys 1 to 3 pick slots 0 to 2 directly. This uses IsKeyDown without edge
                // detection, so holding the key reapplies the choice every frame; all other flags
                // are cleared first so only one slot is selected.
                if(keyStateCurrent.IsKeyDown(Keys.D1) && handList[0] != null)
                {
                    for (int i = 0; i < this.handList.Length; ++i)
                    {
                        if (this.handList[i] != null)
                        {
                            this.handList[i].selected = false;
                        }
                    }
                    this.handList[0].selected = true;
                    this.cardSelected = 0;
                }

                if (keyStateCurrent.IsKeyDown(Keys.D2) && handList[1] != null)
                {
                    for (int i = 0; i < this.handList.Length; ++i)
                    {
                        if (this.handList[i] != null)
                        {
                            this.handList[i].selected = false;
                        }
                    }
                    this.handList[1].selected = true;
                    this.cardSelected = 1;
                }

                if (keyStateCurrent.IsKeyDown(Keys.D3) && handList[2] != null)
                {
                    for (int i = 0; i < this.handList.Length; ++i)
                    {
                        if (this.handList[i] != null)
                        {
                            this.handList[i].selected = false;
                        }
                    }
                    this.handList[2].selected = true;
                    this.cardSelected = 2;
                }
            }
        }

        /// <summary>
        /// Level-menu frame: handles closing the menu, unlocking skills, clicks on the stat buttons
        /// and hover tooltips. It uses the same edge-detection fields as the gameplay Update, so
        /// only one of the two should run per frame.
        /// </summary>
        public void Update(float dt, Knight k, SoundBank soundBank,RunStats runStats,Input input)
        {
            this.mouseStatePrevious = this.mouseStateCurrent;

            // As in the other overload, the previous states are saved before the new ones are
            // read, so press tests fire once per click or key press.
            this.keyStatePrevious = this.keyStateCurrent;
            this.keyStateCurrent = Keyboard.GetState();
            this.mouseStateCurrent = Mouse.GetState();
            this.refreshKnight(k, dt, input);
            // Space or Escape closes the menu and also ends the tutorial, so a player who opens
            // the menu at once is not sent back into it.
            if ((keyStateCurrent.IsKeyDown(Keys.Space) && keyStatePrevious.IsKeyUp(Keys.Space)) || (keyStateCurrent.IsKeyDown(Keys.Escape) && keyStatePrevious.IsKeyUp(Keys.Escape)))
            {
                soundBank.PlayCue("boom");
                this.firstRun = false;
                this.firstCooldown = -1;
                this.leveling = false;
            }
            // Buttons are laid out in screen pixels, so the input position is converted through
            // the cursor renderer to compare with button rectangles.
            Vector2 mouse = this.mouseGraphics.WorldToScreen(input.pos, this.spriteBatch.GraphicsDevice.Viewport.Width, this.spriteBatch.GraphicsDevice.Viewport.Height);
            Point pos = new Point((int)mouse.X, (int)mouse.Y);
            bool mouseOnButton = false;
            for (int i = 0; i < this.buttonList.Length; i++)
            {
                if (this.buttonList[i] != null)
                {
                    // A skill above level 1 becomes usable only once the previous entry in
                    // buttonList is used, which makes each three-skill group unlock in order. This
                    // indexes i-1, so the rule depends on the earlier checks keeping it from
                    // slot 0.
                    if ((this.buttonList[i].Level) <= k.getLevel() && !this.buttonList[i].used && this.buttonList[i].skillLevel != 1 && this.buttonList[i-1].used)
                    {
                        this.buttonList[i].usable = true;
                        this.buttonList[i].hoverable = true;
                    }
                    // Level-1 skills unlock as soon as the knight reaches their required level,
                    // without waiting on any earlier button.
                    if ((this.buttonList[i].Level) <= k.getLevel() && !this.buttonList[i].used && this.buttonList[i].skillLevel == 1)
                    {
                        this.buttonList[i].usable = true;
                        this.buttonList[i].hoverable = true;
                    }



                    // A left-click acts on the frame the button goes down. Every button containing
                    // the cursor reacts, but stat and Done rectangles do not overlap.
                    if ((this.mouseStateCurrent.LeftButton == ButtonState.Pressed && this.mouseStatePrevious.LeftButton == ButtonState.Released))
                    {
                        Rectangle rect = this.buttonList[i].Rectangle;
                        if (rect.Contains(pos))
                        {
                            ButtonActionState state = this.buttonList[i].GetState();
                            switch (state)
                            {
                                case ButtonActionState.kAddStrength:
                                    {
                                        // The cap of 20 and the points check use values cached by
                                        // refreshKnight at the start of this frame, not the
                                        // knight's live values.
                                        if (this.strength < 20 && this.statPointsLeft > 0)
                                        {
                                            k.Strength += 1;
                                            k.StatPointsLeft -= 1;
                                            soundBank.PlayCue("boom");
                                            // buildHistory records each spent point as 0 for
                                            // strength, 1 for charisma, 2 for luck and 3 for
                                            // devotion, in the order they were spent.
                                            runStats.buildHistory.Push((byte)0);
                                        }
                                        break;
                                    }
                                case ButtonActionState.kAddCharisma:
                                    {
                                        if (this.charisma < 20 && this.statPointsLeft > 0)
                                        {
                                            k.Charisma += 1;
                                            k.StatPointsLeft -= 1;
                                            soundBank.PlayCue("boom");
                                            runStats.buildHistory.Push((byte)1);
                                        }
                                        break;
                                    }
                                case ButtonActionState.kAddLuck:
                                    {
                                        if (this.luck < 20 && this.statPointsLeft > 0)
                                        {
                                            k.Luck += 1;
                                            k.StatPointsLeft -= 1;
                                            soundBank.PlayCue("boom");
                                            runStats.buildHistory.Push((byte)2);
                                        }
                                        break;
                                    }
                                case ButtonActionState.kAddDevotion:
                                    {
                                        if (this.devotion < 20 && this.statPointsLeft > 0)
                                        {
                                            k.Devotion += 1;
                                            k.StatPointsLeft -= 1;
                                            soundBank.PlayCue("boom");
                                            runStats.buildHistory.Push((byte)3);
                                        }
                                        break;
                                    }
                                // Done closes the menu and sets ClickPause on the knight, together
                                // with the same sound cue that the stat buttons play.
                                case ButtonActionState.kDone:
                                    {
                                        this.leveling = false;
                                        k.ClickPause = true;
                                        soundBank.PlayCue("boom");
                                        break;
                                    }
                                default:
                                    break;
                            }
                        }
                    }




                    // Tooltips only appear over buttons whose skillLevel is 1, which matches the
                    // skill buttons that DrawLevelMenu draws.
                    if (this.buttonList[i].Rectangle.Contains(pos.X, pos.Y) && this.buttonList[i].skillLevel == 1)
                    {
                        ButtonActionState state = this.buttonList[i].GetState();
                        switch (state)
                        {
                            case ButtonActionState.kStatStrength:
                                {
                                    this.state = HoverActionState.kStat;
                                    // The displayed damage range runs from hitPower + strength*10
                                    // to hitPower*3; e.g. hitPower 20 and strength 2 show "40-60".
                                    this.message = "Increases damage and damage resistance. \n" +
                                        "Damage Per Swing: " + (hitPower + strength * 10) + "-" + (hitPower * 3) + "\n" +
                                        "Damage To You Reduced By: " + dmgResist;
                                    break;
                                }
                            case ButtonActionState.kStatCharisma:
                                {
                                    this.state = HoverActionState.kStat;
                                    this.message = "Increases natural card regeneration.\nImproves Smite, Dash and Holy Beam damage.\n" +
                                        "Card Regeneration: "+ cardRegen + " Seconds";
                                    break;
                                }
                            case ButtonActionState.kStatLuck:
                                {
                                    this.state = HoverActionState.kStat;
                                    // Luck percentages: luck 1 shows 10% uncommon and 1% rare, and
                                    // luck 5 shows 38% and 13%. Uncommon reaches the 100 cap at
                                    // luck 14, while rare is 58% at luck 20.
                                    this.message = "Raises chance of getting higher quality cards.\n" +
                                        (Math.Min(luck*7-7+10,100)).ToString() + "% Chance for Uncommon\n" +
                                        (Math.Min(luck * 3 - 3 + 1, 100)).ToString() + "% Chance for Rare";
                                    break;
                                }
                            case ButtonActionState.kStatDevotion:
                                {
                                    this.state = HoverActionState.kStat;
                                    // speed here is the percentage worked out in refreshKnight,
                                    // not the knight's raw speed value.
                                    this.message = "Quickens zombie spawn rate.\nIncreases knight run speed.\n" +
                                        this.speed.ToString() + "% Faster Run Rate";
                                    break;
                                }
                            case ButtonActionState.kSkill:
                                {
                                    this.state = HoverActionState.kSkill;
                                    this.message = this.buttonList[i].message;
                                    break;
                                }
                        }
                        // The hovered button's corner is saved so DrawLevelMenu can anchor the
                        // tooltip just below it.
                        this.hoverButton.X = this.buttonList[i].Rectangle.X;
                        this.hoverButton.Y = this.buttonList[i].Rectangle.Y;
                        // Quarter-brightness frame colour for the tooltip; e.g. a frame of (200,
                        // 100, 40) gives a background of (50, 25, 10).
                        this.hoverColor.R = (byte)(buttonList[i].FrameColor.R / 4);
                        this.hoverColor.G = (byte)(buttonList[i].FrameColor.G / 4);
                        this.hoverColor.B = (byte)(buttonList[i].FrameColor.B / 4);
                        mouseOnButton = true;
                    }
                    // This runs after every button. Once a hover is found, mouseOnButton stays
                    // true, so later buttons in the loop do not reset the state.
                    if (!mouseOnButton)
                    {
                        this.state = HoverActionState.kBlank;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the knight's values into fields once per Update, so both draw paths show a
        /// consistent snapshot. It also deals cards when power is full and runs the death and
        /// tutorial timers.
        /// </summary>
        public void refreshKnight(Knight k, float dt, Input input)
        {
            this.level = k.getLevel();
            // Fraction of the way through the current level; e.g. TotalExp 150 with PrevExpToLevel
            // 100 and ExpToLevel 200 gives 0.5 for the XP bar.
            this.xp = ((float)k.TotalExp - (float)k.PrevExpToLevel) / ((float)k.ExpToLevel - (float)k.PrevExpToLevel);
            // Health fraction used to fill the health bar and to choose its colour in
            // DrawInGameHud.
            this.health = k.getHealth() / k.getMaxHealth();
            this.xpNum = k.TotalExp;
            this.healthNum = k.getHealth();
            this.xpNextNum = k.ExpToLevel;
            this.healthMaxNum = k.getMaxHealth();
            this.knightPos = k.body.pos;
            this.enderDeployed = k.EnderDeployed;
            this.damage = k.Damage;
            this.damageCount = k.DamageCount;
            this.strength = k.Strength;
            this.charisma = k.Charisma;
            this.luck = k.Luck;
            this.devotion = k.Devotion;
            this.hitPower = k.HitPower;
            this.dmgResist = k.Resistance;
            // Percentage of speed above a base of .47; e.g. k.Speed 0.5875 gives (1.25 - 1) * 100
            // = 25, shown as "25% Faster Run Rate".
            this.speed = (int)((k.Speed / .47f - 1) * 100);
            // Regeneration times above 7 are truncated to whole seconds and shorter ones keep one
            // decimal; e.g. 8.6 shows as 8 and 3.14 as 3.1.
            this.cardRegen = k.CardRegen > 7 ? (int)k.CardRegen : (float)Math.Round(k.CardRegen, 1);
            this.statPointsLeft = k.StatPointsLeft;
            this.skillPointsLeft = k.SkillPointsLeft;
            // The hand size is re-read from the knight every frame, so a larger HandSize widens
            // the selection range at once.
            this.maxHandSize = k.HandSize;
            this.cardPower = k.CardPower;
            // Clamped for the bar, which draws cardPower/100 as its fill fraction.
            if (this.cardPower > 100)
                this.cardPower = 100;

            // When power is full a card is dealt, but only into a hand with room; a full hand
            // leaves the knight's power at 100 until a slot frees up.
            if (this.cardPower >= 100)
            {
                // Counts the cards in the hand and finds the first empty slot: freeSlot moves
                // forward only past a run of filled slots starting at 0.
                int cardCount = 0;
                int freeSlot = 0;
                for (int i = 0; i < this.handList.Length; ++i)
                {
                    if (this.handList[i] != null && this.handList[i].buttonImage != null)
                    {
                        cardCount++;
                        // e.g. slots [card, card, empty, card] give cardCount 3 and freeSlot 2,
                        // because the card in slot 3 is past freeSlot when the loop reaches it.
                        if (i <= freeSlot)
                            freeSlot++;
                    }
                }
                // The check counts every slot that holds an image, so cards are dealt until the
                // hand holds maxHandSize of them.
                if (cardCount < this.maxHandSize)
                {
                    Button newCard = null;
                    // About one deal in ten comes from getRandomBaseCard and the rest from
                    // getRandomCard; both take the knight's luck.
                    if (random.Next(0, 10) == 0)
                        newCard = this.cardList.getRandomBaseCard(this.luck);
                    else
                        newCard = this.cardList.getRandomCard(this.luck);

                    // The new card is a copy of the pool card, and it keeps the slot's selected
                    // flag, so dealing into the selected empty slot leaves the cursor on the new
                    // card.
                    bool wasSelected = this.handList[freeSlot].selected;
                    this.handList[freeSlot] = new Button(newCard.Rectangle, ButtonActionState.kCard, newCard.buttonImage, newCard.message, newCard.name, newCard.FrameColor,
                        newCard.skillNumber, newCard.skillLevel, newCard.charges);
                    this.handList[freeSlot].selected = wasSelected;
                    // Power resets only after a card is actually dealt.
                    k.CardPower = 0;
                }
            }

            // setCooldown is a one-shot trigger set by the caller: it starts a 5-second
            // resurrection countdown once and is then cleared, so the timer is not restarted every
            // frame.
            if (this.knightDead && this.setCooldown)
            {
                this.deathCooldown = 5;
                this.setCooldown = false;
            }

            // During the tutorial any key or mouse button counts as input to dismiss it, and
            // ClickPause is set on the knight every frame it shows.
            bool anyInput = false;
            if (this.firstRun)
            {
                // Key state comes from this frame's snapshot, while the mouse buttons are sampled
                // fresh from Mouse.GetState.
                anyInput = keyStateCurrent.GetPressedKeys().Length > 0 ||
                    Mouse.GetState().LeftButton == ButtonState.Pressed ||
                    Mouse.GetState().MiddleButton == ButtonState.Pressed ||
                    Mouse.GetState().RightButton == ButtonState.Pressed;
                k.ClickPause = true;
            }

            // When the countdown passes zero, knightRespawn is raised for the caller. This class
            // never clears it, so the consumer must reset it.
            if (this.knightDead && this.deathCooldown <= 0)
            {
                this.knightRespawn = true;
                this.knightDead = false;
            }

            // The tutorial closes on input only after firstCooldown has run out, i.e. at least
            // half a second after the layout was built.
            if (anyInput && this.firstRun && this.firstCooldown <= 0)
            {
                this.firstRun = false;
            }

            // Both timers run down every call and are never clamped, so they go further negative
            // while idle.
            this.firstCooldown -= dt;
            this.deathCooldown -= dt;
        }

        /// <summary>
        /// Gameplay draw: the HUD, the tutorial callouts and the death overlay in one sprite batch,
        /// then the cursor through the separate renderer.
        /// </summary>
        public void Draw(GraphicsDevice device, ZGraphics worldGraphics, Input input)
        {
            // NonPremultiplied blending makes the colours built with alpha in this class blend as
            // straight (non-premultiplied) alpha.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // The knight's screen position must be updated before the HUD is drawn, because
            // CalculateAlpha fades HUD elements by their distance from it.
            this.knightScreenPos = worldGraphics.WorldToScreen(this.knightPos, device.Viewport.Width, device.Viewport.Height);
            DrawInGameHud(device, worldGraphics, input, true);

            // The tutorial callouts are placed relative to cardMin with fixed pixel offsets; the
            // second arrow is the rotated DrawImage overload.
            if (this.firstRun)
            {
                DrawString(new Rectangle(this.cardMin.X / 2, this.cardMin.Y + 100, this.nameWidth * 2, (int)(this.nameHeight * 1.5)), new Vector2(.3f, -.09f),
                    "This is a skill card. Right-click to expend it. \nYou can get more by waiting, or killing zombies!",
                    Color.White, new Color(25, 25, 25, 0), new Color(25, 25, 25, 0), 1f);
                DrawString(new Rectangle(this.cardMin.X - 450, this.cardMin.Y + 440, this.nameWidth * 2, (int)(this.nameHeight / 1.2)), new Vector2(.3f, -.09f),
                    "This is you. Left-click to swing your sword.",
                    Color.White, new Color(25, 25, 25, 0), new Color(25, 25, 25, 0), 1f);
                DrawImage(new Rectangle(this.cardMin.X - 150, this.cardMin.Y, (int)(this.portraitDim * 1.5f), (int)(this.portraitDim * 1.5f)), contentList.arrow_icon1, Color.Transparent);
                DrawImage(new Rectangle(this.cardMin.X - 300, this.cardMin.Y + 450, (int)(this.portraitDim * 1.5f), (int)(this.portraitDim * 1.5f)), contentList.arrow_icon1, Color.Transparent, Color.White, 4.712389f);
            }

            // The death overlay shows a dark panel and a countdown rounded up; e.g. deathCooldown
            // 4.3 shows "Resurrect in 5!" and 0.2 shows 1.
            if (this.knightDead)
            {
                DrawBar(new Rectangle(this.nameMin.X - 500, this.portraitMin.Y - 500, this.levelingDim * 4, this.levelingHeight * 4), 1f,
                    new Color(25, 25, 25, 192), new Color(25, 25, 25, 192), Color.Black);
                DrawString(new Rectangle(this.portraitMin.X, 350, (int)(this.nameWidth * 2.4), (int)(this.levelUpHeight * 1.5)), new Vector2(.075f, -.09f),
                    "Resurrect in " + ((int)(this.deathCooldown + 1)).ToString() + "!",
                    Color.Yellow, new Color(0, 0, 0, 0), new Color(0, 0, 0, 0));
            }

            // The sprite batch is ended before the cursor is drawn, so the cursor renderer draws
            // on top of the HUD.
            spriteBatch.End();

            // The cursor renderer copies the world renderer's mapping every frame so the cursor
            // lines up with the current camera.
            this.mouseGraphics.worldMin = worldGraphics.worldMin;
            this.mouseGraphics.worldMax = worldGraphics.worldMax;
            this.mouseGraphics.screenMin = worldGraphics.screenMin;
            this.mouseGraphics.screenMax = worldGraphics.screenMax;
            input.Draw(this.mouseGraphics);
            this.mouseGraphics.Draw(device, this.simpleFx, null);
            this.mouseGraphics.Reset();
        }

        /// <summary>
        /// Level-menu draw: the HUD without the cursor card icon, then the stat panel, the skill
        /// buttons and any tooltip, then the cursor.
        /// </summary>
        public void DrawLevelMenu(GraphicsDevice device, ZGraphics worldGraphics, Input input)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            DrawInGameHud(device, worldGraphics, input, false);

            // A translucent panel covers the area where the menu's buttons were placed, from
            // topRightBox over levelingDim by levelingHeight.
            DrawBar(new Rectangle(this.topRightBox.X, this.topRightBox.Y, this.levelingDim, this.levelingHeight), 1f,
                new Color(25, 25, 25, 192), new Color(25, 25, 25, 192), Color.Black);
            DrawString(new Rectangle(this.topRightBox.X + 170, this.topRightBox.Y + 30, (int)(this.portraitDim * 4.5), (int)(this.portraitDim / 1.75)), new Vector2(.075f, -.09f),
                this.name + "'s Virtues", Color.White, new Color(25, 25, 25, 0), Color.Transparent);
            DrawString(new Rectangle(this.topRightBox.X + 165, this.topRightBox.Y + 100, (int)(this.portraitDim * 4.5), (int)(this.portraitDim / 2.5)), new Vector2(.075f, -.09f),
                "Skill Dossier", Color.White, new Color(25, 25, 25, 192), Color.Transparent);

            // The big-font overload draws the points-left counter in its own box at the panel's
            // top-left corner.
            DrawString(new Rectangle(this.topRightBox.X, this.topRightBox.Y, this.topRightBoxWidth, this.portraitDim), new Vector2(.075f, -.09f),
                this.statPointsLeft.ToString(), Color.White, new Color(25, 25, 25, 225), Color.Black, true);
            DrawString(new Rectangle(this.topRightBox.X, this.topRightBox.Y + this.portraitDim, this.topRightBoxWidth, this.statNameHeight), new Vector2(.075f, -.09f),
                "Points Left", Color.White, new Color(0, 0, 100, 144), Color.Black);

            // The phase advances by 0.1 per draw call, so the pulse speed depends on frame rate.
            this.sineWave += .1f;
            Color plusColor = new Color(172, 0, 0, 144);
            if (this.statPointsLeft > 0)
            {
                // While points remain the plus boxes pulse in red, with alpha never below .5; with
                // no points left they use a fixed dull red.
                plusColor = new Color(1f, 0f, 0f, (float)Math.Max(.5, Math.Sin(this.sineWave) + 1));
            }

            // Body
            DrawString(new Rectangle(this.strengthBox.X, this.strengthBox.Y, this.statBoxWidth, this.statBoxDim), new Vector2(.04f, -.09f),
                this.strength.ToString(), Color.White, new Color(25, 25, 25, 225), Color.Black, true);
            DrawString(new Rectangle(this.strengthBox.X, this.strengthBox.Y - this.statNameHeight, this.statNameWidth, this.statNameHeight), new Vector2(.075f, -.09f),
                "Body", Color.White, new Color(0, 0, 100, 144), Color.Black);
            DrawString(new Rectangle(this.upgradeStatBox.X, this.strengthBox.Y, this.statBoxDim, this.statBoxDim), new Vector2(.04f, -.09f),
                "+", Color.White, plusColor, Color.Black, true);

            // Aether
            DrawString(new Rectangle(this.charismaBox.X, this.charismaBox.Y, this.statBoxWidth, this.statBoxDim), new Vector2(.04f, -.09f),
                this.charisma.ToString(), Color.White, new Color(25, 25, 25, 225), Color.Black, true);
            DrawString(new Rectangle(this.charismaBox.X, this.charismaBox.Y - this.statNameHeight, this.statNameWidth, this.statNameHeight), new Vector2(.075f, -.09f),
                "Aether", Color.White, new Color(0, 0, 100, 144), Color.Black);
            DrawString(new Rectangle(this.upgradeStatBox.X, this.charismaBox.Y, this.statBoxDim, this.statBoxDim), new Vector2(.04f, -.09f),
                "+", Color.White, plusColor, Color.Black, true);

            // Luck
            DrawString(new Rectangle(this.luckBox.X, this.luckBox.Y, this.statBoxWidth, this.statBoxDim), new Vector2(.04f, -.09f),
                this.luck.ToString(), Color.White, new Color(25, 25, 25, 225), Color.Black, true);
            DrawString(new Rectangle(this.luckBox.X, this.luckBox.Y - this.statNameHeight, this.statNameWidth, this.statNameHeight), new Vector2(.075f, -.09f),
                "Luck", Color.White, new Color(0, 0, 100, 144), Color.Black);
            DrawString(new Rectangle(this.upgradeStatBox.X, this.luckBox.Y, this.statBoxDim, this.statBoxDim), new Vector2(.04f, -.09f),
                "+", Color.White, plusColor, Color.Black, true);

            // Devotion
            DrawString(new Rectangle(this.devotionBox.X, this.devotionBox.Y, this.statBoxWidth, this.statBoxDim), new Vector2(.04f, -.09f),
                this.devotion.ToString(), Color.White, new Color(25, 25, 25, 225), Color.Black, true);
            DrawString(new Rectangle(this.devotionBox.X, this.devotionBox.Y - this.statNameHeight, this.statNameWidth, this.statNameHeight), new Vector2(.075f, -.09f),
                "Devotion", Color.White, new Color(0, 0, 100, 144), Color.Black);
            DrawString(new Rectangle(this.upgradeStatBox.X, this.devotionBox.Y, this.statBoxDim, this.statBoxDim), new Vector2(.04f, -.09f),
                "+", Color.White, plusColor, Color.Black, true);

            DrawString(new Rectangle(this.topRightBox.X, (this.topRightBox.Y + this.levelingDim) - 7, this.levelingDim, this.levelingDim / 9), new Vector2(.075f, -.09f),
                "DONE", Color.White, new Color(25, 25, 25, 192), Color.Black);

            for (int i = 0; i < this.buttonList.Length; ++i)
            {
                // Only level-1 skill buttons are drawn; the higher levels of each group share the
                // same rectangle and are not shown.
                if (this.buttonList[i] != null && this.buttonList[i].buttonImage != null && this.buttonList[i].skillLevel == 1)
                {
                    spriteBatch.Draw(white, this.buttonList[i].Rectangle, new Color(25, 25, 25, 144));
                    DrawImage(this.buttonList[i].Rectangle, this.buttonList[i].buttonImage, this.buttonList[i].FrameColor);
                }
            }

            // The tooltip sits below the hovered button; skill tooltips use the frame-tinted
            // background and stat tooltips a fixed dark one.
            switch (this.state)
            {
                case HoverActionState.kStat:
                    DrawString(new Rectangle(this.hoverButton.X - 80, this.hoverButton.Y + 80, (int)(this.levelingDim / 1.25), this.levelingDim / 7), new Vector2(.09f, -.02f),
                        this.message, Color.White, new Color(25, 25, 25, 225), Color.Black, .85f);
                    break;
                case HoverActionState.kSkill:
                    DrawString(new Rectangle(this.hoverButton.X - 80, this.hoverButton.Y + 100, (int)(this.levelingDim / 1.25), this.levelingDim / 7), new Vector2(.09f, -.02f),
                        this.message, Color.White, new Color(this.hoverColor.R, this.hoverColor.G, this.hoverColor.B, (byte)225), Color.Black, .85f);
                    break;
            }

            spriteBatch.End();

            this.mouseGraphics.worldMin = worldGraphics.worldMin;
            this.mouseGraphics.worldMax = worldGraphics.worldMax;
            this.mouseGraphics.screenMin = worldGraphics.screenMin;
            this.mouseGraphics.screenMax = worldGraphics.screenMax;
            input.Draw(this.mouseGraphics);
            this.mouseGraphics.Draw(device, this.simpleFx, null);
            this.mouseGraphics.Reset();
        }

        /// <summary>
        /// Shared HUD drawing for both draw paths. It must be called inside an open sprite batch,
        /// after knightScreenPos is set; cursorIcon controls whether the selected card follows the
        /// cursor.
        /// </summary>
        private void DrawInGameHud(GraphicsDevice device, ZGraphics worldGraphics, Input input, bool cursorIcon)
        {
            // Only one prompt shows above the knight: the level-up prompt takes priority over the
            // gold Ender prompt, which shows only while waveCount is under 3.
            if (this.statPointsLeft > 0 && !this.knightDead)
            {
                DrawString(new Rectangle((int)this.knightScreenPos.X, (int)this.knightScreenPos.Y, (int)(this.nameWidth / 1.5f), (int)(this.levelUpHeight * .75f)), new Vector2(-4.35f, .5f),
                    "Press Space Bar To Level Up!", Color.White, new Color(0, 0, 0, 0), Color.Transparent);
            }
            else if (this.enderDeployed && this.waveCount < 3)
            {
                DrawString(new Rectangle((int)this.knightScreenPos.X, (int)this.knightScreenPos.Y, (int)(this.nameWidth / 1.5f), (int)(this.levelUpHeight * .75f)), new Vector2(-4.35f, .5f),
                    "Kill The Gold Ender Zombie!", Color.Gold, new Color(0, 0, 0, 0), Color.Transparent);
            }

            // Boss markers and health bars
            for (int i = 0; i < this.zombieList.Length; ++i)
            {
                // Boss markers use the public zombieList field, which the owner assigns; it is
                // separate from the array passed to the gameplay Update.
                if (this.zombieList[i].ZombieType == ZombieType.Ender || this.zombieList[i].ZombieType == ZombieType.Knight)
                {
                    if (this.zombieList[i].isAlive())
                    {
                        Vector2 zombieScreenPos = worldGraphics.WorldToScreen(this.zombieList[i].body.pos, device.Viewport.Width, device.Viewport.Height);
                        DrawString(new Rectangle((int)zombieScreenPos.X, (int)zombieScreenPos.Y, (int)(this.nameWidth / 1.5f), (int)(this.levelUpHeight * .75f)), new Vector2(-4.35f, .5f),
                            "Kill Me!", Color.Gold, Color.Transparent, Color.Transparent);

                        // The bar grows by MaxHealth/25 up to an extra screenWidth/1.5, and barX
                        // moves left by the same amount, so the right edge stays fixed. With
                        // screenWidth 400 and MaxHealth 2500 this gives width 366 at x 620.
                        int barWidth = (int)(this.screenWidth / 1.5f + Math.Min(this.screenWidth / 1.5f, this.zombieList[i].MaxHealth / 25f));
                        int barX = (int)(this.screenWidth * 1.8f - Math.Min(this.screenWidth / 1.5f, this.zombieList[i].MaxHealth / 25f));
                        float bossAlpha = CalculateAlpha(new Vector2(barX, this.screenWidth * 2.32f), new Vector2(barWidth, this.nameHeight), .25f);

                        Color barColor = new Color(Color.White, bossAlpha);
                        Color barFrameColor = new Color(Color.Black, bossAlpha);
                        // Ender bosses get a gold fill; any other boss here gets a near-black fill
                        // with a gold frame.
                        if (this.zombieList[i].ZombieType == ZombieType.Ender || this.zombieList[i].ZombieType == ZombieType.Titan)
                        {
                            barColor = new Color(1f, .85f, 0f, .75f * bossAlpha);
                        }
                        else
                        {
                            barColor = new Color(0f, 0f, 0f, .9f * bossAlpha);
                            barFrameColor = Color.Gold;
                        }

                        // The reversed bar is anchored on the right, so boss health drains from
                        // the left side.
                        DrawBar(new Rectangle(barX, (int)(this.screenWidth * 2.32f), barWidth, this.nameHeight), this.zombieList[i].Health / this.zombieList[i].MaxHealth,
                            barColor, new Color(.275f, .16f, .16f, .6f * bossAlpha), barFrameColor, true);
                        DrawString(new Rectangle(barX, (int)(this.screenWidth * 2.32f), barWidth, this.nameHeight), new Vector2(.075f, -.09f),
                            this.zombieList[i].Name, new Color(Color.White, bossAlpha), Color.Transparent, barFrameColor);
                    }
                }
            }

            // Portrait and level
            float portraitAlpha = CalculateAlpha(new Vector2(this.portraitMin.X, this.portraitMin.Y), new Vector2(this.portraitDim), .25f);
            // The portrait and level badge fade to 25% when the knight's screen position comes
            // near them, so they do not hide the knight.
            DrawImage(new Rectangle(this.portraitMin.X, this.portraitMin.Y, this.portraitDim, this.portraitDim), this.portrait,
                new Color(Color.Black, portraitAlpha), new Color(Color.White, portraitAlpha));
            DrawString(new Rectangle(this.levelMin.X, this.levelMin.Y, this.levelDim, this.levelDim), new Vector2(.075f, -.15f),
                Convert.ToString(this.level), new Color(Color.White, portraitAlpha), new Color((byte)0, (byte)0, (byte)0, (byte)(portraitAlpha * 144)), new Color(Color.Black, portraitAlpha));

            // Health and experience
            float red = 0;
            // Health stays green down to 60%; below that red rises and green falls, e.g. health .3
            // gives red .95 and green .3.
            float green = .7f;
            if (this.health < .6f)
            {
                red = 1.25f - this.health;
                green = this.health;
            }
            // The name, health and XP bars share one alpha computed over their combined area, so
            // they fade together.
            float nameAlpha = CalculateAlpha(new Vector2(this.nameMin.X, this.nameMin.Y), new Vector2(this.nameWidth, this.nameHeight + this.xpHeight), .15f);
            DrawBar(new Rectangle(this.nameMin.X, this.nameMin.Y, this.nameWidth, this.nameHeight), this.health,
                new Color(red, green, 0f, .75f * nameAlpha), new Color(.16f, .16f, .16f, .75f * nameAlpha), new Color(Color.Black, nameAlpha));
            DrawString(new Rectangle(this.nameMin.X, this.nameMin.Y, this.nameWidth, this.nameHeight), new Vector2(.075f, -.09f),
                this.name, new Color(1f, 1f, 1f, nameAlpha), new Color(0, 0, 0, 0), new Color(Color.Black, nameAlpha));
            DrawImage(new Rectangle(this.nameMin.X * 3 - 23, this.nameMin.Y + 3, this.portraitDim / 3, this.portraitDim / 3), contentList.heal_icon1,
                Color.Transparent, new Color(Color.White, nameAlpha));
            DrawString(new Rectangle(this.nameMin.X + 120, this.nameMin.Y, this.nameWidth, this.nameHeight - 2), new Vector2(.075f, -.075f),
                Convert.ToString((int)this.healthNum), new Color(Color.White, nameAlpha), new Color(0, 0, 0, 0), new Color(0, 0, 0, 0));
            DrawBar(new Rectangle(this.healthMin.X, this.healthMin.Y, this.nameWidth, this.xpHeight), this.xp,
                new Color(.1f, .1f, 1f, .75f * nameAlpha), new Color(.05f, .05f, .5f, .75f * nameAlpha), new Color(Color.Black, nameAlpha));

            // Card power
            float powerAlpha = CalculateAlpha(new Vector2(this.powerMin.X, this.powerMin.Y), new Vector2(this.nameWidth, this.healthHeight), .25f);
            // Card power is drawn as a 0 to 1 fill from the value refreshKnight clamped at 100.
            DrawBar(new Rectangle(this.powerMin.X, this.powerMin.Y, this.nameWidth, this.healthHeight), this.cardPower / 100,
                new Color(1f, 1f, 1f, .6f * powerAlpha), new Color(.1f, .1f, .1f, .5f * powerAlpha), new Color(Color.Black, powerAlpha));

            // Hand of cards
            Point cardPos = this.cardMin;
            // Cards are stacked downward from cardMin. The selected card is drawn full size; the
            // others are drawn at two-thirds size and aligned to the right edge of the full-size
            // column.
            for (int i = 0; i < this.handList.Length; ++i)
            {
                if (this.handList[i] != null)
                {
                    // Cards can fade as far as 50%, a higher floor than the other HUD elements
                    // use.
                    float cardAlpha = CalculateAlpha(new Vector2(cardPos.X, cardPos.Y), new Vector2(this.handList[i].Width, this.handList[i].Height), .5f);
                    if (this.handList[i].selected)
                    {
                        Rectangle cardRect = new Rectangle(cardPos.X, cardPos.Y, this.handList[i].Width, this.handList[i].Height);
                        if (this.handList[i].buttonImage != null)
                        {
                            spriteBatch.Draw(white, cardRect, new Color(.4f, .4f, .4f, .4f * cardAlpha));
                            DrawImage(cardRect, this.handList[i].buttonImage,
                                new Color(this.handList[i].FrameColor, cardAlpha), new Color(this.handList[i].FrameColor, .5f * cardAlpha));
                            // Only the gameplay draw passes cursorIcon, which draws a third-size
                            // translucent copy of the selected card next to the cursor.
                            if (cursorIcon)
                            {
                                Vector2 cursor = worldGraphics.WorldToScreen(input.pos, device.Viewport.Width, device.Viewport.Height);
                                DrawImage(new Rectangle((int)cursor.X + 8, (int)cursor.Y + 8, this.handList[i].Width / 3, this.handList[i].Height / 3), this.handList[i].buttonImage,
                                    Color.Transparent, new Color(this.handList[i].FrameColor, (byte)125));
                            }
                        }
                        else
                        {
                            spriteBatch.Draw(white, cardRect, new Color(.4f, .4f, .4f, .4f * cardAlpha));
                            DrawImage(cardRect, this.handList[i].buttonImage,
                                new Color(Color.White, cardAlpha), new Color(255, 255, 255, 0));
                        }
                        // Charge counts are only drawn when a card has more than one charge.
                        if (this.handList[i].charges > 1)
                        {
                            DrawString(new Rectangle(cardPos.X + this.handList[i].Width / 2, cardPos.Y + this.handList[i].Height / 2, this.handList[i].Width / 2, this.handList[i].Height / 2), new Vector2(.075f, -.15f),
                                Convert.ToString(this.handList[i].charges), new Color(Color.White, cardAlpha), new Color(0, 0, 0, 0), new Color(0, 0, 0, 0));
                        }
                        // Moves down by the card's Width plus a 2-pixel gap; cards are square, so
                        // this equals their height.
                        cardPos.Y += this.handList[i].Width + 2;
                    }
                    else
                    {
                        // e.g. a 125-pixel card shrinks to 83 pixels and is offset 41 pixels
                        // right, then the next card starts 85 pixels lower.
                        Rectangle smallRect = new Rectangle(cardPos.X + (int)(this.handList[i].Width - this.handList[i].Width / 1.5), cardPos.Y,
                            (int)(this.handList[i].Width / 1.5), (int)(this.handList[i].Height / 1.5));
                        spriteBatch.Draw(white, smallRect, new Color(.4f, .4f, .4f, .4f * cardAlpha));
                        if (this.handList[i].buttonImage != null)
                        {
                            DrawImage(smallRect, this.handList[i].buttonImage,
                                new Color(Color.Black, cardAlpha), new Color(1f, 1f, 1f, .4f * cardAlpha));
                        }
                        else
                        {
                            DrawImage(smallRect, this.handList[i].buttonImage,
                                new Color(Color.Black, cardAlpha), new Color(255, 255, 255, 0));
                        }
                        if (this.handList[i].charges > 1)
                        {
                            DrawString(new Rectangle(cardPos.X + (int)(this.handList[i].Width / 1.5), cardPos.Y + this.handList[i].Height / 3, this.handList[i].Width / 3, this.handList[i].Height / 3), new Vector2(.075f, -.15f),
                                Convert.ToString(this.handList[i].charges), new Color(Color.White, cardAlpha), new Color(0, 0, 0, 0), new Color(0, 0, 0, 0));
                        }
                        cardPos.Y += (int)(this.handList[i].Height / 1.5) + 2;
                    }
                }
            }

            // Wave counter
            float waveAlpha = CalculateAlpha(new Vector2(this.portraitMin.X, this.screenWidth * 2.32f), new Vector2(this.nameWidth / 2.25f, this.nameHeight), .25f);
            // From wave 9 onward the label shows "Final Wave" in red instead of a number.
            if (this.waveCount < 9)
            {
                DrawString(new Rectangle(this.portraitMin.X, (int)(this.screenWidth * 2.32f), (int)(this.nameWidth / 2.25f), this.nameHeight), new Vector2(.075f, -.09f),
                    "Wave " + this.waveCount.ToString(), new Color(Color.White, waveAlpha), new Color(.1f, .1f, .1f, .6f * waveAlpha), new Color(Color.Black, waveAlpha));
            }
            else
            {
                DrawString(new Rectangle(this.portraitMin.X, (int)(this.screenWidth * 2.32f), (int)(this.nameWidth / 2.25f), this.nameHeight), new Vector2(.075f, -.09f),
                    "Final Wave", new Color(Color.Red, waveAlpha), new Color(.1f, .1f, .1f, .6f * waveAlpha), new Color(Color.Black, waveAlpha));
            }

            // Timer
            UpdateTimeString();
            // The clock box sits just right of the wave box on the same row.
            float timeAlpha = CalculateAlpha(new Vector2(this.portraitMin.X + this.nameWidth / 2.25f, this.screenWidth * 2.32f), new Vector2(this.nameWidth / 2.5f, this.nameHeight), .25f);
            DrawString(new Rectangle(this.portraitMin.X + (int)(this.nameWidth / 2.25f), (int)(this.screenWidth * 2.32f), (int)(this.nameWidth / 2.5f), this.nameHeight), new Vector2(.3f, -.09f),
                this.timeString.ToString(), new Color(Color.White, timeAlpha), new Color(.1f, .1f, .1f, .6f * timeAlpha), new Color(Color.Black, timeAlpha), 1f);
        }

        /// <summary>
        /// Draws the outline as four strips of the white texture. The right and bottom strips start
        /// at X+Width and Y+Height, just outside dest, and the bottom strip is extended by
        /// thickness to close the corner.
        /// </summary>
        private void DrawFrame(Rectangle dest, int thickness, Color color)
        {
            spriteBatch.Draw(white, new Rectangle(dest.X, dest.Y, thickness, dest.Height), color);
            spriteBatch.Draw(white, new Rectangle(dest.X, dest.Y, dest.Width, thickness), color);
            spriteBatch.Draw(white, new Rectangle(dest.X + dest.Width, dest.Y, thickness, dest.Height), color);
            spriteBatch.Draw(white, new Rectangle(dest.X, dest.Y + dest.Height, dest.Width + thickness, thickness), color);
        }

        /// <summary>
        /// A null image falls back to the white texture, so an empty card slot still draws as a
        /// plain rectangle.
        /// </summary>
        private void DrawImage(Rectangle dest, Texture2D image, Color frameColor)
        {
            spriteBatch.Draw(image != null ? image : white, dest, Color.White);
            DrawFrame(dest, 2, frameColor);
        }

        private void DrawImage(Rectangle dest, Texture2D image, Color frameColor, Color imageColor)
        {
            spriteBatch.Draw(image != null ? image : white, dest, imageColor);
            DrawFrame(dest, 2, frameColor);
        }

        private void DrawImage(Rectangle dest, Texture2D image, Color frameColor, Color imageColor, float rotation)
        {
            // Rotates the image about the rectangle's top-left corner (origin 0,0); the frame is
            // still drawn unrotated around dest.
            spriteBatch.Draw(image != null ? image : white, dest, null, imageColor, rotation, new Vector2(0, 0), SpriteEffects.None, 0);
            DrawFrame(dest, 2, frameColor);
        }

        /// <summary>
        /// Centred single-line text: the scale makes 85% of the font's line height fill
        /// dest.Height, and tweak shifts the text by fractions of dest.Height.
        /// </summary>
        private void DrawString(Rectangle dest, Vector2 tweak, string text, Color textColor, Color backColor, Color frameColor)
        {
            Vector2 size = font.MeasureString(text);
            size.Y *= .85f;
            // e.g. a measured height of 50 becomes 42.5, so a 40-pixel box gives scale about 0.94.
            float scale = dest.Height / size.Y;
            // Centring uses the scaled text width, so the text is centred whatever its length;
            // only the tweak moves it off centre.
            Vector2 pos = new Vector2(dest.Width / 2 + dest.X - size.X / 2 * scale + tweak.X * dest.Height, dest.Y + tweak.Y * dest.Height);

            spriteBatch.Draw(white, dest, backColor);
            TextFx.DrawString(spriteBatch, font, text, pos, textColor, scale);
            DrawFrame(dest, 2, frameColor);
        }

        /// <summary>
        /// Same layout as the centred overload, but measures and draws with the larger font;
        /// this.bigFont is needed because the parameter has the same name.
        /// </summary>
        private void DrawString(Rectangle dest, Vector2 tweak, string text, Color textColor, Color backColor, Color frameColor, bool bigFont)
        {
            Vector2 size = this.bigFont.MeasureString(text);
            size.Y *= .85f;
            float scale = dest.Height / size.Y;
            Vector2 pos = new Vector2(dest.Width / 2 + dest.X - size.X / 2 * scale + tweak.X * dest.Height, dest.Y + tweak.Y * dest.Height);

            spriteBatch.Draw(white, dest, backColor);
            TextFx.DrawString(spriteBatch, this.bigFont, text, pos, textColor, scale);
            DrawFrame(dest, 2, frameColor);
        }

        /// <summary>
        /// Left-aligned variant for multi-line text such as tooltips; the text height is scale
        /// times the box height and is not centred.
        /// </summary>
        private void DrawString(Rectangle dest, Vector2 tweak, string text, Color textColor, Color backColor, Color frameColor, float scale)
        {
            Vector2 size = font.MeasureString(text);
            size.Y *= .85f;
            float textScale = dest.Height * scale / size.Y;
            Vector2 pos = new Vector2(dest.X + tweak.X * dest.Height, dest.Y + tweak.Y * dest.Height);

            spriteBatch.Draw(white, dest, backColor);
            TextFx.DrawString(spriteBatch, font, text, pos, textColor, textScale);
            DrawFrame(dest, 2, frameColor);
        }

        /// <summary>
        /// Fill runs from the left; e.g. fill .4 on a 200-pixel bar gives 80 pixels of fore colour
        /// and 120 of back colour.
        /// </summary>
        private void DrawBar(Rectangle dest, float fill, Color foreColor, Color backColor, Color frameColor)
        {
            int fillWidth = (int)(fill * dest.Width);
            spriteBatch.Draw(white, new Rectangle(dest.X + fillWidth, dest.Y, dest.Width - fillWidth, dest.Height), backColor);
            spriteBatch.Draw(white, new Rectangle(dest.X, dest.Y, fillWidth, dest.Height), foreColor);
            DrawFrame(dest, 2, frameColor);
        }

        private void DrawBar(Rectangle dest, float fill, Color foreColor, Color backColor, Color frameColor, bool reverse)
        {
            int fillWidth = (int)(fill * dest.Width);
            // Mirror image of the plain bar: the back colour is on the left and the fill is
            // anchored at the right edge.
            spriteBatch.Draw(white, new Rectangle(dest.X, dest.Y, dest.Width - fillWidth, dest.Height), backColor);
            spriteBatch.Draw(white, new Rectangle(dest.X + dest.Width - fillWidth, dest.Y, fillWidth, dest.Height), foreColor);
            DrawFrame(dest, 2, frameColor);
        }

        /// <summary>
        /// A solid box with a 2-pixel frame; only boxColor and frameColor affect what is drawn.
        /// </summary>
        private void DrawBox(Rectangle dest, float fill, Color boxColor, Color frameColor)
        {
            spriteBatch.Draw(white, new Rectangle(dest.X, dest.Y, dest.Width, dest.Height), null, boxColor);
            DrawFrame(dest, 2, frameColor);
        }

        private void UpdateTimeString()
        {
            // Clearing Length reuses the same buffer each frame.
            timeString.Length = 0;
            // Formats theTime as mm:ss.hh with minutes capped at 99; e.g. 125.678 seconds gives
            // "02:05.67".
            int minutes = Math.Min(99, (int)theTime / 60);
            int seconds = (int)theTime % 60;
            // Hundredths are truncated, not rounded, from the fractional part of the time.
            int hundredths = (int)(100 * (theTime - (int)theTime));
            timeString.Append((char)('0' + minutes / 10));
            timeString.Append((char)('0' + minutes % 10));
            timeString.Append(':');
            timeString.Append((char)('0' + seconds / 10));
            timeString.Append((char)('0' + seconds % 10));
            timeString.Append('.');
            timeString.Append((char)('0' + hundredths / 10));
            timeString.Append((char)('0' + hundredths % 10));
        }

        /// <summary>
        /// Fades a HUD region as the knight's screen position nears it: full alpha at 150 pixels or
        /// more, minAlpha at 50 or less, and linear between; e.g. minAlpha .25 at 100 pixels gives
        /// .625.
        /// </summary>
        private float CalculateAlpha(Vector2 min, Vector2 dim, float minAlpha)
        {
            float dist = ColDet.PointAabbDist(knightScreenPos, min, min + dim);
            return MathHelper.Lerp(minAlpha, 1, MathHelper.Clamp((dist - 50) / 100, 0, 1));
        }


        /// <summary>
        /// Fixed capacity that the hard-coded menu slots 55 to 63 depend on.
        /// </summary>
        private const int kMaxButtons = 64;
        /// <summary>
        /// Upper limit for maxHandSize, since the hand array never grows.
        /// </summary>
        private const int kMaxCards = 8;

        /// <summary>
        /// The layout origin and scale must be assigned before the first in-game Update, which
        /// reads them once to build every position.
        /// </summary>
        public Point screenMin;
        public int screenWidth;

        public Texture2D portrait;

        /// <summary>
        /// The texture behind every fill, frame and missing image; it must be assigned before
        /// drawing.
        /// </summary>
        public Texture2D white;

        private ContentList contentList;
        public SpriteFont font;
        public SpriteFont bigFont;

        private string name;
        private int level;
        private float health;
        private float xp;
        private float healthNum;
        private float xpNum;
        private float healthMaxNum;
        private float xpNextNum;
        public int zombieCount;
        /// <summary>
        /// Set by the owner; it drives the wave label and the Ender prompt's cutoff below wave 3.
        /// </summary>
        public int waveCount;
        public int maxWave;
        public float waveLength;
        public float waveReload;
        public float breakInterval;
        /// <summary>
        /// Elapsed time in seconds, formatted by UpdateTimeString each HUD draw.
        /// </summary>
        public float theTime;
        private StringBuilder timeString;
        private float damage;
        private float damageCount;

        private Zombie hoverZombie;
        /// <summary>
        /// Read only by DrawInGameHud for boss markers; the owner must assign it before drawing.
        /// </summary>
        public Zombie[] zombieList;

        /// <summary>
        /// A copy of the knight's card power clamped to 100; the knight's own value is reset here
        /// only when a card is dealt.
        /// </summary>
        private float cardPower;
        private float scrollTimer;

        private int statPointsLeft;
        private int skillPointsLeft;

        int strength;
        int charisma;
        int luck;
        int devotion;
        float hitPower;
        float dmgResist;
        float speed;
        float cardRegen;

        /// <summary>
        /// Index of the one selected hand slot; every selection change updates it together with the
        /// slots' selected flags.
        /// </summary>
        private int cardSelected;

        private Vector2 knightPos;
        private Vector2 knightScreenPos;

        /// <summary>
        /// The player's cards; a slot with a null buttonImage is empty.
        /// </summary>
        private Button[] handList;
        /// <summary>
        /// Skill buttons at 0 to 14 and menu buttons at 55 to 63, built once in the init block.
        /// </summary>
        private Button[] buttonList;

        /// <summary>
        /// The pool of skill buttons that cards are drawn from; it must be assigned before the
        /// first in-game Update adds buttons to it.
        /// </summary>
        public CardList cardList;
        private Button emptyCard;
        /// <summary>
        /// Copied from the knight every refresh and used as the wrap point for cycling through the
        /// hand.
        /// </summary>
        public int maxHandSize;

        /// <summary>
        /// Current and previous input snapshots shared by both Update overloads for press
        /// detection.
        /// </summary>
        private MouseState mouseStateCurrent;
        private MouseState mouseStatePrevious;
        private KeyboardState keyStateCurrent;
        private KeyboardState keyStatePrevious;

        // Layout variables
        // Leftmost Column
        int portraitDim;
        int levelDim;
        Point portraitMin;
        Point levelMin;

        int skillDim;
        Point prayMin;
        Point dunkMin;
        Point shotMin;
        Point swordMin;
        Point passiveMin;


        // Next rightmost column (first row)
        Point nameMin;
        int nameWidth;
        int nameHeight;

        // Next rightmost column (second row)
        Point healthMin;
        int healthHeight;

        // Next rightmost column (third row)
        Point xpMin;
        int xpHeight;

        // Adjacent middle top
        Point levelUpMin;
        int levelUpWidth;
        int levelUpHeight;
        int levelingDim;
        int levelingHeight;
        int topRightBoxWidth;
        Point topRightBox;
        int pointBoxWidth;
        int statBoxDim;
        int statBoxWidth;
        int statNameWidth;
        int statNameHeight;
        Point powerMin;
        Point cardMin;
        Point upgradeStatBox;
        Point strengthBox;
        Point charismaBox;
        Point luckBox;
        Point devotionBox;
        Point skillOneOneBox;
        Point skillOneTwoBox;
        Point skillTwoOneBox;
        Point skillTwoTwoBox;
        Point skillThreeOneBox;

        // Miscellaneous Data
        Vector2 mouseVec;
        /// <summary>
        /// False until the first in-game Update after Initialize has built the layout and buttons.
        /// </summary>
        bool init;
        /// <summary>
        /// Raised when the death countdown ends; the owner reads and clears it.
        /// </summary>
        public bool knightRespawn;

        /// <summary>
        /// Set by the owner when the knight dies; it hides gameplay input and shows the
        /// resurrection overlay until the countdown ends.
        /// </summary>
        public bool knightDead;
        /// <summary>
        /// One-shot trigger the owner sets with knightDead to start the 5-second countdown.
        /// </summary>
        public bool setCooldown;
        /// <summary>
        /// True while the tutorial callouts show; gameplay input waits until it is cleared.
        /// </summary>
        public bool firstRun;

        /// <summary>
        /// Set by Space in gameplay and cleared by Done, Space or Escape in the menu; the owner
        /// uses it to choose which Update and Draw to call.
        /// </summary>
        public bool leveling;

        /// <summary>
        /// Minimum tutorial display time, set to .5 at init; it is made negative when the tutorial
        /// is skipped.
        /// </summary>
        float firstCooldown;
        /// <summary>
        /// Seconds left until resurrection, shown rounded up in the death overlay.
        /// </summary>
        float deathCooldown;

        bool enderDeployed;

        /// <summary>
        /// What the cursor is over, which selects the tooltip to draw; both Update overloads
        /// overwrite it.
        /// </summary>
        HoverActionState state;
        /// <summary>
        /// Top-left corner of the hovered button, the anchor for its tooltip.
        /// </summary>
        Point hoverButton;

        SpriteBatch spriteBatch;
        /// <summary>
        /// Phase for the pulsing plus boxes; it only advances while the level menu is drawn.
        /// </summary>
        float sineWave;
        /// <summary>
        /// Cursor-only renderer, synced each draw with the world renderer's bounds and reset after
        /// drawing.
        /// </summary>
        ZGraphics mouseGraphics;
        Effect simpleFx;
        private Random random;

    }
}
