/*
 * Loads every texture, font, shader effect and sound the game uses through one ContentManager and
 * keeps them in public fields for other code to read. All fields stay null until LoadContent runs,
 * so it has to be called once the content manager exists and before anything draws or plays a
 * sound. Assets load one after another in a fixed order, and a missing asset throws a
 * ContentLoadException, which stops the loads after it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Zombiez
{
    public class ContentList
    {
        /// <summary>
        /// Logo, title-screen, background and overlay textures; white is the plain texture that
        /// LevelMenu stretches over the screen for its dimming rectangle.
        /// </summary>
        public Texture2D logo_blot;
        public Texture2D logo_left_nut;
        public Texture2D logo_right_nut;
        public Texture2D title;
        public Texture2D title_vignette;
        public Texture2D forest;
        public Texture2D finish;
        public Texture2D menu_sword;
        public Texture2D galahad;
        public Texture2D german;
        public Texture2D white;
        public Texture2D noise;
        public Texture2D shading;
        public Texture2D drop_shadow;
        public Texture2D glow;
        public Texture2D mist;

        /// <summary>
        /// Ability icons come in three numbered variants per ability, except the arrow, which has a
        /// single icon.
        /// </summary>
        public Texture2D sword_icon1;
        public Texture2D sword_icon2;
        public Texture2D sword_icon3;
        public Texture2D shield_icon1;
        public Texture2D shield_icon2;
        public Texture2D shield_icon3;
        public Texture2D beam_icon1;
        public Texture2D beam_icon2;
        public Texture2D beam_icon3;
        public Texture2D dash_icon1;
        public Texture2D dash_icon2;
        public Texture2D dash_icon3;
        public Texture2D heal_icon1;
        public Texture2D heal_icon2;
        public Texture2D heal_icon3;
        public Texture2D arrow_icon1;

        public SpriteFont menu_font_small, menu_font;
        public SpriteFont nyala;
        public SpriteFont nyala_big;

        public Effect entity;
        public Effect blur;
        public Effect knight_light;
        public Effect simple;
        public Effect point_resample;

        /// <summary>
        /// Hit and splat sounds are each held as a numbered pair of variants.
        /// </summary>
        public SoundEffect hit1;
        public SoundEffect hit2;

        public SoundEffect splat1;
        public SoundEffect splat2;

        /// <summary>
        /// ContentManager caches assets by name, so a second call hands back the same instances
        /// instead of loading fresh copies.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            logo_blot = content.Load<Texture2D>("logo_blot");
            logo_left_nut = content.Load<Texture2D>("logo_left_nut");
            logo_right_nut = content.Load<Texture2D>("logo_right_nut");
            title = content.Load<Texture2D>("title");
            title_vignette = content.Load<Texture2D>("title_vignette");
            forest = content.Load<Texture2D>("forest");
            finish = content.Load<Texture2D>("finish");
            menu_sword = content.Load<Texture2D>("menu_sword");
            galahad = content.Load<Texture2D>("galahad");
            german = content.Load<Texture2D>("german");
            white = content.Load<Texture2D>("white");
            noise = content.Load<Texture2D>("noise");
            shading = content.Load<Texture2D>("shading");
            drop_shadow = content.Load<Texture2D>("drop_shadow");
            glow = content.Load<Texture2D>("glow");
            mist = content.Load<Texture2D>("mist");
            
            sword_icon1 = content.Load<Texture2D>("sword_icon1");
            sword_icon2 = content.Load<Texture2D>("sword_icon2");
            sword_icon3 = content.Load<Texture2D>("sword_icon3");
            shield_icon1 = content.Load<Texture2D>("shield_icon1");
            shield_icon2 = content.Load<Texture2D>("shield_icon2");
            shield_icon3 = content.Load<Texture2D>("shield_icon3");
            beam_icon1 = content.Load<Texture2D>("beam_icon1");
            beam_icon2 = content.Load<Texture2D>("beam_icon2");
            beam_icon3 = content.Load<Texture2D>("beam_icon3");
            dash_icon1 = content.Load<Texture2D>("dash_icon1");
            dash_icon2 = content.Load<Texture2D>("dash_icon2");
            dash_icon3 = content.Load<Texture2D>("dash_icon3");
            heal_icon1 = content.Load<Texture2D>("heal_icon1");
            heal_icon2 = content.Load<Texture2D>("heal_icon2");
            heal_icon3 = content.Load<Texture2D>("heal_icon3");
            // The field name ends in 1 but the asset name has no number, so renaming either one
            // needs care to keep them matched.
            arrow_icon1 = content.Load<Texture2D>("arrow_icon");

            menu_font_small = content.Load<SpriteFont>("menu_font_small");
            menu_font = content.Load<SpriteFont>("menu_font");
            nyala = content.Load<SpriteFont>("nyala");
            nyala_big = content.Load<SpriteFont>("nyala_big");

            entity = content.Load<Effect>("entity");
            blur = content.Load<Effect>("blur");
            knight_light = content.Load<Effect>("knight_light");
            simple = content.Load<Effect>("simple");
            point_resample = content.Load<Effect>("point_resample");

            // The sound field names differ from their asset names: hit1 and hit2 come from the
            // zombie_hit assets.
            hit1 = content.Load<SoundEffect>("zombie_hit1");
            hit2 = content.Load<SoundEffect>("zombie_hit2");

            // The splat fields are read from the zombie_dead assets.
            splat1 = content.Load<SoundEffect>("zombie_dead1");
            splat2 = content.Load<SoundEffect>("zombie_dead2");
        }
    }
}
