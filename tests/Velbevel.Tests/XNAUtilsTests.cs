/*
 * Checks XNAUtils against worked numbers: that its heading matches the game's forward step, and
 * how its clamping, fading, collision and sphere helpers behave.
 */
using System;
using Microsoft.Xna.Framework;
using Velbevel;
using Xunit;

namespace Velbevel.Tests
{
    public class XNAUtilsTests
    {
        [Theory]
        [InlineData(10, 10)]
        [InlineData(-10, 10)]
        [InlineData(-10, -10)]
        [InlineData(10, -10)]
        [InlineData(0, 5)]
        public void StepAlongVectorToAngleClosesOnTarget(float x, float y)
        {
            Vector3 from = new Vector3(1, 2, 0);
            // Starting away from the origin shows that the angle depends only on the offset
            // between the points.
            Vector3 to = from + new Vector3(x, y, 0);
            float angle = XNAUtils.VectorToAngle(from, to);

            // The game's forward step: (0, v, 0) rotated about Z, read from the translation row.
            Matrix step = Matrix.CreateTranslation(0, 1, 0) * Matrix.CreateRotationZ(angle);
            Vector3 next = from + new Vector3(step.M41, step.M42, 0);

            // A unit step straight at the target shortens the distance by exactly 1.
            Assert.Equal(Vector3.Distance(from, to) - 1, Vector3.Distance(next, to), 3);
        }

        [Fact]
        public void IncrementAndClampRampsClampsAndLeavesOvershootAlone()
        {
            // 0.5 + 0.1 gives 0.6; 0.95 + 0.1 is clamped to 1.0; 1.0 is not above the max, so it
            // is clamped too; 1.51 is already above it, so it goes on to 1.511.
            Assert.Equal(0.6f, XNAUtils.IncrementAndClamp(0.5f, 0.1f, 1.0f), 5);
            Assert.Equal(1.0f, XNAUtils.IncrementAndClamp(0.95f, 0.1f, 1.0f));
            Assert.Equal(1.0f, XNAUtils.IncrementAndClamp(1.0f, 0.001f, 1.0f));
            Assert.Equal(1.511f, XNAUtils.IncrementAndClamp(1.51f, 0.001f, 1.0f), 5);
        }

        [Fact]
        public void FadeColourDimsEachChannelDownToZeroAndKeepsAlpha()
        {
            // 0.1 of full brightness is about 25 steps: 255 falls to 229, 100 to 74 and 1 stops at
            // 0, while alpha stays at 200.
            Color faded = XNAUtils.FadeColour(new Color(255, 100, 1, 200), 0.1f);

            Assert.Equal(new Color(229, 74, 0, 200), faded);
        }

        [Fact]
        public void CollideSQRTIsStrictAtTheSumOfRadii()
        {
            Vector3 a = new Vector3(0, 0, 0);
            // A distance of exactly 3, equal to the sum of the radii, is no hit; 2.99 is a hit;
            // (2, 2.3) is about 3.05 away, so it misses even though each axis is under 3.
            Assert.False(XNAUtils.CollideSQRT(1, a, 2, new Vector3(3, 0, 0)));
            Assert.True(XNAUtils.CollideSQRT(1, a, 2, new Vector3(0, 2.99f, 0)));
            Assert.False(XNAUtils.CollideSQRT(1, a, 2, new Vector3(2, 2.3f, 0)));
        }

        [Fact]
        public void TransformBoundingSphereScalesByLargestAxisAndMoves()
        {
            BoundingSphere sphere = new BoundingSphere(new Vector3(1, 0, 0), 2);
            // Scaling comes first: the centre (1, 0, 0) becomes (0.5, 0, 0) and is then moved to
            // (10.5, 20, 30), and the radius 2 is multiplied by the largest scale, 3, giving 6.
            Matrix world = Matrix.CreateScale(0.5f, 3f, 1f) * Matrix.CreateTranslation(10, 20, 30);

            BoundingSphere moved = XNAUtils.TransformBoundingSphere(sphere, world);

            Assert.Equal(new Vector3(10.5f, 20, 30), moved.Center);
            Assert.Equal(6f, moved.Radius, 4);
        }
    }
}
