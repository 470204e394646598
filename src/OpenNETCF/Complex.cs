/*
 * Complex number stored as two doubles, laid out in declaration order for interop.
 */
using System.Runtime.InteropServices;

namespace OpenNETCF
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Complex
	{
		public double real;
		public double imaginary;
	}
}
