/*
 * Runs one step of a fresh MistBarn with pushes queued by PushGrid, then compares each puff before
 * and after the step. Step places puff 0 about 18 units from the push centre and puff 1 far away.
 * Drift removes the part of the move that the puff's own velocity explains, which leaves only what
 * the push added.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Zombiez.Tests
{
    [Collection("Game")]
    public class MistTests
    {
        readonly GameFixture game;
        public MistTests(GameFixture game) { this.game = game; }

        const float kDt = 1.0f / 60.0f;
        static readonly Vector2 centre = new Vector2(400.0f, 400.0f);

        // A barn made as Battlefield makes it, with a puff beside the centre and one far off,
        // each with a long life left; then one step with the given pushes queued.
        Mist[] Step(System.Action<MistBarn> push, out Mist[] before)
        {
            Mist[] after = null;
            Mist[] start = null;
            game.Invoke(() =>
            {
                ContentList content = game.Game.contentList;
                MistBarn barn = new MistBarn(game.Game.GraphicsDevice, game.Battlefield.worldGraphics, content.simple, content.mist);
                barn.Initialize();
                Mist[] mists = GameFixture.Get<Mist[]>(barn, "mists");
                mists[0].pos = centre + new Vector2(-15.0f, 10.0f);
                mists[1].pos = new Vector2(100.0f, 650.0f);
                mists[0].life = mists[1].life = 100.0f;
                // A copy of the array is taken before the push and the step, so the two states can
                // be compared.
                start = (Mist[])mists.Clone();
                push(barn);
                barn.UpdateKick(kDt);
                barn.UpdateSync();
                after = mists;
            });
            before = start;
            return after;
        }

        static Vector2 Drift(Mist before, Mist after)
        {
            // For example, a velocity of (60, 0) over one sixtieth of a second explains a move of
            // 1, so a move of 1.2 leaves a drift of (0.2, 0).
            return after.pos - before.pos - kDt * before.vel;
        }

        [Fact]
        public void APushMovesNearPuffsItsWayAndLeavesFarOnesToDrift()
        {
            Mist[] before;
            Mist[] after = Step(barn => barn.PushGrid(centre, 40.0f, new Vector2(1.0f, 0.0f), 0.0f), out before);

            Vector2 near = Drift(before[0], after[0]);
            Assert.True(near.X > 0.1f);
            // The drift must lie mostly along the push, with X more than ten times the size of Y.
            Assert.True(near.X > 10.0f * System.Math.Abs(near.Y));
            Assert.True(Drift(before[1], after[1]).Length() < 0.0001f);
        }

        [Fact]
        public void AnExplosionsRepelDrivesNearPuffsAwayFromItsCentre()
        {
            Mist[] before;
            Mist[] after = Step(barn => barn.PushGrid(centre, 40.0f, Vector2.Zero, 3.0f), out before);

            Vector2 near = Drift(before[0], after[0]);
            // A positive dot product with the offset (-15, 10) from the centre means the puff was
            // driven away from the centre.
            Assert.True(Vector2.Dot(near, before[0].pos - centre) > 0.0f);
            Assert.True(Drift(before[1], after[1]).Length() < 0.0001f);
        }
    }
}
