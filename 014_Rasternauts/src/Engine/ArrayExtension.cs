/*
 * Copies an inclusive index range out of an array into a new one; SliceFirst and SliceLast pin one
 * end, and an out-of-range or empty range yields null.
 */
namespace Rasternauts.Engine
{
	static class ArrayExtension
	{
		internal static T[] Slice<T>(this T[] source, int start, int end)
		{
			T[] slice = null;
			if (start >= 0 && end < source.Length)
			{
				// The end index is inclusive: start 2 and end 4 give len 3.
				int len = end - start + 1;
				if (len > 0)
				{
					slice = new T[len];

					for (int i = start; i <= end; i++)
					{
						slice[i - start] = source[i];
					}
				}
			}

			return slice;
		}
		internal static T[] SliceLast<T>(this T[] source, int start)
		{
			return source.Slice(start, source.Length - 1);
		}
		internal static T[] SliceFirst<T>(this T[] source, int end)
		{
			return source.Slice(0, end);
		}
	}
}
