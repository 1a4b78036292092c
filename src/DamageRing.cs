/*
 * Pools short-lived circular damage areas for the physics system. AddRing fills the next free slot
 * of a fixed array of 1024 preallocated rings. Update hands every filled slot to physics.AddBody
 * and then empties the pool, so each added ring is submitted by the next Update only. Initialize
 * registers the handlers physics calls when a ring body overlaps a knight, zombie or crypt body.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Zombiez
{
    class DamageRing
    {
        /// <summary>
        /// Its owner is this ring, which lets a collision handler get back to the DamageRing from
        /// the Body it is given.
        /// </summary>
        public Body body;
        public float damage;
        public object source;
        public bool filled;
        public DamageRing()
        {
            // Non-physical so it reports overlaps without pushing anything; kDamage is the type the
            // barn registers collision handlers for.
            body = new Body(this);
            body.physical = false;
            body.type = (uint)BodyType.kDamage;
        }
        public static void KnightCollisionHandler(Body b0, Body b1) {
            // The pair can arrive in either order, so the owner types pick out which body is the
            // ring and which is the target.
            DamageRing damageBody = b0.owner is DamageRing ? b0.owner as DamageRing : b1.owner as DamageRing;
            Knight knight = b0.owner is Knight ? b0.owner as Knight : b1.owner as Knight;
            object source = damageBody.source;
        }
        public static void ZombieCollisionHandler(Body b0, Body b1) {
            DamageRing damageBody = b0.owner is DamageRing ? b0.owner as DamageRing : b1.owner as DamageRing;
            Zombie zombie = b0.owner is Zombie ? b0.owner as Zombie : b1.owner as Zombie;
            object source = damageBody.source;
        }
        public static void CryptCollisionHandler(Body b0, Body b1) {
            DamageRing damageBody = b0.owner is DamageRing ? b0.owner as DamageRing : b1.owner as DamageRing;
            Crypt crypt = b0.owner is Crypt ? b0.owner as Crypt : b1.owner as Crypt;
            object source = damageBody.source;
        }
    }

    class DamageRingBarn
    {
        const int kMaxRings = 1024;
        DamageRing[] rings;
        int count;
        public DamageRingBarn()
        {
            rings = new DamageRing[kMaxRings];
            for (int x = 0; x < kMaxRings; x++)
                rings[x] = new DamageRing();
            count = 0;
        }
        public void AddRing(float x, float y, float rad, uint collides, float damage, bool filled, object source)
        {
            // Once 1024 rings are pending, further rings are logged and dropped until the next
            // Update empties the pool.
            if (count >= kMaxRings){
                Console.Out.WriteLine("DamageRing overflow!");
                return;
            }
            rings[count].body.pos.X = x;
            rings[count].body.pos.Y = y;
            rings[count].body.rad = rad;
            // collides is a bit mask of BodyType matched against body types, as wired in
            // Initialize.
            rings[count].body.collides = collides;
            rings[count].damage = damage;
            rings[count].filled = filled;
            rings[count].source = source;
            ++count;
        }
        public void Initialize(Physics physics)
        {
            // Each handler pairs the ring type with one target type; a new target type needs its own
            // handler here.
            physics.AddCollisionHandler((uint)BodyType.kDamage, (uint)BodyType.kKnight, DamageRing.KnightCollisionHandler);
            physics.AddCollisionHandler((uint)BodyType.kDamage, (uint)BodyType.kZombie, DamageRing.ZombieCollisionHandler);
            physics.AddCollisionHandler((uint)BodyType.kDamage, (uint)BodyType.kCrypt, DamageRing.CryptCollisionHandler);
        }
        public void Update(Physics physics)
        {
            for (int x = 0; x < count; x++)
                physics.AddBody(rings[x].body);
            // Resetting the count lets the next AddRing start again at slot 0.
            count = 0;
        }
    }
}
