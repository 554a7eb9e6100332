/*
 * Reads and writes shapefiles: a .shp geometry file, its .shx index and, on reading, the matching
 * .dbf attribute table. Open finds the file set and wraps both files in streams, either whole-file
 * memory copies or buffered file streams. It then decodes the two 100-byte headers and derives the
 * record count, after which GetPrimitive uses the index to seek each record and build a PrimitiveD
 * with its attribute row attached. For writing, Create opens fresh .shp and .shx files with
 * placeholder headers, each put method appends one record to both files and widens the shared
 * header extent, and Close rewrites both headers with the final lengths. Big-endian header words
 * are converted by swapping their bytes, and the streams stay open until Close or Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Data;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.ShapeDA
{
    public class Shape : IDisposable
    {
        #region Type declarations
        /// <summary>
        /// Type codes stored as a little-endian 32-bit value in the file header and at the start of
        /// every record; Open accepts only Point, Polyline and Polygon files for reading, and
        /// treats MultiPoint files as Point.
        /// </summary>
        public enum ShapeFileType : uint
        {
            TypeNullShape	=	0,
            TypePoint	    =	1,
            TypePolyline	=	3,
            TypePolygon 	=	5,
            TypeMultiPoint	=	8,
            TypePointZ	    =	11,
            TypePolyLineZ	=	13,
            TypePolygonZ	=	15,
            TypeMultiPointZ=	18,
            TypePointM	    =	21,
            TypePolyLineM	=	23,
            TypePolygonM	=	25,
            TypeMultiPointM=	28,
            TypeMultiPatch  =	31
        };
        #endregion

        /// <summary>
        /// Mirrors the 100-byte main header field for field: nine 4-byte integers followed by eight
        /// doubles. Pack = 1 and blittable fields let _GetStreamToStruct copy raw bytes straight
        /// over a pinned instance. The first seven integers are big-endian on disk and are swapped
        /// after reading; Version, ShapeType and the doubles are little-endian and used as read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private class FileHeader
		{
			public uint	FileCode;
			public uint	u1;
			public uint	u2;
			public uint	u3;
			public uint	u4;
			public uint	u5;
			/// <summary>
			/// Length of the whole file in 16-bit words, not bytes: 58 means 116 bytes.
			/// </summary>
			public uint	FileLength;
			public uint	Version;
			public ShapeFileType ShapeType;
			public double BndBoxXmin;
			public double BndBoxYmin;
			public double BndBoxXmax;
			public double BndBoxYmax;
			public double BndBoxZmin;
			public double BndBoxZmax;
			public double BndBoxMmin;
			public double BndBoxMmax;
		}

        /// <summary>
        /// The eight bytes before each .shp record: a 1-based record number and the content length
        /// in 16-bit words, both big-endian on disk; the content length does not count these eight
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private class ShapeRecordHeader
        {
            public uint RecordNumber;
            public uint ContentLength;
        }

        /// <summary>
        /// One eight-byte .shx entry per record: the record's position in the .shp file and its
        /// content length, both big-endian and counted in 16-bit words. Entry n sits at byte 100 +
        /// (n - 1) * 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private class IndexRecordHeader
        {
            public uint offset;
            public uint ContentLength;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class ShpPoint
        {
            public ShapeFileType ShapeType;
            public Point thePoint;
            public ShpPoint()
            {
                thePoint = new Point();
            }
        }

        /// <summary>
        /// Input for putPolyline. Set NumParts and NumPoints first, because each setter allocates a
        /// fresh array and discards what Parts or thePoints held; then fill the arrays and Box.
        /// putPolyline sizes the record from the array lengths but writes the count fields and
        /// loops by NumParts and NumPoints, so the two must agree.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class ShpPolyline
        {
            public ShapeFileType ShapeType;
            /// <summary>
            /// Written as the record's box and merged into the file extent; nothing here computes
            /// it from the points.
            /// </summary>
            public ExtentD Box = ExtentD.Empty; //MBR
            private uint  m_uiNumParts;
            public uint NumParts
            {
                get
                {
                    return m_uiNumParts;
                }
                set
                {
                    m_uiNumParts = value;
                    // Because the array is replaced, assigning NumParts after filling Parts loses
                    // the part indices.
                    Parts = new uint[m_uiNumParts];
                }
            }
            private uint  m_uiNumPoints;
            public  uint  NumPoints
            {
                get
                {
                    return m_uiNumPoints;
                }
                set
                {
                    m_uiNumPoints = value;
                    // Each slot gets its own Point so callers can set X and Y in place.
                    thePoints = new Point[m_uiNumPoints];
                    for(int Index = 0; Index < m_uiNumPoints; Index++)
                    {
                        thePoints[Index] = new Point();
                    }
                }
            }
            /// <summary>
            /// Index in thePoints where each part starts, 0 for the first; two parts of 3 and 4
            /// points give { 0, 3 }.
            /// </summary>
            public uint[] Parts;
            public Point[] thePoints;
        }

        /// <summary>
        /// Input for putPolygon, with the same rules as ShpPolyline: set the counts before filling
        /// the arrays and keep them equal to the array lengths. Rings are written exactly as given.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class ShpPolygon
        {
            public ShapeFileType ShapeType;
            public ExtentD Box = ExtentD.Empty; //MBR
            private uint m_uiNumParts;
            public  uint NumParts
            {
                get
                {
                    return m_uiNumParts;
                }
                set
                {
                    m_uiNumParts = value;
                    Parts = new uint[m_uiNumParts];
                }
            }

            private uint m_uiNumPoints;
            public  uint NumPoints
            {
                get
                {
                    return m_uiNumPoints;
                }
                set
                {
                    m_uiNumPoints = value;
                    thePoints = new Point[m_uiNumPoints];
                    for (int Index = 0; Index < m_uiNumPoints; Index++)
                    {
                        thePoints[Index] = new Point();
                    }
                }
            }
            public uint[] Parts;
            public Point[] thePoints;
        }

        /// <summary>
        /// Written byte-swapped at the start of both headers.
        /// </summary>
        private const uint SHP_FILE_CODE = 9994;
        private const uint SHAPE_FILE_VERSION = 1000;
        /// <summary>
        /// Bytes of a polyline or polygon record before its part indices: 4 for the type, 32 for
        /// the box and 4 each for the part and point counts.
        /// </summary>
        private const uint SHAPE_HEADER_SIZE = 44;
        public const string EXT_SHP = "shp";
        /// <summary>
        /// Size of each file header in bytes; records and index entries start right after it.
        /// </summary>
        private const Int64 HEADER_SIZE	= 100;
        private const Int64 INDEX_REC_SIZE = 8;
        /// <summary>
        /// Used for both reading and writing. While writing, its bounding box accumulates the
        /// extent of every record put, and both header writers copy it out.
        /// </summary>
        private FileHeader shapeHeader = new FileHeader();
        private FileHeader indexHeader = new FileHeader();
        private ShapeRecordHeader m_ShapeRecordHeader = new ShapeRecordHeader();
        private IndexRecordHeader m_IndexRecordHeader = new IndexRecordHeader();
        /// <summary>
        /// When true, Open copies both files into byte arrays and reads them through MemoryStream
        /// objects, so the files are not held open afterwards.
        /// </summary>
        private bool memoryMode;
        /// <summary>
        /// Filled only from the .shp header in ReadShapeHeader; the put methods do not update it.
        /// </summary>
        private ExtentD m_BoundingBoxAll = ExtentD.Empty; //MBR
        private byte[] shapeBuffer;
        private byte[] indexBuffer;
        /// <summary>
        /// Supplies the attribute row for each record; Open creates it, and it fills dataTable.
        /// </summary>
        private Dbf dbf;
        private DataTable dataTable;
        private Stream shapeStream;
        private Stream indexStream;
        private BinaryReader shapeReader;
        private BinaryReader indexReader;
        /// <summary>
        /// Non-null only between Create and Close, which uses it to decide whether the headers must
        /// be rewritten.
        /// </summary>
        private BinaryWriter m_BinaryWriterShape = null;
        private BinaryWriter m_BinaryWriterIndex = null;
        /// <summary>
        /// In read mode, the number of .shx entries. In write mode, the number of records appended
        /// so far; after each increment it is the number given to the new record.
        /// </summary>
        private int m_RecordCount = 0;

        /// <summary>
        /// The table exists from construction on, so DataTable is not null even before Open.
        /// </summary>
        public Shape()
        {
            this.dataTable = new DataTable();
        }

        public Shape(bool memoryMode) :
            this()
        {
            this.memoryMode = memoryMode;
        }

        /// <summary>
        /// Reverses the four bytes of a 32-bit value. BinaryReader and BinaryWriter always use
        /// little-endian order, so passing big-endian header words through this turns the file code
        /// 9994 (0x0000270A) into the disk bytes 00 00 27 0A, and turns those bytes back into 9994
        /// on read.
        /// </summary>
        private UInt32 BitSwap(uint intToSwap)
        {
            byte[] fourByteValues = BitConverter.GetBytes(intToSwap);
            Array.Reverse(fourByteValues);
            return BitConverter.ToUInt32(fourByteValues, 0);
        }

        /// <summary>
        /// Pins the object and copies Marshal.SizeOf bytes from the reader over its fields, which
        /// is 100 bytes for FileHeader. This relies on a sequential, packed layout with blittable
        /// fields. If the stream ends early, fewer bytes are copied and the remaining fields keep
        /// their previous values.
        /// </summary>
        private void _GetStreamToStruct(object Struct,BinaryReader reader)
        {
            Type theType = Struct.GetType();
            int iSize = Marshal.SizeOf(Struct);
            GCHandle ptrHandle = GCHandle.Alloc(Struct, GCHandleType.Pinned);
            IntPtr ptr = ptrHandle.AddrOfPinnedObject();
            byte[] Buffer = reader.ReadBytes(iSize);
            Marshal.Copy(Buffer,0,ptr, Buffer.Length);
            ptrHandle.Free();
        }

        /// <summary>
        /// Reads the .shp header from the current position, which is byte 0 right after Open, swaps
        /// the big-endian words and copies the X/Y box into Extent; the Z and M ranges stay only in
        /// shapeHeader.
        /// </summary>
        private void ReadShapeHeader(BinaryReader reader)
        {
            _GetStreamToStruct(shapeHeader, reader);

            shapeHeader.FileCode = BitSwap(shapeHeader.FileCode);
            shapeHeader.u1       = BitSwap(shapeHeader.u1);
            shapeHeader.u2       = BitSwap(shapeHeader.u2);
            shapeHeader.u3       = BitSwap(shapeHeader.u3);
            shapeHeader.u4       = BitSwap(shapeHeader.u4);
            shapeHeader.u5       = BitSwap(shapeHeader.u5);
            shapeHeader.FileLength=BitSwap(shapeHeader.FileLength);

            this.m_BoundingBoxAll.XMax = shapeHeader.BndBoxXmax;
            this.m_BoundingBoxAll.XMin = shapeHeader.BndBoxXmin;
            this.m_BoundingBoxAll.YMax = shapeHeader.BndBoxYmax;
            this.m_BoundingBoxAll.YMin = shapeHeader.BndBoxYmin;
        }

        /// <summary>
        /// Decodes the .shx header the same way; only FileLength is used afterwards, by FindOffset
        /// and the record count.
        /// </summary>
        private void ReadIndexHeader(BinaryReader reader)
        {
            _GetStreamToStruct(indexHeader, reader);

            indexHeader.FileCode =BitSwap(indexHeader.FileCode);
            indexHeader.u1 = BitSwap(indexHeader.u1);
            indexHeader.u2 = BitSwap(indexHeader.u2);
            indexHeader.u3 = BitSwap(indexHeader.u3);
            indexHeader.u4 = BitSwap(indexHeader.u4);
            indexHeader.u5 = BitSwap(indexHeader.u5);
            indexHeader.FileLength = BitSwap(indexHeader.FileLength);
        }

        /// <summary>
        /// Writes the whole 100-byte .shp header at position 0 and leaves the stream at byte 100.
        /// The file code is always the constant, and FileLength comes from shapeHeader, which Close
        /// sets to the stream length in words before its final call.
        /// </summary>
        private void _WriteShapeHeader()
        {
            //В Shap записываем кол-во 16-битных слов
            m_BinaryWriterShape.BaseStream.Position = 0;
            m_BinaryWriterShape.Write(BitSwap(SHP_FILE_CODE));
            m_BinaryWriterShape.Write(BitSwap(shapeHeader.u1));
            m_BinaryWriterShape.Write(BitSwap(shapeHeader.u2));
            m_BinaryWriterShape.Write(BitSwap(shapeHeader.u3));
            m_BinaryWriterShape.Write(BitSwap(shapeHeader.u4));
            m_BinaryWriterShape.Write(BitSwap(shapeHeader.u5));
            m_BinaryWriterShape.Write(BitSwap(shapeHeader.FileLength));
            // Version and type are little-endian in the format, so they are written without
            // swapping.
            m_BinaryWriterShape.Write(SHAPE_FILE_VERSION);
            m_BinaryWriterShape.Write((uint)shapeHeader.ShapeType);
            m_BinaryWriterShape.Write(shapeHeader.BndBoxXmin);
            m_BinaryWriterShape.Write(shapeHeader.BndBoxYmin);
            m_BinaryWriterShape.Write(shapeHeader.BndBoxXmax);
            m_BinaryWriterShape.Write(shapeHeader.BndBoxYmax);
            m_BinaryWriterShape.Write(shapeHeader.BndBoxZmin);
            m_BinaryWriterShape.Write(shapeHeader.BndBoxZmax);
            m_BinaryWriterShape.Write(shapeHeader.BndBoxMmin);
            m_BinaryWriterShape.Write(shapeHeader.BndBoxMmax);
        }

        /// <summary>
        /// Writes the .shx header at position 0. It takes the bounding box and Z/M ranges from
        /// shapeHeader, so both files report the same extent; only the length and type come from
        /// indexHeader.
        /// </summary>
        private void _WriteIndexHeader()
        {
            //В Индекс записываем кол-во 16-битных слов
            m_BinaryWriterIndex.BaseStream.Position = 0;
            m_BinaryWriterIndex.Write(BitSwap(SHP_FILE_CODE));
            m_BinaryWriterIndex.Write(BitSwap(indexHeader.u1));
            m_BinaryWriterIndex.Write(BitSwap(indexHeader.u2));
            m_BinaryWriterIndex.Write(BitSwap(indexHeader.u3));
            m_BinaryWriterIndex.Write(BitSwap(indexHeader.u4));
            m_BinaryWriterIndex.Write(BitSwap(indexHeader.u5));
            m_BinaryWriterIndex.Write(BitSwap(indexHeader.FileLength));
            m_BinaryWriterIndex.Write(SHAPE_FILE_VERSION);
            m_BinaryWriterIndex.Write((uint)indexHeader.ShapeType);
            m_BinaryWriterIndex.Write(shapeHeader.BndBoxXmin);
            m_BinaryWriterIndex.Write(shapeHeader.BndBoxYmin);
            m_BinaryWriterIndex.Write(shapeHeader.BndBoxXmax);
            m_BinaryWriterIndex.Write(shapeHeader.BndBoxYmax);
            m_BinaryWriterIndex.Write(shapeHeader.BndBoxZmin);
            m_BinaryWriterIndex.Write(shapeHeader.BndBoxZmax);
            m_BinaryWriterIndex.Write(shapeHeader.BndBoxMmin);
            m_BinaryWriterIndex.Write(shapeHeader.BndBoxMmax);
        }

        /// <summary>
        /// Maps 1 to Point, 3 to Line and 5 to Polygon; every other code, including MultiPoint 8
        /// and all Z and M types, maps to Point.
        /// </summary>
        private GeometryType GetPrimitiveType(ShapeFileType shapeType)
        {
            switch (shapeType)
            {
                case ShapeFileType.TypePoint:
                    return GeometryType.Point;
                case ShapeFileType.TypePolyline:
                    return GeometryType.Line;
                case ShapeFileType.TypePolygon:
                    return GeometryType.Polygon;
                default:
                    return GeometryType.Point;

            }
        }

        /// <summary>
        /// Takes a byte offset (the .shx word offset times two) and reads the eight-byte record
        /// header with byte swapping. It leaves the stream on the record's type field, where the
        /// Load methods carry on reading.
        /// </summary>
        private void GetRecordHeader(Int64 offset)
        {
            shapeReader.BaseStream.Position = offset;
            m_ShapeRecordHeader.RecordNumber = BitSwap(shapeReader.ReadUInt32());
            m_ShapeRecordHeader.ContentLength = BitSwap(shapeReader.ReadUInt32());
        }

        /// <summary>
        /// Looks up the .shx entry for a 1-based record number and stores it in
        /// m_IndexRecordHeader; entry n lies at 100 + (n - 1) * 8, so record 3 is at byte 116. The
        /// bound is the index size in bytes (FileLength * 2) minus 7. For a 116-byte index
        /// (FileLength 58), record 2 at byte 108 passes and record 3 at byte 116 returns false.
        /// </summary>
        private bool FindOffset(Int64 recordNumber)
        {
            Int64 offset = HEADER_SIZE + (((recordNumber - 1)) * INDEX_REC_SIZE);
            if (offset > ((indexHeader.FileLength*2)-7))
                return false;
            indexReader.BaseStream.Position = offset;
            m_IndexRecordHeader.offset = BitSwap((uint)indexReader.ReadInt32());
            m_IndexRecordHeader.ContentLength = BitSwap((uint)indexReader.ReadInt32());
            return true;
        }

        /// <summary>
        /// Rejects part and point counts that cannot fit in the bytes left in the .shp stream,
        /// before any array is sized from them. Each part index takes 4 bytes and each point 16, so
        /// 2 parts and 10 points need 168 bytes. The products are computed as long so large counts
        /// cannot overflow, and negative counts fail outright.
        /// </summary>
        private bool CountsFit(int numParts, int numPoints)
        {
            if (numParts < 0 || numPoints < 0)
                return false;
            long remaining = shapeReader.BaseStream.Length - shapeReader.BaseStream.Position;
            return (long)numParts * 4 + (long)numPoints * 16 <= remaining;
        }

        /// <summary>
        /// Requires part start indices that never decrease, are at least 0 and never exceed the
        /// point count. With 10 points, { 0, 3, 7 } passes and yields parts of 3, 4 and 3 points; {
        /// 0, 7, 3 } and { 0, 11 } fail, and an empty array passes.
        /// </summary>
        private bool PartsFit(int[] parts, int numPoints)
        {
            int previous = 0;
            foreach (int start in parts)
            {
                if (start < previous || start > numPoints)
                    return false;
                previous = start;
            }
            return true;
        }

        /// <summary>
        /// Writes both fields unchanged, so the put methods must already have byte-swapped them to
        /// get big-endian order on disk.
        /// </summary>
        private void _WriteShapeRecordHeader(ShapeRecordHeader shpRecHdr)
        {
            m_BinaryWriterShape.Write(shpRecHdr.RecordNumber);
            m_BinaryWriterShape.Write(shpRecHdr.ContentLength);
        }

        private void _WriteIndexRecordHeader(IndexRecordHeader indxRecHdr)
        {
            m_BinaryWriterIndex.Write(indxRecHdr.offset);
            m_BinaryWriterIndex.Write(indxRecHdr.ContentLength);
        }

        /// <summary>
        /// Opens a shapefile set for reading and must precede GetPrimitive and Count; shapeId is
        /// passed through to the Dbf constructor, and Close releases every stream opened here.
        /// </summary>
        public void Open(string fileName, bool shapeId)
        {
            string SEPARATOR = System.IO.Path.DirectorySeparatorChar.ToString();


            //Если файл существует то просто инициалзируем полный путь
            //иначе открываем как путь к директории и ищем в ней файл
	        string filePath = String.Empty;
	        // An existing path is used as given; otherwise the directory part of fileName is
	        // searched recursively for a file with the same base name.
	        if (File.Exists(fileName)) 
	        {
		        filePath    = fileName;
	        }
            else
            {
		        filePath    = FindFile(fileName,Path.GetDirectoryName(fileName));
                if (filePath == String.Empty)
                    throw new FileNotFoundException(String.Empty,fileName);
            }

	        // The .dbf, .shp and .shx names are all rebuilt from the resolved path, so a match
	        // with any extension still leads to the files beside it.
	        String dir	        =   Path.GetDirectoryName(filePath);
	        String baseName		=	Path.GetFileNameWithoutExtension(filePath);
			String dbfFileName	=	dir + SEPARATOR + baseName + ".dbf";

			// The Dbf fills the shared dataTable, and the Load methods later fetch rows from it by
			// 0-based index.
			this.dbf	        =	new Dbf(this.dataTable, dbfFileName, shapeId, null);

			string basePath	=	dir 
				+ SEPARATOR 
				+ Path.GetFileNameWithoutExtension(filePath);
			string shapeFileName =	basePath + ".shp";
			string shapeIndexFileName = basePath + ".shx";

			//.. СОЗДАЕМ ПОТОКИ ДЛЯ ЧТЕНИЯ SHX И SHP В ЗАВИСИМОСТИ ОТ РЕЖИМА ..//
			if (this.memoryMode) 
			{
				// In memory mode each file is read whole into a buffer and the FileStream is
				// closed at once; later seeks go to the MemoryStream.
				using (System.IO.FileStream fs = new FileStream(
						   shapeFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					this.shapeBuffer = new byte[fs.Length];
					fs.Read(this.shapeBuffer, 0, this.shapeBuffer.Length);
				}
				this.shapeStream = new MemoryStream(this.shapeBuffer);

				using (System.IO.FileStream fs = new FileStream(
						   shapeIndexFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					this.indexBuffer = new byte[fs.Length];
					fs.Read(this.indexBuffer, 0, this.indexBuffer.Length);
				}
				this.indexStream = new MemoryStream(this.indexBuffer);
			}
			else 
			{
				// Otherwise both files stay open with 8000-byte buffers until Close.
				this.shapeStream = new FileStream(shapeFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8000);
				this.indexStream = new FileStream(shapeIndexFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 8000);
			}

			// The readers must exist before the headers are decoded below. The header type is then
			// fixed for the whole session and drives GetPrimitive. The record count is the .shx
			// length in words minus the 50-word header, divided by 4 words per entry: FileLength
			// 58 gives 2 records.
			this.shapeReader = new BinaryReader(this.shapeStream);
			this.indexReader = new BinaryReader(this.indexStream);
			//Читаем Заголовок файла
			ReadShapeHeader(this.shapeReader);
			//Читаем Заголовок индексного файла
			ReadIndexHeader(this.indexReader);

			// MultiPoint files are treated as Point files. LoadPoint then reads every X/Y pair of a
			// MultiPoint record into one part.
			if (this.shapeHeader.ShapeType == ShapeFileType.TypeMultiPoint)
				this.shapeHeader.ShapeType = ShapeFileType.TypePoint;

			//Ограничиваем работу только 3ю типами примитивов
			if ((this.shapeHeader.ShapeType != ShapeFileType.TypePoint)
				&& (this.shapeHeader.ShapeType != ShapeFileType.TypePolygon)
				&& (this.shapeHeader.ShapeType != ShapeFileType.TypePolyline))
				throw (new Exception("Данный тип объектов не поддерживается!"));				

			//Количество объектов отображения равно количеству записей индексного
			//файла, т.к. каждая запись описывает данные об одном объекте отобр.
			//в shape файле
			this.m_RecordCount = (int)(this.indexHeader.FileLength - 50) / 4;
        }

        public void Open(string fileName)
        {
            Open(fileName, false);
        }

        /// <summary>
        /// Создаёт файлы .shp и .shx для записи объектов (putXYPoint, putPolyline, putPolygon).
        /// Заголовки с типом <see cref="ShapeType"/>, длиной и охватом дописываются при закрытии.
        /// </summary>
        public void Create(string fileName)
        {
            // FileMode.Create truncates existing files of these names. Both files open ReadWrite
            // so Close can rewrite the headers at position 0. ShapeType must be set before Close,
            // because the final headers take the type from shapeHeader and indexHeader.
            this.shapeStream = new FileStream(Path.ChangeExtension(fileName, EXT_SHP), FileMode.Create, FileAccess.ReadWrite);
            this.indexStream = new FileStream(Path.ChangeExtension(fileName, "shx"), FileMode.Create, FileAccess.ReadWrite);
            m_BinaryWriterShape = new BinaryWriter(this.shapeStream);
            m_BinaryWriterIndex = new BinaryWriter(this.indexStream);
            //Охват расширяется записями, поэтому начинается с пустого
            shapeHeader.BndBoxXmin = shapeHeader.BndBoxYmin = double.MaxValue;
            // The minimum starts at MaxValue and the maximum at MinValue, so the first record's
            // box replaces both; if no record is written, Close stores these values.
            shapeHeader.BndBoxXmax = shapeHeader.BndBoxYmax = double.MinValue;
            //Место под заголовки: записи идут с 100-го байта
            _WriteShapeHeader();
            _WriteIndexHeader();
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose only calls Close.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }

        #endregion

        /// <summary>
        /// Searches depth-first: the files of folder come first, then each subdirectory in turn.
        /// Base names are compared case-insensitively and extensions are ignored, so the first
        /// match in enumeration order wins. An empty string means no match, which Open turns into
        /// FileNotFoundException.
        /// </summary>
        private string FindFile(string fileName, string folder)
        {
            DirectoryInfo di = new DirectoryInfo(folder);
            foreach (FileInfo fi in di.GetFiles())
            {
                if (Path.GetFileNameWithoutExtension(fi.FullName).ToLower() == Path.GetFileNameWithoutExtension(fileName).ToLower())
                    return fi.FullName;
            }
            foreach(DirectoryInfo diInner in di.GetDirectories())
            {
                string s = FindFile(fileName, diInner.FullName);
                if (s != string.Empty)
                    return s;
            }
            return string.Empty;
        }

        /// <summary>
        /// Releases whatever Open or Create set up, skipping null fields. In write mode each header
        /// is rewritten with the final length in words before its writer closes. A .shp holding one
        /// polyline record of 8 + 96 bytes is 204 bytes long, so its header gets FileLength 102.
        /// </summary>
        public void Close()
        {
            if (dbf != null)
                dbf.Dispose();

            if (m_BinaryWriterShape != null)
            {
                // Must be set before _WriteShapeHeader, which writes this field.
                shapeHeader.FileLength = (uint)(shapeStream.Length / 2);
                _WriteShapeHeader();
                m_BinaryWriterShape.Close();
                m_BinaryWriterShape = null;
            }
            if (m_BinaryWriterIndex != null)
            {
                indexHeader.FileLength = (uint)(indexStream.Length / 2);
                _WriteIndexHeader();
                m_BinaryWriterIndex.Close();
                m_BinaryWriterIndex = null;
            }
            if (shapeReader != null)
                shapeReader.Close();
            if (indexReader != null)
                indexReader.Close();
            if (shapeStream != null)
                shapeStream.Close();
            if (indexStream != null)
                indexStream.Close();
        }

        /// <summary>
        /// X/Y extent from the .shp header read by Open; Empty until then.
        /// </summary>
        public ExtentD Extent
        {
            get
            {
                return m_BoundingBoxAll;
            }
        }

        /// <summary>
        /// Works only after Open, since only Open creates shapeReader; GetPrimitive takes record
        /// numbers from 1 to this value.
        /// </summary>
        public int Count
        {
            get
            {
                if (shapeReader == null)
                    throw new Exception("Shape-файл еще не открыт!");
                return m_RecordCount;
            }
        }

        /// <summary>
        /// The setter writes the type into both headers, and the put methods never set it
        /// themselves. After Open, a MultiPoint file reports TypePoint.
        /// </summary>
        public ShapeFileType ShapeType
        {
            get
            {
                return this.shapeHeader.ShapeType;
            }
            set
            {
                this.shapeHeader.ShapeType = value;
                this.indexHeader.ShapeType = value;   
            }
        }

        /// <summary>
        /// Dispatches on the file's header type, not on each record's type. The result is null for
        /// a null shape, a record number outside the index, a mismatch between the .shx and .shp
        /// record numbers, or counts and coordinates that fail validation.
        /// </summary>
        public PrimitiveD GetPrimitive(int recordNumber) 
		{
            switch(this.shapeHeader.ShapeType)
            {
                case ShapeFileType.TypePoint:
                    return LoadPoint(recordNumber);
                case ShapeFileType.TypePolyline:
                    return LoadPolyline(recordNumber);
                case ShapeFileType.TypePolygon:
                    return LoadPolygon(recordNumber);
            }
            throw new NotSupportedException();
			
		}

        //чтение точки
        private PrimitiveD LoadPoint(int RecordNum) 
		{
			// Reads a Point or MultiPoint record into a primitive with one part. A plain point has
			// one X/Y pair right after the type, while a MultiPoint record first has a 32-byte box
			// and a point count, so three points there become one part of three points.
			PrimitiveD primitive = null;

			if (FindOffset(RecordNum))
			{
				//Позиция указателя потока на начало координат точки
                GetRecordHeader(m_IndexRecordHeader.offset*2);
				// The number stored in the .shp record must equal the requested one; otherwise
				// null is returned.
				if (m_ShapeRecordHeader.RecordNumber == RecordNum)
				{
					ShapeFileType shapeType = (ShapeFileType)shapeReader.ReadUInt32();
					if (shapeType==ShapeFileType.TypeNullShape)  
                        return primitive;

					int numPoints = 1;
					if (shapeType == ShapeFileType.TypeMultiPoint)
					{
						//Пропускаем ограничивающий прямоугольник
						shapeReader.ReadDouble();
						shapeReader.ReadDouble();
						shapeReader.ReadDouble();
						shapeReader.ReadDouble();
						numPoints = shapeReader.ReadInt32();
						// Checking the count before the loop stops a corrupt value from driving
						// reads past the end of the stream.
						if (!CountsFit(0, numPoints))
							return null;
					}
					primitive = new PrimitiveD(GetPrimitiveType(shapeType), 0);
					PartD part = new PartD();
                    part.BeginEdit(numPoints);
					for (int ptId = 0; ptId < numPoints; ptId++)
					{
					//Здесь можно получить неправильную координату! Если с этой координатой
					//выполнить операции шейпфайла, то возникают исключения в других частях приложения!
					PointD pnt = new PointD(shapeReader.ReadDouble(),shapeReader.ReadDouble());
					// Each coordinate must lie within half the double range. NaN fails every
					// comparison and infinities exceed the bounds, so both are rejected with null.
					if (!(pnt.X >= double.MinValue/2 && pnt.X <= double.MaxValue/2) ||
						!(pnt.Y >= double.MinValue/2 && pnt.Y <= double.MaxValue/2))
                        return null;
					part.AddPoint(pnt);
					}
					part.EndEdit();
                    primitive.BeginEdit();
					primitive.AddPart( part );
					primitive.EndEdit(PrimitiveNormalizationMode.ExtendLastPoint);
					//Данные атрибутивной таблицы
                    primitive.DataRow = this.dbf.ReadDataRow(RecordNum-1);
				}
			}
			return primitive;
		}

        //чтение объекта линии
        private PrimitiveD LoadPolyline(int RecordNum)
		{
			// Reads a polyline record: type, a 32-byte box that is skipped, the part and point
			// counts, the part start indices and then all points in order. Each part runs from its
			// start index to the next one, and the last part runs to NumPoints. Adjacent duplicate
			// points are dropped, parts left with fewer than two points are not added, and null is
			// returned if no part remains.
			PrimitiveD primitive = null;

			if (FindOffset(RecordNum))
			{
				//Позиция указателя потока на начало координат линии
				GetRecordHeader(m_IndexRecordHeader.offset*2);

				if (m_ShapeRecordHeader.RecordNumber == RecordNum)
				{
					ShapeFileType shapeType = (ShapeFileType)shapeReader.ReadUInt32();
					if (shapeType == ShapeFileType.TypeNullShape) 
                        return primitive;
					primitive = new PrimitiveD(GetPrimitiveType(shapeType), 0);

					primitive.BeginEdit();
                    //Пропускаем ограничивающий прямоугольник
                    shapeReader.ReadDouble();
                    shapeReader.ReadDouble();
                    shapeReader.ReadDouble();
                    shapeReader.ReadDouble();
							
					int NumParts = shapeReader.ReadInt32();
					int NumPoints= shapeReader.ReadInt32();
					if (!CountsFit(NumParts, NumPoints))
						return null;
					
					int[] ParPoints = new int[NumParts];
                    PartD part;
					
					for(int i=0;i < NumParts;i++)
					{ 
						ParPoints[i] = shapeReader.ReadInt32();
					}
					if (!PartsFit(ParPoints, NumPoints))
						return null;
					
					// Цикл по всем контурам читаем точки
					for( int p=0;p < NumParts;p++)
					{
						int pc = 0;
						if(p == NumParts - 1)
						{
						    // With NumPoints 10 and starts { 0, 3, 7 }, the last part gets 10 - 7
						    // = 3 points and the earlier parts get 3 and 4.
						    pc =  NumPoints - ParPoints[p]; // Количество точек для последнего контура 
						}
						else
						{
							pc = ParPoints[p+1] - ParPoints[p];// Количество точек для текущего контура
						}

                        List<PointD> pts = new  List<PointD>();
                        
                        PointD pnt = new PointD();
						// The first point is read outside the loop so that each later point can be
						// compared with the last one kept.
						pnt.X = shapeReader.ReadDouble(); // Читаем первую точку
						pnt.Y = shapeReader.ReadDouble();
                        pts.Add(pnt);
						
						// В цикле читаем все точки кроме первой
						for( int ptId = 1; ptId < pc; ptId++)
						{
							PointD pntTmp = new PointD();
							pntTmp.X = shapeReader.ReadDouble();
							pntTmp.Y = shapeReader.ReadDouble();
							//Убираем дубликаты соседних точек
							if (!pntTmp.Equals(pnt)) 
							{
								pts.Add(pntTmp);
								pnt = pntTmp;// Запоминаем вычитанную точку
							}
						}
                        part = new PartD(pts.ToArray());
                        pts.Clear();
                        // A part needs at least two distinct points to form a line.
                        if (part.Count > 1)
                        { 
						primitive.AddPart(part);
                        }
					}

                    // The attribute row index is the 1-based record number minus one.
                    primitive.DataRow = dbf.ReadDataRow(RecordNum - 1);
                    primitive.EndEdit(PrimitiveNormalizationMode.ExtendLastPoint);
				}
			}
            // A record whose parts were all discarded yields null rather than an empty primitive.
            if (primitive != null && primitive.Count > 0)
            {
                return primitive;
            }
            else
            {
                return null;
            }
		}

        //чтение объекта полигон
        private PrimitiveD LoadPolygon(int recordNumber) 
		{
			// Reads a polygon record with the same layout and part arithmetic as LoadPolyline, but
			// keeps every point, repeats included, and adds each ring as a part whatever its size.
			PrimitiveD primitive = null;

			if (FindOffset(recordNumber))
			{
				GetRecordHeader(m_IndexRecordHeader.offset * 2);
				
				if(m_ShapeRecordHeader.RecordNumber == recordNumber)
				{
					ShapeFileType shapeType = (ShapeFileType)shapeReader.ReadUInt32();
					if (shapeType == ShapeFileType.TypeNullShape) 
                        return primitive;
					primitive = new PrimitiveD(GetPrimitiveType(shapeType), 0);
					primitive.BeginEdit();

					//Пропускаем ограничивающий прямоугольник
					shapeReader.ReadDouble();
					shapeReader.ReadDouble();
					shapeReader.ReadDouble();
					shapeReader.ReadDouble();
					
					int NumParts = shapeReader.ReadInt32();
					int NumPoints = shapeReader.ReadInt32();
					if (!CountsFit(NumParts, NumPoints))
						return null;
					int[] ParPoints = new int[NumParts];
					
					for(int i=0;i < NumParts;i++)
					{ 
						ParPoints[i] = shapeReader.ReadInt32();
					}
					if (!PartsFit(ParPoints, NumPoints))
						return null;
					
					// Цикл по всем контурам читаем точки
					for( int p=0;p < NumParts;p++)
					{
						int pc = 0;
						if(p == NumParts - 1)
						{
							pc =  NumPoints - ParPoints[p]; // Количество точек для последнего контура 
						}
						else
						{
							pc = ParPoints[p+1] - ParPoints[p];// Количество точек для текущего контура	  
						}
						PartD part = new PartD();
                        
                        part.BeginEdit(pc);
						
						// В цикле читаем все точки контура
						for(int ptId = 0;ptId < pc;ptId++)
						{
                            part.AddPoint(shapeReader.ReadDouble(),shapeReader.ReadDouble());
						}
                        part.EndEdit();
						primitive.AddPart(part);
					}
                    // The attribute row index is the 1-based record number minus one.
                    primitive.DataRow = this.dbf.ReadDataRow(recordNumber - 1);
				    primitive.EndEdit(PrimitiveNormalizationMode.ExtendLastPoint);
				}
			}		
			return primitive;
		}

        //запись полилинии в свой файл
        public void putPolyline(ShpPolyline ShpPolyline)
        {
            // Appends one polyline record to both files; the record number is the running count
            // after the increment, so the first record is 1. u is the content length in bytes: one
            // part of 3 points gives 44 + 4 + 48 = 96 bytes, stored as 48 words. The offset is the
            // current .shp length, so the first record starts at byte 100 and is indexed as 50
            // words.
            m_RecordCount++;

            uint u = SHAPE_HEADER_SIZE + 4 * (uint)ShpPolyline.Parts.Length + 16 * (uint)(ShpPolyline.thePoints.Length);
            uint offset = (uint)this.shapeStream.Length;

            // Both values are swapped here because the record-header writers write fields
            // unchanged.
            m_ShapeRecordHeader.ContentLength = BitSwap(u / 2);
            m_ShapeRecordHeader.RecordNumber = BitSwap((uint)m_RecordCount);

            m_IndexRecordHeader.ContentLength = BitSwap(u / 2);
            m_IndexRecordHeader.offset = BitSwap(offset / 2);

            // Each stream is moved to its end first, so records always append in call order,
            // wherever earlier writes left the position.
            indexStream.Position = indexStream.Length;
            _WriteIndexRecordHeader(m_IndexRecordHeader);

            shapeStream.Position = shapeStream.Length;
            _WriteShapeRecordHeader(m_ShapeRecordHeader);

            // Type, box, counts and coordinates are little-endian in the format and are written
            // unswapped.
            m_BinaryWriterShape.Write((UInt32)ShpPolyline.ShapeType);

            m_BinaryWriterShape.Write(ShpPolyline.Box.XMin);
            m_BinaryWriterShape.Write(ShpPolyline.Box.YMin);
            m_BinaryWriterShape.Write(ShpPolyline.Box.XMax);
            m_BinaryWriterShape.Write(ShpPolyline.Box.YMax);

            m_BinaryWriterShape.Write(ShpPolyline.NumParts);
            m_BinaryWriterShape.Write(ShpPolyline.NumPoints);

            for (int i = 0; i < ShpPolyline.NumParts; i++)
                m_BinaryWriterShape.Write(ShpPolyline.Parts[i]);

            for (int i = 0; i < ShpPolyline.NumPoints; i++)
            {
                m_BinaryWriterShape.Write(ShpPolyline.thePoints[i].X);
                m_BinaryWriterShape.Write(ShpPolyline.thePoints[i].Y);
            }

            // Widens the file extent in shapeHeader by the record's box; Close writes that extent
            // into both headers.
            if (ShpPolyline.Box.XMin < shapeHeader.BndBoxXmin)
                shapeHeader.BndBoxXmin = ShpPolyline.Box.XMin;
            if (ShpPolyline.Box.XMax > shapeHeader.BndBoxXmax)
                shapeHeader.BndBoxXmax = ShpPolyline.Box.XMax;
            if (ShpPolyline.Box.YMin < shapeHeader.BndBoxYmin)
                shapeHeader.BndBoxYmin = ShpPolyline.Box.YMin;
            if (ShpPolyline.Box.YMax > shapeHeader.BndBoxYmax)
                shapeHeader.BndBoxYmax = ShpPolyline.Box.YMax;
        }

        //запись полигона в свой файл
        public void putPolygon(ShpPolygon ShpPolygon)
        {
            // Uses the same record layout and length arithmetic as putPolyline; ring closure and
            // orientation are taken as given in thePoints.
            m_RecordCount++;

            uint u = SHAPE_HEADER_SIZE + 4 * (uint)ShpPolygon.Parts.Length + 16 * (uint)(ShpPolygon.thePoints.Length);
            uint offset = (uint)this.shapeStream.Length;

            m_ShapeRecordHeader.ContentLength = BitSwap(u / 2);
            m_ShapeRecordHeader.RecordNumber = BitSwap((uint)m_RecordCount);

            m_IndexRecordHeader.ContentLength = BitSwap(u / 2);
            m_IndexRecordHeader.offset = BitSwap(offset / 2);

            indexStream.Position = indexStream.Length;
            _WriteIndexRecordHeader(m_IndexRecordHeader);

            shapeStream.Position = shapeStream.Length;
            _WriteShapeRecordHeader(m_ShapeRecordHeader);

            m_BinaryWriterShape.Write((UInt32)ShpPolygon.ShapeType);

            m_BinaryWriterShape.Write(ShpPolygon.Box.XMin);
            m_BinaryWriterShape.Write(ShpPolygon.Box.YMin);
            m_BinaryWriterShape.Write(ShpPolygon.Box.XMax);
            m_BinaryWriterShape.Write(ShpPolygon.Box.YMax);

            m_BinaryWriterShape.Write(ShpPolygon.NumParts);
            m_BinaryWriterShape.Write(ShpPolygon.NumPoints);

            for (int i = 0; i < ShpPolygon.NumParts; i++)
                m_BinaryWriterShape.Write(ShpPolygon.Parts[i]);

            for (int i = 0; i < ShpPolygon.NumPoints; i++)
            {
                m_BinaryWriterShape.Write(ShpPolygon.thePoints[i].X);
                m_BinaryWriterShape.Write(ShpPolygon.thePoints[i].Y);
            }

            if (ShpPolygon.Box.XMin < shapeHeader.BndBoxXmin)
                shapeHeader.BndBoxXmin = ShpPolygon.Box.XMin;
            if (ShpPolygon.Box.XMax > shapeHeader.BndBoxXmax)
                shapeHeader.BndBoxXmax = ShpPolygon.Box.XMax;
            if (ShpPolygon.Box.YMin < shapeHeader.BndBoxYmin)
                shapeHeader.BndBoxYmin = ShpPolygon.Box.YMin;
            if (ShpPolygon.Box.YMax > shapeHeader.BndBoxYmax)
                shapeHeader.BndBoxYmax = ShpPolygon.Box.YMax;            
        }

        public void putXYPoint(ShpPoint ShpPoint)
        {
            m_RecordCount++;
            // The content length comes from the marshaled size of the ShpPoint object rather than
            // from the bytes written below, which are 4 for the type and 16 for X and Y.
            uint u = (uint)Marshal.SizeOf(ShpPoint);
            uint offset = (uint)this.shapeStream.Length;

            m_ShapeRecordHeader.ContentLength = BitSwap(u / 2);
            m_ShapeRecordHeader.RecordNumber = BitSwap((uint)m_RecordCount);

            m_IndexRecordHeader.ContentLength = BitSwap(u / 2);
            m_IndexRecordHeader.offset = BitSwap(offset / 2);

            indexStream.Position = indexStream.Length;
            _WriteIndexRecordHeader(m_IndexRecordHeader);

            shapeStream.Position = shapeStream.Length;
            _WriteShapeRecordHeader(m_ShapeRecordHeader);

            m_BinaryWriterShape.Write((UInt32)ShpPoint.ShapeType);
            m_BinaryWriterShape.Write(ShpPoint.thePoint.X);
            m_BinaryWriterShape.Write(ShpPoint.thePoint.Y);

            // A point has no box, so its own coordinates widen the extent.
            if (ShpPoint.thePoint.X < shapeHeader.BndBoxXmin)
                shapeHeader.BndBoxXmin = ShpPoint.thePoint.X;
            if (ShpPoint.thePoint.X > shapeHeader.BndBoxXmax)
                shapeHeader.BndBoxXmax = ShpPoint.thePoint.X;
            if (ShpPoint.thePoint.Y < shapeHeader.BndBoxYmin)
                shapeHeader.BndBoxYmin = ShpPoint.thePoint.Y;
            if (ShpPoint.thePoint.Y > shapeHeader.BndBoxYmax)
                shapeHeader.BndBoxYmax = ShpPoint.thePoint.Y;
        }

        /// <summary>
        /// Coordinate pair used by the Shp input classes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Point
        {
            public double X;
            public double Y;
        }

        /// <summary>
        /// The attribute table shared with the Dbf that Open creates; it stays empty until then.
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return this.dataTable;
            }
        }
    }
}
