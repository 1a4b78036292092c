/*
 * Stores one projectile's state: position, unit heading, speed, radius, width, damage and
 * maxDamage, life, piercing and splashing flags, and a team flag, all exposed through get/set
 * properties. Nothing here moves the projectile or changes its life over time; callers update
 * Position and Life through the setters, and the heading is derived once at construction.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zombiez
{
    class Missile
    {
        // Missle attributes.
        Vector2 origin;
        Vector2 dir;
        Vector2 normal;
        Vector2 position;
        float speed;
        float radius;
        float width;
        float damage;
        float maxDamage;
        float life;
        bool piercing;
        bool splashing;
        int team;
        TeamFlag flag;

        /// <summary>
        /// Sets width but leaves maxDamage at 0 and flag at its default; the other constructor does
        /// the reverse.
        /// </summary>
        public Missile(Vector2 origin, Vector2 dir, float speed, float radius, float width, float damage, bool piercing) {
            position = origin;
            this.dir = dir;
            this.speed = speed;
            this.radius = radius;
            this.width = width;
            this.damage = damage;
            this.piercing = piercing;
            // Life starts at 10 in both constructors and splashing starts false; only the setters
            // change them.
            this.life = 10.0f;
            // dir is used as a target point, not a direction: origin (0,0) and dir (3,4) give
            // normal (0.6,0.8). The two points must differ for Normalize to give a unit vector.
            Vector2 d = dir - origin;
            normal = Vector2.Normalize(d);
        }

        public Missile(Vector2 origin, Vector2 dir, float speed, float radius, float damage, float maxDamage, bool piercing, TeamFlag flag)
        {
            position = origin;
            this.dir = dir;
            this.speed = speed;
            this.radius = radius;
            this.damage = damage;
            this.maxDamage = maxDamage;
            this.piercing = piercing;
            this.flag = flag;
            this.life = 10.0f;
            Vector2 d = dir - origin;
            normal = Vector2.Normalize(d);
        }

        public Vector2 Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        public Vector2 Normal {
            get { return this.normal; }
            set { this.normal = value; }
        }

        public float Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }

        public float Radius {
            get { return this.radius; }
            set { this.radius = value; }
        }

        public float Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        public float Damage {
            get { return this.damage; }
            set { this.damage = value; }
        }

        public float MaxDamage
        {
            get { return this.maxDamage; }
            set { this.maxDamage = value; }
        }

        public float Life {
            get { return this.life; }
            set { this.life = value; }
        }

        public bool Piercing {
            get { return this.piercing; }
            set { this.piercing = value; }
        }

        public bool Splashing {
            get { return this.splashing; }
            set { this.splashing = value; }
        }

        public TeamFlag Flag
        {
            get { return this.flag; }
            set { this.flag = value; }
        }
    }
}
