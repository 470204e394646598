/*
 * Builds a table holding each index with its bits reversed within the given width; for bits 3,
 * entries 1, 2 and 3 hold 4, 2 and 6.
 */
namespace OpenNETCF
{
	internal class BitReversedLUT
	{
		// Methods
		public BitReversedLUT(int bits)
		{
			long hbit;
			long size = 1 << bits;
			this.m_data = new long[size];
			long reversed = 0;
			this.m_data[0] = 0;
			for (int i = 1; i < size; i++)
			{
				for (hbit = size >> 1; ((reversed ^= hbit) & hbit) == 0; hbit = hbit >> 1)
				{
				}
				this.m_data[i] = reversed;
			}
		}
		
		// Fields
		public long[] m_data;
	}
}
