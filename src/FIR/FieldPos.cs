/*
 * A mutable x/y cell position; PosHash packs a pair into one int, e.g. (3, 5) gives 30005,
 * distinct while y stays within 0 to 9999.
 */
namespace FIR
{
		public struct FieldPos
		{
				public int x;
				public int y;

				public FieldPos(int _value)
				{
						x = _value;
						y = _value;
				}

				public FieldPos(int _x, int _y)
				{
						x = _x;
						y = _y;
				}

				public FieldPos(FieldPos _v)
				{
						x = _v.x;
						y = _v.y;
				}

				public static int PosHash(int _x, int _y)
				{
						return _x * 10000 + _y;
				}
		}
}
