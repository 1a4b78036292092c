/*
 * Tests Physics and Body without the game: overlapping bodies separated according to mass,
 * collision handlers chosen by type pair, the collides mask, and one Body.Update step.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Zombiez.Tests
{
    public class PhysicsTests
    {
        /// <summary>
        /// pos and oldPos are equal, so the body starts with no velocity.
        /// </summary>
        static Body MakeBody(object owner, uint type, float x, float mass)
        {
            Body body = new Body(owner);
            body.type = type;
            body.collides = (uint)BodyType.kAll;
            body.rad = 10.0f;
            body.mass = mass;
            body.pos = body.oldPos = new Vector2(x, 0.0f);
            return body;
        }

        [Fact]
        public void OverlappingBodiesArePushedApartTheLighterFurtherAndTheirHandlerRuns()
        {
            Physics physics = new Physics();
            Body heavy = MakeBody("knight", (uint)BodyType.kKnight, 0.0f, 3.0f);
            // The centres are 10 apart and each radius is 10, so the bodies overlap by 10 of the
            // 20 they need.
            Body light = MakeBody("zombie", (uint)BodyType.kZombie, 10.0f, 1.0f);
            object met = null;
            physics.AddCollisionHandler((uint)BodyType.kZombie, (uint)BodyType.kKnight, (b0, b1) => met = b0.owner + "+" + b1.owner);
            // No body is paired with itself.
            bool self = false;
            physics.AddCollisionHandler((uint)BodyType.kZombie, (uint)BodyType.kZombie, (b0, b1) => self = true);
            physics.AddBody(heavy);
            physics.AddBody(light);

            physics.Apply();

            Assert.True(light.pos.X - heavy.pos.X > 19.0f);
            // The light body's move to the right must be more than twice the heavy body's move to
            // the left.
            Assert.True(light.pos.X - 10.0f > 2.0f * (0.0f - heavy.pos.X));
            // Either argument order passes, so the test only fixes that the knight-zombie handler
            // ran.
            Assert.True(met is "knight+zombie" || met is "zombie+knight");
            Assert.False(self);
        }

        [Fact]
        public void ABodyThatCollidesWithNothingMeetsNothing()
        {
            Physics physics = new Physics();
            Body a = MakeBody("a", (uint)BodyType.kKnight, 0.0f, 1.0f);
            Body b = MakeBody("b", (uint)BodyType.kZombie, 5.0f, 1.0f);
            a.collides = 0;
            // With both masks at 0, the bodies are 5 apart and overlapping, yet they are neither
            // moved nor reported.
            b.collides = 0;
            bool met = false;
            physics.AddCollisionHandler((uint)BodyType.kKnight, (uint)BodyType.kZombie, (b0, b1) => met = true);
            physics.AddBody(a);
            physics.AddBody(b);

            physics.Apply();

            Assert.False(met);
            Assert.Equal(0.0f, a.pos.X);
            Assert.Equal(5.0f, b.pos.X);
        }

        [Fact]
        public void AStepKeepsAllButTheDragShareOfTheLastStep()
        {
            Body body = new Body(null);
            body.drag = 0.25f;
            body.oldPos = new Vector2(0.0f, 0.0f);
            body.pos = new Vector2(4.0f, 8.0f);

            // Worked step: the last move (4, 8) is kept at 1 - 0.25 = 0.75, giving (4, 8) + (3, 6)
            // = (7, 14), and oldPos takes the previous pos.
            body.Update();

            Assert.Equal(new Vector2(4.0f, 8.0f), body.oldPos);
            Assert.Equal(new Vector2(7.0f, 14.0f), body.pos);
        }
    }
}
