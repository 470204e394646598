namespace OpenNETCF
{
	/// <summary>
	/// Maps each index to its bit-reversed value. For bits 3, 1 maps to 4 and 3 maps to 6.
	/// </summary>
	internal class BitReversedLUT
	{
		// Methods
		public BitReversedLUT(int bits)
		{
			long hbit;
			long num1 = 1 << bits;
			this.m_data = new long[num1];
			long num2 = 0;
			this.m_data[0] = 0;
			for (int index0 = 1; index0 < num1; index0++)
			{
				for (hbit = num1 >> 1; ((num2 ^= hbit) & hbit) == 0; hbit = hbit >> 1)
				{
				}
				this.m_data[index0] = num2;
			}
		}
		
		// Fields
		public long[] m_data;
	}
}
