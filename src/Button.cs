/*
 * Stores the data behind one on-screen button or skill card: its bounds, image, frame and
 * highlight colors, a ButtonActionState, and skill fields such as level, cost and charges. The
 * class has no drawing or input code, so callers read these fields, set the public flags
 * themselves, and change the state through GetState and SetState. Each of the four constructors
 * fills a different subset of fields, so which values mean anything depends on the constructor
 * used.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Zombiez
{
    class Button
    {
        // bounding rectangle
        Rectangle boundingRectangle;
        int width, height;
        public int level;
        public int skillNumber;
        public int skillLevel;
        public int skillCost;
        public int charges;
        public Texture2D buttonImage;
        /// <summary>
        /// Defaults for NormalColor and HiliteColor; no constructor takes them, so only those
        /// setters change them.
        /// </summary>
        Color normalColor = Color.Black;
        Color hiliteColor = Color.White;
        Color frameColor = Color.Black;
        /// <summary>
        /// The constructors supply the starting value, and afterwards GetState and SetState read
        /// and replace it.
        /// </summary>
        ButtonActionState state;
        /// <summary>
        /// These flags are plain public fields that nothing in this class reads, so their meaning
        /// lies with the code that sets them.
        /// </summary>
        public bool used;
        public bool usable;
        public bool hoverable;
        public bool selected;
        public bool passive;
        public bool baseCard;
        public string message;
        public string name;

        // initialize a button
        public Button(Rectangle r, ButtonActionState state, string message)
        {
            // Text-only form: no image or name, skillLevel starts at 1, the other skill numbers
            // stay 0, and the button starts used but not usable.
            this.boundingRectangle = r;
            this.state = state;
            this.message = message;
            this.skillLevel = 1;
            this.frameColor = Color.Black;
            used = true;
            usable = false;
            hoverable = true;
            this.buttonImage = null;
        }
        /// <summary>
        /// Only this form copies r's size into width and height for Width and Height; the other
        /// constructors leave both at 0.
        /// </summary>
        public Button(Rectangle r, ButtonActionState state, Texture2D buttonImage, string message, string name, Color frameColor, int skillNumber, int skillLevel, int charges)
        {
            this.boundingRectangle = r;
            this.state = state;
            this.message = message;
            this.name = name;
            this.skillNumber = skillNumber;
            this.skillLevel = skillLevel;
            this.charges = charges;
            used = true;
            usable = false;
            hoverable = true;
            this.buttonImage = buttonImage;
            this.frameColor = frameColor;
            this.width = r.Width;
            this.height = r.Height;
        }

        /// <summary>
        /// Card form with level, cost and the passive and baseCard flags; used stays false here and
        /// usable comes from the caller.
        /// </summary>
        public Button(Rectangle r, ButtonActionState state, Texture2D buttonImage, Color frameColor, string message, string name, 
            int level, int skillNumber, int skillLevel, int skillCost, bool passive, bool baseCard, bool usable) {
            this.boundingRectangle = r;
            this.state = state;
            this.message = message;
            this.name = name;
            this.level = level;
            this.skillNumber = skillNumber;
            this.skillLevel = skillLevel;
            this.skillCost = skillCost;
            this.passive = passive;
            this.baseCard = baseCard;
            this.usable = usable;
            this.buttonImage = buttonImage;
            this.frameColor = frameColor;
            hoverable = true;
        }

        /// <summary>
        /// Like the previous card form, but it takes charges instead of a baseCard flag, which
        /// stays false.
        /// </summary>
        public Button(Rectangle r, ButtonActionState state, Texture2D buttonImage, Color frameColor, string message, string name,
            int level, int skillNumber, int skillLevel, int skillCost, int charges, bool passive, bool usable)
        {
            this.boundingRectangle = r;
            this.state = state;
            this.message = message;
            this.name = name;
            this.level = level;
            this.skillNumber = skillNumber;
            this.skillLevel = skillLevel;
            this.skillCost = skillCost;
            this.charges = charges;
            this.passive = passive;
            this.usable = usable;
            this.buttonImage = buttonImage;
            this.frameColor = frameColor;
            hoverable = true;
        }
        public Color FrameColor
        {
            get { return this.frameColor; }
        }
        public int Width
        {
            get { return this.width; }
        }
        public int Height
        {
            get { return this.height; }
        }

        public Color NormalColor
        {
            get { return normalColor; }
            set { normalColor = value; }
        }

        public Color HiliteColor
        {
            get { return hiliteColor; }
            set { hiliteColor = value; }
        }

        /// <summary>
        /// Rectangle is a struct, so this returns a copy; changing it does not move the button.
        /// </summary>
        public Rectangle Rectangle
        {
            get { return boundingRectangle; }
        }

        public ButtonActionState GetState() {
            return this.state;
        }

        public void SetState(ButtonActionState b) {
            this.state = b;
        }

        /// <summary>
        /// Wraps the public level field, so a write through either one is seen by both.
        /// </summary>
        public int Level
        {
            get { return this.level; }
            set { this.level = value; }
        }
    }
}
