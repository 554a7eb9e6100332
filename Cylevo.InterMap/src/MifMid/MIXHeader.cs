
/*
 * Header read by MIXHeaderParser; 37 bytes are one int (4), one byte, and four doubles (32).
 */
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.MifMid
{
	internal class MIXHeader
	{
		public const int MIX_HEADER_SIZE = 37;

		public Mif.MifGeometryType MifType;
		public int NumRecords;
		public ExtentD Extent = ExtentD.Empty;

		public MIXHeader ()
		{
		}
	};
}
