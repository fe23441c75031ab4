using System;

/// <summary>
/// A cell or direction on a cluster's grid. It is a class so that a missing value can be null, and
/// it compares by value, because grids are dictionaries keyed by freshly built instances.
/// </summary>
[Serializable]
public class IntVector2
{
	public int x;
	public int y;

	public IntVector2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	// New instances each time, so no caller can change a shared direction.
	public static IntVector2 up { get { return new IntVector2(0, 1); } }
	public static IntVector2 down { get { return new IntVector2(0, -1); } }
	public static IntVector2 left { get { return new IntVector2(-1, 0); } }
	public static IntVector2 right { get { return new IntVector2(1, 0); } }

	public static IntVector2 operator +(IntVector2 a, IntVector2 b)
	{
		return new IntVector2(a.x + b.x, a.y + b.y);
	}

	public static IntVector2 operator -(IntVector2 a, IntVector2 b)
	{
		return new IntVector2(a.x - b.x, a.y - b.y);
	}

	public static IntVector2 operator -(IntVector2 a)
	{
		return new IntVector2(-a.x, -a.y);
	}

	public static IntVector2 operator *(IntVector2 a, int n)
	{
		return new IntVector2(a.x * n, a.y * n);
	}

	/// <summary>
	/// Null-safe: two nulls are equal, a null never equals a value.
	/// </summary>
	public static bool operator ==(IntVector2 a, IntVector2 b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
		{
			return false;
		}
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(IntVector2 a, IntVector2 b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return this == (obj as IntVector2);
	}

	public override int GetHashCode()
	{
		return (x * 397) ^ y;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
