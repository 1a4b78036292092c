/*
 * Holds the display and cost data for one skill, exposing every value through a get/set property
 * with nothing computed. The two constructors differ only in whether a charge count is given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez {
    /// <summary>
    /// Manages a Skill.
    /// </summary>
    class Skill
    {
        Texture2D skillImage;
        /// <summary>
        /// The black initializer is replaced by the argument of either constructor.
        /// </summary>
        Color frameColor = Color.Black;
        string message;
        string name;
        int levelRequired;
        int skillNumber;
        int skillLevel;
        int skillCost;
        /// <summary>
        /// Set only by the second constructor or the Charges property; otherwise it stays 0.
        /// </summary>
        int charges;
        bool passive;

        /// <summary>
        /// Leaves charges at its default of 0.
        /// </summary>
        public Skill(Texture2D skillImage, Color frameColor, string message, string name,
            int levelRequired, int skillNumber, int skillLevel, int skillCost, bool passive)
        {
            this.skillImage = skillImage;
            this.frameColor = frameColor;
            this.message = message;
            this.name = name;
            this.levelRequired = levelRequired;
            this.skillNumber = skillNumber;
            this.skillLevel = skillLevel;
            this.skillCost = skillCost;
            this.passive = passive;
        }

        /// <summary>
        /// Same as the other constructor, but also sets the charge count.
        /// </summary>
        public Skill(Texture2D skillImage, Color frameColor, string message, string name,
            int levelRequired, int skillNumber, int skillLevel, int skillCost, int charges, bool passive)
        {
            this.skillImage = skillImage;
            this.frameColor = frameColor;
            this.message = message;
            this.name = name;
            this.levelRequired = levelRequired;
            this.skillNumber = skillNumber;
            this.skillLevel = skillLevel;
            this.skillCost = skillCost;
            this.charges = charges;
            this.passive = passive;
        }

        public Texture2D SkillImage
        {
            get { return skillImage; }
            set { skillImage = value; }
        }

        public Color FrameColor
        {
            get { return frameColor; }
            set { frameColor = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int LevelRequired
        {
            get { return levelRequired; }
            set { levelRequired = value; }
        }

        public int SkillNumber
        {
            get { return skillNumber; }
            set { skillNumber = value; }
        }

        public int SkillLevel
        {
            get { return skillLevel; }
            set { skillLevel = value; }
        }

        public int SkillCost
        {
            get { return skillCost; }
            set { skillCost = value; }
        }

        public int Charges
        {
            get { return charges; }
            set { charges = value; }
        }

        public bool Passive
        {
            get { return passive; }
            set { passive = value; }
        }
    }
}
