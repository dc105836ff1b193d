/*
 * Checks the integer vector type by exact values: per-component arithmetic, truncating division,
 * divide-by-zero behaviour, and equality with hashing.
 */
using System;
using Xunit;

namespace BraveFen.Tests
{
    /// <summary>
    /// The integer vector's operators, Min/Max, division and equality.
    /// </summary>
    public class SVector2Tests
    {
        [Fact]
        public void OperatorsWorkPerComponent()
        {
            SVector2 a = new SVector2(7, -3);
            SVector2 b = new SVector2(2, 5);

            Assert.Equal(new SVector2(9, 2), a + b);
            Assert.Equal(new SVector2(5, -8), a - b);
            Assert.Equal(new SVector2(-7, 3), -a);
            // Vector times vector is per-component, 7*2 and -3*5, not a dot product. Scalar
            // multiplication works from either side.
            Assert.Equal(new SVector2(14, -15), a * b);
            Assert.Equal(new SVector2(14, -6), a * 2);
            Assert.Equal(new SVector2(14, -6), 2 * a);
            Assert.Equal(new SVector2(2, -3), SVector2.Min(a, b));
            Assert.Equal(new SVector2(7, 5), SVector2.Max(a, b));
        }

        [Fact]
        public void IntegerDivisionTruncatesTowardZero()
        {
            SVector2 a = new SVector2(7, -3);

            // -3 / 2 gives -1, not -2, and -3 / 5 gives 0, because C# integer division truncates
            // toward zero.
            Assert.Equal(new SVector2(3, -1), a / 2);
            Assert.Equal(new SVector2(3, 0), a / new SVector2(2, 5));
        }

        [Fact]
        public void ZeroDivisorThrows()
        {
            SVector2 a = new SVector2(7, -3);

            // A zero in either divisor component throws, even when the other component is nonzero.
            Assert.Throws<DivideByZeroException>(() => a / 0);
            Assert.Throws<DivideByZeroException>(() => a / new SVector2(1, 0));
        }

        [Fact]
        public void EqualityAndHashAgree()
        {
            SVector2 a = new SVector2(1, 2);

            Assert.True(a == new SVector2(1, 2));
            Assert.False(a != new SVector2(1, 2));
            Assert.True(a != new SVector2(1, 3));
            Assert.False(a == new SVector2(1, 3));
            Assert.True(a != new SVector2(0, 2));
            Assert.True(a.Equals((object)new SVector2(1, 2)));
            Assert.False(a.Equals((object)new SVector2(2, 2)));
            // Equals(object) returns false for null and for a value of another type, even a string
            // that reads like the vector.
            Assert.False(a.Equals(null));
            Assert.False(a.Equals("(1,2)"));
            Assert.Equal(a.GetHashCode(), new SVector2(1, 2).GetHashCode());
        }
    }
}
