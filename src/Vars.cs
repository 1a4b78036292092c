/*
 * Collects the game's tuning numbers as public static fields: knight progression, skill
 * regeneration and damage multipliers, upgrade multipliers, and per-enemy stats. They are mutable
 * fields, not constants, so a change made at runtime lasts for the whole process. Their units and
 * meaning come from the code that reads them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez
{
    public static class Vars
    {
        /// <summary>
        /// A single shared Random instance, created once when the class is first used.
        /// </summary>
        private static Random random = new Random();
        /// <summary>
        /// Knight progression values: base damage, experience needed to level, and a growth
        /// multiplier for that requirement.
        /// </summary>
        public static float knightBaseDamage = 15;
        public static int knightExpToLevel = 8;
        public static float knightExpMult = 1.375f;

        // Skill variables
        public static float zealRegen = 0.25f;
        /// <summary>
        /// Each skill has a regeneration rate and two damage multipliers, one tied to aether and
        /// one to rarity.
        /// </summary>
        public static float smiteRegen = 2;
        public static float smiteDamageAetherMult = 5;
        public static float smiteDamageRarityMult = 15;

        public static float beamRegen = 0.25f;
        public static float beamDamageAetherMult = 20;
        public static float beamDamageRarityMult = 40;

        public static float dashRegen = 0.5f;
        public static float dashDamageAetherMult = 5;
        public static float dashDamageRarityMult = 20;

        // Upgrade variables
        public static float damageRegenMult = 5f;
        /// <summary>
        /// Upgrade multipliers; a value of 0, as for swing speed, gives that stat no effect from
        /// strength.
        /// </summary>
        public static float strengthResistMult = 0.25f;
        public static float strengthDamageMult = 10f;
        public static float strengthSwingSpeedMult = 0f;
        public static float aetherRegenMult = 1f;
        public static float luckMult = 1f;
        public static float devotionTubeSpeedMult = .1f;
        public static float devotionSpawnSpeedMult = 1.2f;
        public static float devotionKnightSpeedMult = .02f;

        // Enemy variables
        public static float creepOneHealth = 100;
        /// <summary>
        /// Enemy types mostly share the same set of health, speed, experience and damage fields,
        /// with swing or reload speeds where the type uses them.
        /// </summary>
        public static float creepOneSwingSpeed = 60;
        public static float creepOneSpeed = .045f;
        public static int creepOneExp = 4;
        public static float creepOneDamage = 1f;

        public static float creepBetaHealth = 150;
        public static float creepBetaSwingSpeed = 90;
        public static float creepBetaSpeed = .15f;
        public static int creepBetaExp = 8;
        public static float creepBetaDamage = 1f;

        public static float creepTwoHealth = 500;
        public static float creepTwoSwingSpeed = 120;
        public static float creepTwoSpeed = .16f;
        public static int creepTwoExp = 100;
        public static float creepTwoDamage = 2f;

        public static float creepThreeHealth = 750;
        public static float creepThreeSwingSpeed = 150;
        public static float creepThreeSpeed = .17f;
        public static int creepThreeExp = 200;
        public static float creepThreeDamage = 3f;

        public static float warriorHealth = 200;
        public static float warriorSpeed = .17f;
        public static int warriorExp = 20;
        public static float warriorDamage = 3f;

        public static float spitterHealth = 100;
        public static float spitterReloadSpeed = 4.2f;
        public static float spitterSpeed = .03f;
        public static int spitterExp = 200;
        public static float spitterDamage = 10f;

        /// <summary>
        /// The exploder has no damage value here, and the ender has only a health multiplier and a
        /// speed.
        /// </summary>
        public static float exploderHealth = 5;
        public static float exploderSpeed = .2f;
        public static int exploderExp = 25;
        public static float titanHealth = 5000;
        public static float titanSpeed = .2f;
        public static int titanExp = 100;
        public static float titanDamage = 5f;

        public static float bruiserHealth = 7000;
        public static float bruiserSpeed = .125f;
        public static int bruiserExp = 100;
        public static float bruiserDamage = 5f;

        public static float enderHealthMult = 1.5f;
        public static float enderSpeed = .045f;

        public static float zKnightHealth = 10000;
        public static float zKnightSpeed = .1f;
        public static int zKnightExp = 0;
        public static float zKnightDamage = 5f;
    }
}
