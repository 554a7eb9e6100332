/*
 * Reads a header from the reader's current position in a fixed order: record count as Int32,
 * geometry type as one byte, then XMin, YMin, XMax, YMax as doubles, 37 bytes in all.
 */
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.MifMid
{
	internal class MIXHeaderParser
	{
		readonly MIXHeader _MIXHeader;

		public MIXHeaderParser (System.IO.BinaryReader binaryReader)
		{
			var header = new MIXHeader ();
			header.NumRecords = binaryReader.ReadInt32 ();
			header.MifType = (Mif.MifGeometryType)binaryReader.ReadByte ();

			header.Extent.XMin = binaryReader.ReadDouble ();
			header.Extent.YMin = binaryReader.ReadDouble ();
			header.Extent.XMax = binaryReader.ReadDouble ();
			header.Extent.YMax = binaryReader.ReadDouble ();

			_MIXHeader = header;
		}

		public MIXHeader MIXHeader {
			get { return _MIXHeader; }
		}
	}
}
