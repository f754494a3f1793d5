/*
 * Counts the set bits, looping once per set bit by clearing the lowest.
 */
namespace aldeTor.Helpers
{
	public class BitHelpers
	{
		/* Count number of 1's */
		public static int SparseBitCount(int n)
		{
			int count = 0;

			while (n != 0)
			{
				count++;
				n &= n - 1;
			}
			return count;
		}
	}
}
