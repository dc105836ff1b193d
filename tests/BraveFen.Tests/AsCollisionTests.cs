using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace BraveFen.Tests
{
    /// <summary>
    /// Hit and miss cases of the collision queries, grouped by shape pair. Expected points come
    /// from the geometry of each case, worked out by hand.
    /// </summary>
    public class AsCollisionTests
    {
        static Vector3 V(float x, float y, float z)
        {
            return new Vector3(x, y, z);
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, "expected " + expected + " but got " + actual);
        }

        // The triangle (0,0,0) (2,0,0) (0,2,0); PlaneNormal gives it the normal (0,0,-1).
        static Vector3 t0 = V(0, 0, 0), t1 = V(2, 0, 0), t2 = V(0, 2, 0), tn = V(0, 0, -1);

        #region Point and line

        [Theory]
        // Foot of the perpendicular inside the segment (0,0,0)-(2,0,0).
        [InlineData(1, 1, true, 1)]
        // Beyond B: a miss, but the unclamped foot is still written.
        [InlineData(3, 1, false, 3)]
        public void LineDotProjectsOntoTheSegment(float px, float py, bool hit, float footX)
        {
            Vector3 a = V(0, 0, 0), b = V(2, 0, 0), p = V(px, py, 0), foot;

            Assert.Equal(hit, AsCollision.Line_Dot(ref a, ref b, ref p, out foot));
            Near(V(footX, 0, 0), foot);
        }

        [Fact]
        public void DotQueriesOnDegenerateSegmentAndRay()
        {
            Vector3 a = V(1, 1, 1), p = V(5, 5, 5), foot;
            Assert.True(AsCollision.Line_Dot(ref a, ref a, ref p, out foot));
            Near(a, foot);

            // The direction need not be unit length.
            Near(V(1, 3, 0), AsCollision.Ray_Dot(V(1, 0, 0), V(0, 2, 0), V(5, 3, 0)));
        }

        [Theory]
        // B crosses over A's middle one unit higher.
        [InlineData(0, -1, 1, 0, 1, 1, true, 0, 0, 0, 0, 0, 1)]
        // B's nearest point lies beyond its start: a miss that still gives the line points.
        [InlineData(0, 2, 1, 0, 3, 1, false, 0, 0, 0, 0, 0, 1)]
        // Parallel: A's and B's end points come back.
        [InlineData(-1, 1, 0, 1, 1, 0, false, 1, 0, 0, 1, 1, 0)]
        // B is a single point above A's middle.
        [InlineData(0, 1, 0, 0, 1, 0, true, 0, 0, 0, 0, 1, 0)]
        public void LineLineFindsTheClosestPair(float bax, float bay, float baz, float bbx, float bby, float bbz,
            bool hit, float apx, float apy, float apz, float bpx, float bpy, float bpz)
        {
            Vector3 aP, bP;

            Assert.Equal(hit, AsCollision.Line_Line(V(-1, 0, 0), V(1, 0, 0), V(bax, bay, baz), V(bbx, bby, bbz), out aP, out bP));
            Near(V(apx, apy, apz), aP);
            Near(V(bpx, bpy, bpz), bP);
        }

        [Fact]
        public void RayRayUsesTheWholeLines()
        {
            Vector3 aP, bP;
            Assert.True(AsCollision.Ray_Ray(V(0, 0, 0), V(1, 0, 0), V(5, -3, 1), V(0, 1, 0), out aP, out bP));
            Near(V(5, 0, 0), aP);
            Near(V(5, 0, 1), bP);

            Assert.False(AsCollision.Ray_Ray(V(0, 0, 0), V(1, 0, 0), V(5, -3, 1), V(-2, 0, 0), out aP, out bP));
            Near(V(0, 0, 0), aP);
            Near(V(5, -3, 1), bP);
        }

        #endregion

        #region Plane

        [Theory]
        // The plane y=0. Crossing a quarter of the way, along and against the normal.
        [InlineData(0, -1, 4, 3, true, 1, 0)]
        [InlineData(4, 3, 0, -1, true, 1, 0)]
        // Stops short of the plane: the crossing of the whole line is still given.
        [InlineData(0, 1, 0, 3, false, 0, 0)]
        [InlineData(0, 3, 0, 1, false, 0, 0)]
        public void LinePlaneGivesTheCrossing(float ax, float ay, float bx, float by, bool hit, float px, float py)
        {
            Vector3 a = V(ax, ay, 0), b = V(bx, by, 0), planePos = V(7, 0, 7), n = V(0, 1, 0), p;

            Assert.Equal(hit, AsCollision.Line_Plane(ref a, ref b, ref planePos, ref n, out p));
            Near(V(px, py, 0), p);
        }

        [Fact]
        public void RayPlaneAndDotPlane()
        {
            Vector3 planePos = V(0, 0, 0), n = V(0, 1, 0), p;
            Vector3 origin = V(3, 2, 0), away = V(0, 1, 0), along = V(1, 0, 0), slant = V(1, -1, 0);

            // A crossing behind the origin still counts.
            Assert.True(AsCollision.Ray_Plane(ref origin, ref away, ref planePos, ref n, out p));
            Near(V(3, 0, 0), p);
            Assert.True(AsCollision.Ray_Plane(ref origin, ref slant, ref planePos, ref n, out p));
            Near(V(5, 0, 0), p);
            Assert.False(AsCollision.Ray_Plane(ref origin, ref along, ref planePos, ref n, out p));

            Assert.Equal(-3, AsCollision.Dot_Plane(V(1, -3, 1), planePos, n));
        }

        [Theory]
        // Half-sizes (1,2,3) against y=0, so the box reaches 2 either side of its centre.
        [InlineData(0.5f, true, 1.5f)]
        [InlineData(-0.5f, true, 2.5f)]
        [InlineData(2f, false, 0f)]
        public void AabbPlaneGivesThePushOut(float y, bool hit, float length)
        {
            AsCollision.AABB box = new AsCollision.AABB { pos = V(5, y, 5), lengthX = 1, lengthY = 2, lengthZ = 3 };
            Vector3 planePos = V(0, 0, 0), n = V(0, 1, 0);
            float pushOut;

            Assert.Equal(hit, AsCollision.AABB_Plane(ref box, ref planePos, ref n, out pushOut));
            Assert.Equal(length, pushOut, 4);
        }

        [Theory]
        // A unit cube turned 45° about Z reaches √2 above and below its centre.
        [InlineData(1.3f, true)]
        [InlineData(1.5f, false)]
        public void ObbPlaneUsesTheRotatedAxes(float y, bool hit)
        {
            AsCollision.OBB obb = new AsCollision.OBB { pos = V(0, y, 0), lengthX = 1, lengthY = 1, lengthZ = 1,
                rot = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.PiOver4) };
            obb.Update();
            AsCollision.OBB_EX obbEx = new AsCollision.OBB_EX();
            obbEx.Copy(ref obb);
            Vector3 planePos = V(0, 0, 0), n = V(0, 1, 0);
            float length, lengthEx;

            Assert.Equal(hit, AsCollision.OBB_Plane(ref obb, ref planePos, ref n, out length));
            Assert.Equal(hit, AsCollision.OBB_EX_Plane(ref obbEx, ref planePos, ref n, out lengthEx));
            Assert.Equal(Math.Sqrt(2) - y, length, 4);
            Assert.Equal(Math.Sqrt(2) - y, lengthEx, 4);
        }

        #endregion

        #region Triangle

        [Theory]
        // From the front (det > 0) and from the back (det < 0).
        [InlineData(0.5f, 0.5f, 5, 0, 0, -1, true)]
        [InlineData(0.5f, 0.5f, -5, 0, 0, 1, true)]
        [InlineData(1.5f, 1.5f, 5, 0, 0, -1, false)]
        [InlineData(-0.5f, 0.5f, 5, 0, 0, -1, false)]
        [InlineData(0.5f, -0.5f, 5, 0, 0, -1, false)]
        [InlineData(0.5f, 0.5f, 5, 1, 0, 0, false)]
        public void RayTriangleHitsInsideOnly(float ox, float oy, float oz, float dx, float dy, float dz, bool hit)
        {
            Vector3 origin = V(ox, oy, oz), dir = V(dx, dy, dz), p;

            Assert.Equal(hit, AsCollision.Ray_Triangle(ref origin, ref dir, ref t0, ref t1, ref t2, out p));
            if (hit)
            {
                Near(V(ox, oy, 0), p);
            }
        }

        [Theory]
        [InlineData(0.5f, 0.5f, 1, -1, true)]
        [InlineData(0.5f, 0.5f, -1, 1, true)]
        // Stops short of the face, or passes beside it.
        [InlineData(0.5f, 0.5f, 3, 1, false)]
        [InlineData(1.5f, 1.5f, 1, -1, false)]
        public void LineTriangleNeedsTheSegmentToPierce(float x, float y, float z0, float z1, bool hit)
        {
            Vector3 l0 = V(x, y, z0), l1 = V(x, y, z1), p;

            Assert.Equal(hit, AsCollision.Line_Triangle(ref l0, ref l1, ref t0, ref t1, ref t2, out p));
            if (hit)
            {
                Near(V(x, y, 0), p);
            }
        }

        [Theory]
        [InlineData(0.5f, 0.5f, 7, true)]
        [InlineData(1.5f, 1.5f, 0, false)]
        [InlineData(-0.1f, 1, 0, false)]
        public void DotTriangleTestsThePrism(float x, float y, float z, bool inside)
        {
            Vector3 p = V(x, y, z);

            Assert.Equal(inside, AsCollision.Dot_Triangle(ref p, ref t0, ref t1, ref t2));
        }

        [Theory]
        // U stands in the plane y=0.5 and crosses V's plane along x from 0.5 to 5 (V spans 0..1.5 there).
        [InlineData(0.5f, 0.5f, -1, 0.5f, 0.5f, 1, 5, 0.5f, 0, true)]
        // The same, moved so the crossing starts at x=2.5, past V's hypotenuse.
        [InlineData(2.5f, 0.5f, -1, 2.5f, 0.5f, 1, 5, 0.5f, 0, false)]
        // Wholly above V's plane.
        [InlineData(0, 0, 1, 2, 0, 2, 0, 2, 3, false)]
        // In V's plane: edges crossing, U inside V, U apart.
        [InlineData(0.5f, 0.5f, 0, 3, 0.5f, 0, 0.5f, 3, 0, true)]
        [InlineData(0.2f, 0.2f, 0, 0.6f, 0.2f, 0, 0.2f, 0.6f, 0, true)]
        [InlineData(3, 3, 0, 4, 3, 0, 3, 4, 0, false)]
        public void TriangleTriangle(float ax, float ay, float az, float bx, float by, float bz, float cx, float cy, float cz, bool hit)
        {
            Vector3 u0 = V(ax, ay, az), u1 = V(bx, by, bz), u2 = V(cx, cy, cz);

            Assert.Equal(hit, AsCollision.Triangle_Triangle(ref t0, ref t1, ref t2, ref u0, ref u1, ref u2));
            Assert.Equal(hit, AsCollision.Triangle_Triangle(ref u0, ref u1, ref u2, ref t0, ref t1, ref t2));
        }

        #endregion

        #region Sphere

        [Theory]
        // Segment (0,0,0)-(2,0,0): the point is the foot of the centre on the line.
        [InlineData(1, 1, 1.5f, true, 1)]
        [InlineData(1, 1, 0.9f, false, 0)]
        // The end (2,0,0) lies inside a sphere whose centre projects past it.
        [InlineData(3, 0, 1.5f, true, 3)]
        [InlineData(5, 0, 1, false, 0)]
        public void LineSphere(float cx, float cy, float r, bool hit, float px)
        {
            Vector3 p;

            Assert.Equal(hit, AsCollision.Line_Sphere(V(0, 0, 0), V(2, 0, 0), V(cx, cy, 0), r, out p));
            if (hit)
            {
                Near(V(px, 0, 0), p);
            }
        }

        [Fact]
        public void LineSphereWithASinglePointIsStrict()
        {
            Vector3 p;
            Assert.True(AsCollision.Line_Sphere(V(0.5f, 0, 0), V(0.5f, 0, 0), V(0, 0, 0), 1, out p));
            Assert.False(AsCollision.Line_Sphere(V(1, 0, 0), V(1, 0, 0), V(0, 0, 0), 1, out p));
        }

        [Theory]
        // On the face's front (-Z) side, near each edge, and out of reach.
        [InlineData(0.5f, 0.5f, -0.5f, 1, true, 0.5f, 0.5f, 0)]
        [InlineData(1, -0.5f, -0.5f, 0.8f, true, 1, 0, 0)]
        [InlineData(1.5f, 1.5f, 0, 0.8f, true, 1, 1, 0)]
        [InlineData(-0.5f, 1, 0, 0.8f, true, 0, 1, 0)]
        [InlineData(1, -0.5f, -0.5f, 0.6f, false, 0, 0, 0)]
        [InlineData(0.5f, 0.5f, -3, 1, false, 0, 0, 0)]
        // Far behind the face, on its +Z side.
        [InlineData(0.5f, 0.5f, 3, 1, false, 0, 0, 0)]
        public void SphereTriangle(float cx, float cy, float cz, float r, bool hit, float px, float py, float pz)
        {
            Vector3 centre = V(cx, cy, cz), p, pb;
            BoundingSphere sphere = new BoundingSphere(centre, r);

            Assert.Equal(hit, AsCollision.Sphere_Triangle(ref centre, r, ref t0, ref t1, ref t2, ref tn, out p));
            Assert.Equal(hit, AsCollision.Sphere_Triangle(ref sphere, ref t0, ref t1, ref t2, ref tn, out pb));
            if (hit)
            {
                Near(V(px, py, pz), p);
                Near(V(px, py, pz), pb);
            }
        }

        #endregion

        #region Boxes

        [Theory]
        // Two unit boxes: touching counts, any gap on one axis misses.
        [InlineData(2, 0, 0, true)]
        [InlineData(2.1f, 0, 0, false)]
        [InlineData(0, 2.1f, 0, false)]
        [InlineData(1, 1, 2.1f, false)]
        public void AabbAabb(float x, float y, float z, bool hit)
        {
            AsCollision.AABB a = new AsCollision.AABB { lengthX = 1, lengthY = 1, lengthZ = 1 };
            AsCollision.AABB b = new AsCollision.AABB { pos = V(x, y, z), lengthX = 1, lengthY = 1, lengthZ = 1 };

            Assert.Equal(hit, AsCollision.AABB_AABB(ref a, ref b));
        }

        [Theory]
        // Box (-1,-1,-1)-(1,1,1). Start inside; enter through -X, +Y, -Z, +Z.
        [InlineData(0.5f, 0, 0, 9, 9, 9, true, 0.5f, 0, 0)]
        [InlineData(-3, 0, 0, 3, 0, 0, true, -1, 0, 0)]
        [InlineData(0, 3, 0, 0, -3, 0, true, 0, 1, 0)]
        [InlineData(0.5f, 0, -3, 0.5f, 0, 3, true, 0.5f, 0, -1)]
        [InlineData(0, 0.5f, 3, 0, 0.5f, -3, true, 0, 0.5f, 1)]
        // Misses the -X face above the box, then enters through the top at x = -1.5 + 2/3.
        [InlineData(-1.5f, 3, 0, 0.5f, -3, 0, true, -0.8333333f, 1, 0)]
        // Both ends beyond the same face; a line passing above the corner (-1,1).
        [InlineData(2, 0, 0, 3, 0, 0, false, 0, 0, 0)]
        [InlineData(-2, 0.5f, 0, 0.5f, 3, 0, false, 0, 0, 0)]
        public void LineBoxGivesTheEntryPoint(float ax, float ay, float az, float bx, float by, float bz,
            bool hit, float px, float py, float pz)
        {
            Vector3 l0 = V(ax, ay, az), l1 = V(bx, by, bz), min = V(-1, -1, -1), max = V(1, 1, 1), p;

            Assert.Equal(hit, AsCollision.Line_Box(ref l0, ref l1, ref min, ref max, out p));
            if (hit)
            {
                Near(V(px, py, pz), p);
            }
        }

        [Theory]
        // Box A: half-sizes (1,1,1), turned aRot° about Z. Box B: the same size, turned bRot° about
        // Y, at (x,0,0). Plain boxes apart along X; A turned reaches √2 but B's face is at x-1;
        // edge against edge, the gap is x - 2√2.
        [InlineData(0, 0, 2.1f, false)]
        [InlineData(45, 0, 3, false)]
        [InlineData(45, 0, 2.3f, true)]
        [InlineData(45, 45, 2.9284f, false)]
        [InlineData(45, 45, 2.7284f, true)]
        public void ObbObbSeparatingAxes(float aRot, float bRot, float x, bool hit)
        {
            AsCollision.OBB a = new AsCollision.OBB { lengthX = 1, lengthY = 1, lengthZ = 1,
                rot = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathHelper.ToRadians(aRot)) };
            AsCollision.OBB b = new AsCollision.OBB { pos = V(x, 0, 0), lengthX = 1, lengthY = 1, lengthZ = 1,
                rot = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.ToRadians(bRot)) };
            a.Update();
            b.Update();
            AsCollision.OBB_EX aEx = new AsCollision.OBB_EX(), bEx = new AsCollision.OBB_EX();
            aEx.Copy(ref a);
            bEx.Copy(ref b);

            Assert.Equal(hit, AsCollision.OBB_OBB(ref a, ref b));
            Assert.Equal(hit, AsCollision.OBB_OBB(ref b, ref a));
            Assert.Equal(hit, AsCollision.OBB_EX_OBB_EX(ref aEx, ref bEx));
            Assert.Equal(hit, AsCollision.OBB_EX_OBB_EX(ref bEx, ref aEx));
        }

        [Theory]
        // A thin box (half 0.25, 0.25, 1) whose corners stand inside the triangle, crossing its
        // plane; then off the plane, and beside the triangle.
        [InlineData(0.5f, 0.5f, -0.5f, true)]
        [InlineData(0.5f, 0.5f, -3, false)]
        [InlineData(3, 3, 0, false)]
        public void BoxTriangle(float x, float y, float z, bool hit)
        {
            AsCollision.AABB aabb = new AsCollision.AABB { pos = V(x, y, z), lengthX = 0.25f, lengthY = 0.25f, lengthZ = 1 };
            aabb.Update();
            AsCollision.OBB obb = new AsCollision.OBB { pos = aabb.pos, lengthX = 0.25f, lengthY = 0.25f, lengthZ = 1, rot = Quaternion.Identity };
            obb.Update();
            AsCollision.OBB_EX obbEx = new AsCollision.OBB_EX();
            obbEx.Copy(ref obb);
            float length;

            Assert.Equal(hit, AsCollision.AABB_Triangle(ref aabb, ref t0, ref t1, ref t2, out length));
            if (hit)
            {
                // The centre is 0.5 in front of the plane and the box reaches 1 along the normal.
                Assert.Equal(0.5f, length, 4);
            }
            Assert.Equal(hit, AsCollision.OBB_Triangle(ref obb, ref t0, ref t1, ref t2, out length));
            Assert.Equal(hit, AsCollision.OBB_EX_Triangle(ref obbEx, ref t0, ref t1, ref t2, out length));
        }

        [Theory]
        // A unit box at the origin under an upright triangle spanning y 2..6 in z=0. Only a top
        // corner raised by an offset reaches into it: the left one at x=-1, the right at x=1.
        [InlineData(0, 0, false)]
        [InlineData(2, 0, true)]
        [InlineData(0, 2, true)]
        public void ObbExTopOffsetsRaiseTheTopCorners(float left, float right, bool hit)
        {
            AsCollision.OBB_EX obb = new AsCollision.OBB_EX { lengthX = 1, lengthY = 1, lengthZ = 1, rot = Quaternion.Identity,
                xLeftTopOffset = left, xRightTopOffset = right };
            obb.Update();
            Vector3 v0 = V(-4, 2, 0), v1 = V(4, 2, 0), v2 = V(0, 6, 0);
            float length;

            Assert.Equal(hit, AsCollision.OBB_EX_Triangle(ref obb, ref v0, ref v1, ref v2, out length));
        }

        #endregion

        #region Capsule

        [Theory]
        // Capsule A (0,0,0)-(4,0,0) radius 0.5 against capsule B, radius 0.5.
        // Crossing above the middle, closer than 1 and further.
        [InlineData(2, -2, 0.8f, 2, 2, 0.8f, true, 2, 0, 0, 2, 0, 0.8f)]
        [InlineData(2, -2, 1.2f, 2, 2, 1.2f, false, 0, 0, 0, 0, 0, 0)]
        // Parallel beside A: B's start projects onto A.
        [InlineData(1, 0.8f, 0, 3, 0.8f, 0, true, 1, 0, 0, 1, 0.8f, 0)]
        // End to end along the axis.
        [InlineData(4.6f, 0, 0, 6, 0, 0, true, 4, 0, 0, 4.6f, 0, 0)]
        public void CapsuleCapsule(float bax, float bay, float baz, float bbx, float bby, float bbz,
            bool hit, float apx, float apy, float apz, float bpx, float bpy, float bpz)
        {
            AsCollision.Capsule a = new AsCollision.Capsule(V(0, 0, 0), V(4, 0, 0), 0.5f);
            AsCollision.Capsule b = new AsCollision.Capsule(V(bax, bay, baz), V(bbx, bby, bbz), 0.5f);
            Vector3 aP, bP;

            Assert.Equal(hit, AsCollision.Capsule_Capsule(ref a, ref b, out aP, out bP));
            if (hit)
            {
                Near(V(apx, apy, apz), aP);
                Near(V(bpx, bpy, bpz), bP);
            }
        }

        [Theory]
        // Capsule (0,0,0)-(4,0,0) radius 0.5 against a sphere of radius 0.5: at an end (midway
        // point), beside the body (foot on the axis), too far beside, past the far end.
        [InlineData(-0.8f, 0, true, -0.4f, 0)]
        [InlineData(2, 0.9f, true, 2, 0)]
        [InlineData(2, 1.1f, false, 0, 0)]
        [InlineData(5.5f, 0, false, 0, 0)]
        public void CapsuleSphere(float x, float y, bool hit, float px, float py)
        {
            AsCollision.Capsule capsule = new AsCollision.Capsule(V(0, 0, 0), V(4, 0, 0), 0.5f);
            AsCollision.Sphere sphere = new AsCollision.Sphere(V(x, y, 0), 0.5f);
            Vector3 p;

            Assert.Equal(hit, AsCollision.Capsule_Sphere(ref capsule, ref sphere, out p));
            if (hit)
            {
                Near(V(px, py, 0), p);
            }
        }

        [Theory]
        // Capsule (0,0,0)-(4,0,0) radius 0.5 against a segment crossing above its middle, and
        // one starting just past its end.
        [InlineData(2, -1, 0.4f, 2, 1, 0.4f, true, 2, 0, 0, 2, 0, 0.4f)]
        [InlineData(2, -1, 0.6f, 2, 1, 0.6f, false, 0, 0, 0, 0, 0, 0)]
        [InlineData(4.3f, 0, 0, 6, 0, 0, true, 4, 0, 0, 4.3f, 0, 0)]
        public void CapsuleLine(float ax, float ay, float az, float bx, float by, float bz,
            bool hit, float apx, float apy, float apz, float bpx, float bpy, float bpz)
        {
            AsCollision.Capsule capsule = new AsCollision.Capsule(V(0, 0, 0), V(4, 0, 0), 0.5f);
            Vector3 b1 = V(ax, ay, az), b2 = V(bx, by, bz), aP, bP;

            Assert.Equal(hit, AsCollision.Capsule_Line(ref capsule, ref b1, ref b2, out aP, out bP));
            if (hit)
            {
                Near(V(apx, apy, apz), aP);
                Near(V(bpx, bpy, bpz), bP);
            }
        }

        [Theory]
        // Capsule along y=2 (radius 0.5) above the box x 1..3 (or 0.2..3), z -1..1, y 0..top.
        // Its underside at y=1.5 cuts a box topped at 1.6 where it enters at x=1, misses one
        // topped at 1.4; a capsule ending at x=0 reaches the box's corner only with its end sphere.
        [InlineData(0, 4, 1, 1.6f, true, 1, 1.5f)]
        [InlineData(0, 4, 1, 1.4f, false, 0, 0)]
        [InlineData(0, -4, 0.2f, 1.6f, true, 0, 2)]
        [InlineData(0, -4, 0.4f, 1.6f, false, 0, 0)]
        public void CapsuleBox(float startX, float endX, float boxMinX, float boxTop, bool hit, float px, float py)
        {
            Vector3 a = V(startX, 2, 0), b = V(endX, 2, 0), p;
            BoundingBox box = new BoundingBox(V(boxMinX, 0, -1), V(3, boxTop, 1));

            Assert.Equal(hit, AsCollision.Capsule_Box(ref a, ref b, 0.5f, ref box, out p));
            if (hit)
            {
                Near(V(px, py, 0), p);
            }
        }

        [Theory]
        // Capsule radius 0.5 against the triangle: piercing it, an end sphere touching its front,
        // the body passing close beside the edge v0-v1 and too far from it.
        [InlineData(0.5f, 0.5f, 1, 0.5f, 0.5f, -1, true)]
        [InlineData(0.5f, 0.5f, -0.4f, 0.5f, 0.5f, -3, true)]
        [InlineData(1, -0.3f, -3, 1, -0.3f, 3, true)]
        [InlineData(1, -0.8f, -3, 1, -0.8f, 3, false)]
        public void CapsuleTriangle(float ax, float ay, float az, float bx, float by, float bz, bool hit)
        {
            Vector3 a = V(ax, ay, az), b = V(bx, by, bz), p;

            Assert.Equal(hit, AsCollision.Capsule_Triangle(ref a, ref b, 0.5f, ref t0, ref t1, ref t2, ref tn, out p));
        }

        [Theory]
        // Segment across the capsule (0,0,0)-(4,0,0) radius 0.5: through the body, through the
        // rounded end only, and past it.
        [InlineData(2, true, 2, 0, 2)]
        [InlineData(-0.3f, true, -0.3f, 0, 0)]
        [InlineData(-0.6f, false, 0, 0, 0)]
        public void LineCapsule(float x, bool hit, float apx, float apy, float bpx)
        {
            Vector3 l0 = V(x, -1, 0), l1 = V(x, 1, 0), c0 = V(0, 0, 0), c1 = V(4, 0, 0), aP, bP;

            Assert.Equal(hit, AsCollision.Line_Capsule(ref l0, ref l1, ref c0, ref c1, 0.5f, out aP, out bP));
            if (hit)
            {
                Near(V(apx, apy, 0), aP);
                Near(V(bpx, 0, 0), bP);
            }
        }

        [Theory]
        // The body, the rounded end beyond (0,0,0), and outside both.
        [InlineData(2, 0.4f, true, true)]
        [InlineData(-0.3f, 0, false, true)]
        [InlineData(2, 0.6f, false, false)]
        public void DotCylinderAndCapsule(float x, float y, bool inCylinder, bool inCapsule)
        {
            Vector3 d = V(x, y, 0), c0 = V(0, 0, 0), c1 = V(4, 0, 0), p;

            Assert.Equal(inCylinder, AsCollision.Dot_Cylinder(ref d, ref c0, ref c1, 0.5f, out p));
            Assert.Equal(inCapsule, AsCollision.Dot_Capsule(ref d, ref c0, ref c1, 0.5f, out p));
        }

        #endregion

        #region Cylinder

        [Theory]
        // Cylinder (0,0,0)-(0,4,0) radius 1. Across the side; up the inside from below, ending
        // inside; up through both caps (no axis point is given); beside the side; under the
        // bottom cap.
        [InlineData(-3, 2, 0.5f, 3, 2, 0.5f, true, 0, 2, 0.5f, 0, 2, 0)]
        [InlineData(0.5f, -2, 0, 0.5f, 1, 0, true, 0.5f, 1, 0, 0, 1, 0)]
        [InlineData(0.5f, -1, 0, 0.5f, 5, 0, true, 0.5f, 0, 0, float.NaN, 0, 0)]
        [InlineData(-3, 2, 1.5f, 3, 2, 1.5f, false, 0, 0, 0, 0, 0, 0)]
        [InlineData(-3, -0.5f, 0, 3, -0.5f, 0, false, 0, 0, 0, 0, 0, 0)]
        public void LineCylinder(float ax, float ay, float az, float bx, float by, float bz,
            bool hit, float apx, float apy, float apz, float bpx, float bpy, float bpz)
        {
            Vector3 l0 = V(ax, ay, az), l1 = V(bx, by, bz), c0 = V(0, 0, 0), c1 = V(0, 4, 0), aP, bP;

            Assert.Equal(hit, AsCollision.Line_Cylinder(ref l0, ref l1, ref c0, ref c1, 1, out aP, out bP));
            if (hit)
            {
                Near(V(apx, apy, apz), aP);
                if (!float.IsNaN(bpx))
                {
                    Near(V(bpx, bpy, bpz), bP);
                }
            }
        }

        [Theory]
        // Cylinder (0,0,0)-(0,4,0) radius 1 against a sphere of radius 0.5: beside the side,
        // too far beside, under the bottom cap within and beyond the sphere's radius.
        [InlineData(1.4f, 2, true)]
        [InlineData(1.6f, 2, false)]
        [InlineData(0, -0.4f, true)]
        [InlineData(0, -0.6f, false)]
        public void CylinderSphere(float x, float y, bool hit)
        {
            AsCollision.Cylinder cylinder = new AsCollision.Cylinder(V(0, 0, 0), V(0, 4, 0), 1);
            AsCollision.Sphere sphere = new AsCollision.Sphere(V(x, y, 0), 0.5f);
            Vector3 p;

            Assert.Equal(hit, AsCollision.Cylinder_Sphere(ref cylinder, ref sphere, out p));
        }

        [Theory]
        // Cylinder A (0,0,0)-(0,4,0) radius 0.5 against B, radius 0.5: crossing in front of the
        // middle, closer than 1 and further; standing beside A; on the axis with a gap of 0.6
        // above A, and overlapping A's top by 0.2.
        [InlineData(-2, 2, 0.8f, 2, 2, 0.8f, true)]
        [InlineData(-2, 2, 1.2f, 2, 2, 1.2f, false)]
        [InlineData(0.8f, 1, 0, 0.8f, 3, 0, true)]
        [InlineData(0, 4.6f, 0, 0, 6, 0, false)]
        [InlineData(0, 3.8f, 0, 0, 6, 0, true)]
        public void CylinderCylinderAndCapsule(float bax, float bay, float baz, float bbx, float bby, float bbz, bool hit)
        {
            Vector3 a0 = V(0, 0, 0), a1 = V(0, 4, 0), b0 = V(bax, bay, baz), b1 = V(bbx, bby, bbz), aP, bP;

            Assert.Equal(hit, AsCollision.Cylinder_Cylinder(ref a0, ref a1, 0.5f, ref b0, ref b1, 0.5f, out aP, out bP));
            Assert.Equal(hit, AsCollision.Cylinder_Capsule(ref a0, ref a1, 0.5f, ref b0, ref b1, 0.5f, out aP, out bP));
        }

        [Fact]
        public void EdgeCrossPointsAndShapesThroughTheBoxCentre()
        {
            // U stands in the plane x=1. Its edges U0-U1 and U1-U2 cross V's plane z=10 inside V,
            // U2-U0 stays below it, and no edge of V meets U.
            Vector3 v0 = V(0, 0, 10), v1 = V(4, 0, 10), v2 = V(0, 4, 10);
            Vector3 u0 = V(1, 1, 9), u1 = V(1, 1, 11), u2 = V(1, 3, 8);
            Vector3? vp0, vp1, vp2, up0, up1, up2;
            AsCollision.Triangle_Triangle_CrossPoint(ref v0, ref v1, ref v2, ref u0, ref u1, ref u2,
                out vp0, out vp1, out vp2, out up0, out up1, out up2);
            Near(V(1, 1, 10), vp0.Value);
            Near(V(1, 5 / 3f, 10), vp1.Value);
            Assert.Null(vp2);
            Assert.False(up0.HasValue || up1.HasValue || up2.HasValue);

            // With the triangles swapped, the same crossings are U's edges against V.
            AsCollision.Triangle_Triangle_CrossPoint(ref u0, ref u1, ref u2, ref v0, ref v1, ref v2,
                out vp0, out vp1, out vp2, out up0, out up1, out up2);
            Near(V(1, 1, 10), up0.Value);
            Near(V(1, 5 / 3f, 10), up1.Value);

            // A capsule and a cylinder whose axis runs through the box centre, ends outside it.
            Vector3 a = V(-3, 0, 0), b = V(3, 0, 0), p;
            BoundingBox box = new BoundingBox(V(-1, -1, -1), V(1, 1, 1));
            Assert.True(AsCollision.Capsule_Box(ref a, ref b, 0.5f, ref box, out p));
            Assert.True(AsCollision.Cylinder_Box(ref a, ref b, 0.5f, ref box, out p));
        }

        [Theory]
        // Cylinder along y=2 (radius 0.5) over the box x 1..3, z -1..1, y 0..top.
        [InlineData(1.6f, true)]
        [InlineData(1.4f, false)]
        public void CylinderBox(float boxTop, bool hit)
        {
            Vector3 a = V(0, 2, 0), b = V(4, 2, 0), p;
            BoundingBox box = new BoundingBox(V(1, 0, -1), V(3, boxTop, 1));

            Assert.Equal(hit, AsCollision.Cylinder_Box(ref a, ref b, 0.5f, ref box, out p));
        }

        [Theory]
        // Cylinder (0,0,-1)-(0,0,1) radius 0.5 against triangles given by three points (x,y,z).
        // Flat in the slab, around the axis and apart from it:
        [InlineData(1, 0, 0, -1, 1, 0, -1, -1, 0, true)]
        [InlineData(2, 0, 0, 1, 1, 0, 1, -1, 0, false)]
        // Wholly above the top:
        [InlineData(0, 0, 2, 1, 0, 3, 0, 1, 4, false)]
        // Cut by the top only, keeping a corner (the cut at z=1 runs through the axis) or an edge:
        [InlineData(1, 0, 0, -1, -1, 2, -1, 1, 2, true)]
        [InlineData(1, -1, 0, 1, 1, 0, -3, 0, 2, true)]
        // Cut by the bottom only, keeping an edge:
        [InlineData(1, -1, 0, 1, 1, 0, -3, 0, -2, true)]
        // Cut by both, keeping the middle corner; every point has x >= 2:
        [InlineData(6, 0, -2, 2, 0, 0, 6, 2, 2, false)]
        public void TriangleCylinder(float ax, float ay, float az, float bx, float by, float bz, float cx, float cy, float cz, bool hit)
        {
            Vector3 v0 = V(ax, ay, az), v1 = V(bx, by, bz), v2 = V(cx, cy, cz);
            AsCollision.Cylinder cylinder = new AsCollision.Cylinder(V(0, 0, -1), V(0, 0, 1), 0.5f);

            Assert.Equal(hit, AsCollision.Triangle_Cylinder(ref v0, ref v1, ref v2, ref cylinder));
        }

        #endregion

        #region Rotation

        [Theory]
        // From +X to: +Y (a quarter turn), itself, -X (a half turn), and (0.6,0.8,0).
        [InlineData(0, 1, 0, 90)]
        [InlineData(1, 0, 0, 0)]
        [InlineData(-1, 0, 0, 180)]
        [InlineData(0.6f, 0.8f, 0, 53.130102f)]
        public void GetA2BRotateTurnsAIntoB(float x, float y, float z, float degrees)
        {
            Vector3 a = Vector3.UnitX, b = V(x, y, z), axis;
            float radian;
            Quaternion rotate;

            AsCollision.GetA2BRotate(a, b, out axis, out radian);
            AsCollision.GetA2BRotate(a, b, out rotate);

            Assert.Equal(MathHelper.ToRadians(degrees), radian, 4);
            Assert.Equal(1, axis.Length(), 4);
            Near(b, Vector3.Transform(a, rotate));
        }

        [Theory]
        // Unit directions all round: the angle's sine is the first component, its cosine Z.
        [InlineData(1, 0)]
        [InlineData(-0.8f, 0.6f)]
        [InlineData(0.6f, -0.8f)]
        [InlineData(-0.6f, -0.8f)]
        public void GetYAndXRotateGiveTheAngleFromZ(float s, float z)
        {
            float yaw = AsCollision.GetYRotate(s, z);
            float pitch = AsCollision.GetXRotate(s, z);

            Assert.Equal(s, Math.Sin(yaw), 4);
            Assert.Equal(z, Math.Cos(yaw), 4);
            Assert.Equal(yaw, pitch);
        }

        #endregion
    }
}
