/*
 * Integer 2D vector with component-wise arithmetic, Min/Max and value equality. Every operator
 * returns a new struct, and Equals, == and != all compare both components.
 */
using System;

namespace BraveFen
{
	/// <summary>
	/// A struct that is an alternative to the float XNA Vector2, 
	/// but keeps instead to int.
	/// </summary>
	public struct SVector2
	{
		public int X;
		public int Y;

		public SVector2(int X, int Y)
		{
			this.X = X;
			this.Y = Y;
		}

		#region Statics and overloads

		#region Unary Operators
		public static SVector2 operator -(SVector2 value)
		{
			return new SVector2(-value.X, -value.Y);
		}
		#endregion

		#region Binary Operators
		/// Subtract
		public static SVector2 operator -(SVector2 value1, SVector2 value2)
		{
			return new SVector2(value1.X - value2.X, value1.Y - value2.Y);
		}
		/// Scale
		public static SVector2 operator *(int scaleFactor, SVector2 value)
		{
			// Delegates to the other overload so both operand orders give the same result.
			return value * scaleFactor;
		}
		public static SVector2 operator *(SVector2 value, int scaleFactor)
		{
			// Overflow wraps silently in the default unchecked context.
			return new SVector2(value.X * scaleFactor, value.Y * scaleFactor);
		}
		/// Multiply
		public static SVector2 operator *(SVector2 value1, SVector2 value2)
		{
			return new SVector2(value1.X * value2.X, value1.Y * value2.Y);
		}
		/// Divide
		public static SVector2 operator /(SVector2 value, int divider)
		{
			// Integer division truncates toward zero, so (7,-7)/2 gives (3,-3), and a zero divider
			// throws DivideByZeroException.
			return new SVector2(value.X / divider, value.Y / divider);
		}
		public static SVector2 operator /(SVector2 value1, SVector2 value2)
		{
			// Each component is divided separately, so a zero in either X or Y of value2 throws.
			return new SVector2(value1.X / value2.X, value1.Y / value2.Y);
		}
		/// Add
		public static SVector2 operator +(SVector2 value1, SVector2 value2)
		{
			return new SVector2(value1.X + value2.X,
										 value1.Y + value2.Y);
		}
		/// Equal
		public static bool operator ==(SVector2 value1, SVector2 value2)
		{
			return value1.X == value2.X && value1.Y == value2.Y;
		}

		/// NotEqual
		public static bool operator !=(SVector2 value1, SVector2 value2)
		{
			return value1.X != value2.X || value1.Y != value2.Y;
		}
		#endregion

		#region Statics
		/// Max
		public static SVector2 Max(SVector2 value1, SVector2 value2)
		{
			// Picks each component independently, so Max((1,5),(3,2)) is (3,5), which matches
			// neither input.
			return new SVector2(Math.Max(value1.X, value2.X), Math.Max(value1.Y, value2.Y));
		}

		/// Min
		public static SVector2 Min(SVector2 value1, SVector2 value2)
		{
			return new SVector2( Math.Min(value1.X, value2.X), Math.Min(value1.Y, value2.Y));
		}
		#endregion

		#region Object Overrides
		public override int GetHashCode()
		{
			// XOR makes swapped pairs collide: (1,2) and (2,1) get the same hash, and any (n,n)
			// hashes to 0.
			return X.GetHashCode() ^ Y.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			// Null or any other boxed type returns false instead of throwing on the cast.
			if ( !(obj is SVector2))
				return false;
			SVector2 value = (SVector2)obj;
			return this == value;
		}
		#endregion
		
		#endregion
	}

}
