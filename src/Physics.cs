/*
 * Steps a set of circular bodies: each Apply updates every body, finds nearby pairs through a
 * uniform grid rebuilt on every call, then repeatedly solves contact joints, added joints and the
 * bounding box. Bodies and joints sit in fixed-size arrays that AddBody and AddJoint fill and
 * Reset empties. Grid cells are linked lists threaded through bucketHeap, plus one list for bodies
 * that fit no cell. Close pairs become temporary contact joints, and overlapping pairs may call a
 * registered handler.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace Zombiez
{
    class Physics
    {
        /// <summary>
        /// Fixed capacities: AddBody and AddJoint write straight into arrays of these sizes, so
        /// adding past them throws.
        /// </summary>
        public const uint kMaxBodies = 3072;
        public const uint kMaxJoints = 30 * 1024;
        public const int kMaxBuckets = 64;
        public int solverIterations;
        public Vector2 boundMin;
        public Vector2 boundMax;
        public float hashSize;

        Body[] bodies;
        uint bodyCount;

        Joint[] joints;
        uint jointCount;

        /// <summary>
        /// Handlers are keyed by the OR of two type bit sets, so the order of the pair does not
        /// matter; types 1 and 4 give key 5 either way.
        /// </summary>
        Dictionary<uint, Action<Body, Body>> colHandlers;
        Body[] colBodies;
        Joint[] colJoints;
        /// <summary>
        /// Two ints per grid entry: a link to the next entry of the same list, then the index into
        /// colBodies; a link of 0 ends a list.
        /// </summary>
        int[] bucketHeap;
        int[] buckets;

        public Physics()
        {
            solverIterations = 2;
            boundMin = new Vector2(-1e12f);
            boundMax = new Vector2(1e12f);
            hashSize = 0;
            bodies = new Body[kMaxBodies];
            bodyCount = 0;
            joints = new Joint[kMaxJoints];
            jointCount = 0;
            colHandlers = new Dictionary<uint, Action<Body, Body>>();
            colBodies = new Body[kMaxBodies];
            colJoints = new Joint[kMaxJoints];
            bucketHeap = new int[kMaxBodies * 2];
            buckets = new int[kMaxBuckets * kMaxBuckets];
        }

        public void Reset()
        {
            for (uint i = 0; i < kMaxBodies; ++i)
            {
                bodies[i] = null;
            }
            bodyCount = 0;
            // Joints are not nulled here; resetting the count is enough because only the first
            // jointCount entries are read.
            jointCount = 0;
        }

        public void AddBody(Body b)
        {
            bodies[bodyCount++] = b;
        }

        public void AddJoint(Joint j)
        {
            joints[jointCount++] = j;
        }

        public void AddCollisionHandler(uint id0, uint id1, Action<Body, Body> handler)
        {
            colHandlers[id0 | id1] = handler;
        }

        void ApplyBoundary(Body b)
        {
            // Keeps the whole circle inside the bounds, not just its centre.
            b.pos.X = MathHelper.Clamp(b.pos.X, boundMin.X + b.rad, boundMax.X - b.rad);
            b.pos.Y = MathHelper.Clamp(b.pos.Y, boundMin.Y + b.rad, boundMax.Y - b.rad);
        }

        public void Apply()
        {
            /// 1) Update all bodies
            for (uint i = 0; i < bodyCount; ++i)
            {
                bodies[i].Update();
            }

            /// 2) Collision detection
            for (uint i = 0; i < bucketHeap.Length; ++i)
            {
                bucketHeap[i] = 0;
            }
            for (uint i = 0; i < buckets.Length; ++i)
            {
                buckets[i] = 0;
            }

            int bucketHeapIndex = 0;
            int outsideBucket = 0;

            Vector2 range = boundMax - boundMin;

            // Cells are at least range/64 wide so the 64 by 64 grid spans the bounds; with bounds
            // 0..640 and hashSize 0 each cell is 10 wide.
            float hashSize = Math.Max(this.hashSize, Math.Max(range.X, range.Y) / kMaxBuckets);
            float oneOverHashSize = 1.0f / hashSize;

            uint colBodyCount = 0;
            for (uint i = 0; i < bodyCount; ++i)
            {
                if (bodies[i].collides != 0)
                {
                    Vector2 bucket = (bodies[i].pos - this.boundMin) * oneOverHashSize;
                    int bucketX = (int)(bucket.X);
                    int bucketY = (int)(bucket.Y);

                    // Bodies wider than a cell, or centred outside the grid, go on the shared
                    // outside list, which every collidable body scans.
                    if (2.0f * bodies[i].rad > hashSize || bucketX < 0 || bucketX >= kMaxBuckets || bucketY < 0 || bucketY >= kMaxBuckets)
                    {
                        bucketHeap[bucketHeapIndex + 0] = outsideBucket;
                        bucketHeap[bucketHeapIndex + 1] = (int)colBodyCount;
                        outsideBucket = bucketHeapIndex;

                        bucketHeapIndex += 2;
                    }
                    else
                    {
                        // New entries are pushed at the list head, so buckets[] holds the most
                        // recent entry for that cell.
                        int bucketIndex = bucketX + bucketY * kMaxBuckets;
                        bucketHeap[bucketHeapIndex + 0] = buckets[bucketIndex];
                        bucketHeap[bucketHeapIndex + 1] = (int)colBodyCount;
                        buckets[bucketIndex] = bucketHeapIndex;

                        bucketHeapIndex += 2;
                    }
                    colBodies[colBodyCount++] = bodies[i];
                }
            }
            uint colJointCount = 0;
            for (uint i = 0; i < colBodyCount; ++i)
            {
                Body colBody = colBodies[i];

                // Bodies sit in the cell of their centre and are at most one cell wide, so the
                // scan covers the body's own extent widened by half a cell; with cell 10, boundMin
                // 0, x 25 and radius 3 it reads cells 1 through 3.
                int minBucketX = Math.Max(0, (int)((colBody.pos.X - colBody.rad - this.boundMin.X) * oneOverHashSize - 0.5f));
                int minBucketY = Math.Max(0, (int)((colBody.pos.Y - colBody.rad - this.boundMin.Y) * oneOverHashSize - 0.5f));

                int maxBucketX = Math.Min(kMaxBuckets - 1, (int)((colBody.pos.X + colBody.rad - this.boundMin.X) * oneOverHashSize + 0.5f));
                int maxBucketY = Math.Min(kMaxBuckets - 1, (int)((colBody.pos.Y + colBody.rad - this.boundMin.Y) * oneOverHashSize + 0.5f));

                ColDetBucketList(colBodies, (int)i, outsideBucket, ref colJointCount);
                for (int y = minBucketY; y <= maxBucketY; ++y)
                {
                    for (int x = minBucketX; x <= maxBucketX; ++x)
                    {
                        int bucketIndex = x + y * kMaxBuckets;
                        ColDetBucketList(colBodies, (int)i, buckets[bucketIndex], ref colJointCount);
                    }
                }
            }

            /// 3) Solve constraints
            for (uint i = 0; i < solverIterations; ++i)
            {
                /// Collisions
                for (uint j = 0; j < colJointCount; ++j)
                {
                    // Each solver pass applies contacts, then added joints, then bounds, so bounds
                    // have the last word within a pass; more passes bring the constraints closer
                    // to all holding at once.
                    colJoints[j].Apply();
                }

                // Other Joints
                for (uint j = 0; j < jointCount; ++j)
                {
                    joints[j].Apply();
                }

                // Boundaries
                for (uint j = 0; j < bodyCount; ++j)
                {
                    ApplyBoundary(bodies[j]);
                }
            }
        }

        /// <summary>
        /// Walks one bucket list and pairs body outBodyIdx with each body at an index above it, so
        /// each pair is tested once from the lower index and no body with itself.
        /// </summary>
        void ColDetBucketList(Body[] colBodies, int outBodyIdx, int heapIdx, ref uint colJointCount)
        {
            while (heapIdx != 0)
            {
                int inBodyIdx = bucketHeap[heapIdx + 1];
                heapIdx = bucketHeap[heapIdx];

                if (inBodyIdx > outBodyIdx)
                {
                    Body outBody = colBodies[outBodyIdx];
                    Body inBody = colBodies[inBodyIdx];

                    // A pair is tested when either body's type bits appear in the other's collides
                    // mask.
                    if ((outBody.type & inBody.collides) != 0 || (inBody.type & outBody.collides) != 0)
                    {
                        float dX = outBody.pos.X - inBody.pos.X;
                        float dY = outBody.pos.Y - inBody.pos.Y;
                        float rSum = outBody.rad + inBody.rad;
                        float distSq = dX * dX + dY * dY;

                        // 2.25 is 1.5 squared: pairs within one and a half times their radius sum
                        // get a contact joint before touching, while handlers fire only on real
                        // overlap.
                        if (distSq <= 2.25f * rSum * rSum)
                        {
                            // A contact with a min length of the radius sum and a huge max only
                            // pushes bodies apart; once colJoints is full, further contacts are
                            // dropped for this step.
                            if (outBody.physical && inBody.physical && colJointCount < colJoints.Length)
                            {
                                colJoints[colJointCount].b0 = outBody;
                                colJoints[colJointCount].b1 = inBody;
                                colJoints[colJointCount].minLength = outBody.rad + inBody.rad;
                                colJoints[colJointCount].maxLength = 1e24f;
                                colJointCount++;
                            }
                            if (distSq <= rSum * rSum && colHandlers.ContainsKey(outBody.type | inBody.type))
                            {
                                colHandlers[outBody.type | inBody.type](outBody, inBody);
                            }
                        }
                    }
                }
            }
        }
    }
}
