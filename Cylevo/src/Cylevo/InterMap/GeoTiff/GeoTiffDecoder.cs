/*
 * Reads one channel of a GeoTIFF raster through LibTiff into a 2D array indexed [row, column] and
 * wraps it in a grid. The reader is chosen by sample format, bit depth and tiled-or-striped
 * layout. The rows are then optionally mirrored. If a GeoKey directory is present, an SRID, an
 * extent and a value multiplier are derived from the geo keys, the single tie point and the pixel
 * scale. LoadGeoTiff yields float data in a GridF, LoadGeoTiffAsGrid yields double data in a Grid,
 * and both share the same readers and geo-key helpers.
 */
using BitMiracle.LibTiff.Classic;
using Cylevo.InterMap.Geometry;
using Cylevo.InterMap.Grids;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cylevo.InterMap.GeoTiff
{
	/// <summary>
	/// Загрузка GeoTiff файлов.
	/// </summary>
	class GeoTiffDecoder
	{
		/// <summary>
		/// GeoTIFF tags that are cast into TiffTag so GetField can look them up;
		/// ReadGetKeyDirectoryTag also compares their integer values with a key's location field.
		/// </summary>
		private static readonly TiffTag GeoKeyDirectoryTag = (TiffTag)34735;
		private static readonly TiffTag GeoDoubleParamsTag = (TiffTag)34736;
		private static readonly TiffTag GeoAsciiParamsTag = (TiffTag)34737;

		public static GeoTiffDecoder Default { get; }

		/// <summary>
		/// Runs once before the first use of any static member. The handler is registered through
		/// the static Tiff.SetErrorHandler, so it applies to every Tiff opened in the process, not
		/// only to this decoder.
		/// </summary>
		static GeoTiffDecoder()
		{
			Default = new GeoTiffDecoder();
			Tiff.SetErrorHandler(new GeoTiffErrorHandler());
		}

		/// <summary>
		/// Controls two things that must agree: whether the rows are mirrored so that row 0 ends up
		/// as the bottom row, and which formula _ExtentFromTiePoints uses. Both are read during one
		/// load call.
		/// </summary>
		public bool IsInvertY { get; set; } = true;

		/// <summary>
		/// Загрузка GeoTiff в слой <see cref="GridF"/>.
		/// </summary>
		/// <param name="fileName">Имя файла GeoTiff.</param>
		/// <param name="channel">Номер канала с данными (если пользователь знает наверняка, что в файле <b>не будет</b> альфа-канала, то может здесь указать 0).</param>
		/// <returns>Загруженный GeoTiff в виде слоя.</returns>
		public GridF LoadGeoTiff(string fileName, int channel = 0)
		{
			using Tiff tiff = Tiff.Open(fileName, "r");
			// BitDepth
			int bitDepth = tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
			// Data type
			TiffSampleFormat dataType = ReadSampleFormat(tiff);

			string str = "";

			tiff.FieldWithTag(TiffTag.GEOTIFF_MODELPIXELSCALETAG);
			for (int i = 0; i < tiff.GetTagListCount(); i++)
			{
				TiffTag tag = (TiffTag)tiff.GetTagListEntry(i);
				TiffFieldInfo fieldInfo = tiff.FieldWithTag(tag);
				str += string.Format("TAG {0} {1} {2}\n", tag, fieldInfo.Name, fieldInfo.Type);

				FieldValue[] val = tiff.GetField(tag);

				if (fieldInfo.Type == TiffType.DOUBLE)
				{
					str += string.Format("    {0}\n", val[0]);
					foreach (double w in val[1].ToDoubleArray())
					{
						str += FormattableString.Invariant($"    {w}\n");
					}
				}
				else if (fieldInfo.Type == TiffType.SHORT)
				{
					str += string.Format("    {0}\n", val[0]);
					foreach (short w in val[1].ToShortArray())
					{
						str += string.Format("    {0} (0x{1:x4})\n", w, w);
					}
				}
				else if (fieldInfo.Type == TiffType.ASCII)
				{
					str += string.Format("    {0}\n", val[0]);
					string w = val[1].ToString();
					str += "    " + w + "\n";
				}
			}


			bool isTiled = tiff.IsTiled();
			float[,] data;
			// A file without SAMPLEFORMAT reports Undefined, which is accepted only for 8-bit
			// data. So a 16- or 32-bit file lacking that tag, and any other combination (such as
			// 16-bit unsigned or 64-bit float), reaches the NotSupportedException below.
			if (dataType == TiffSampleFormat.Int && bitDepth == 16 && isTiled)
				data = _ReadTiledInt16(tiff, channel);
			else if (dataType == TiffSampleFormat.Int && bitDepth == 16 && !isTiled)
				data = _ReadStripedInt16(tiff, channel);
			else if (dataType == TiffSampleFormat.Int && bitDepth == 32 && isTiled)
				data = _ReadTiledInt32(tiff, channel);
			else if (dataType == TiffSampleFormat.Int && bitDepth == 32 && !isTiled)
				data = _ReadStripedInt32(tiff, channel);
			else if ((dataType == TiffSampleFormat.Uint || dataType == TiffSampleFormat.Undefined) && bitDepth == 8 && isTiled)
				data = _ReadTiledByte(tiff, channel);
			else if ((dataType == TiffSampleFormat.Uint || dataType == TiffSampleFormat.Undefined) && bitDepth == 8 && !isTiled)
				data = _ReadStripedByte(tiff, channel);
			else if (dataType == TiffSampleFormat.Uint && bitDepth == 32 && isTiled)
				data = _ReadTiledUInt32(tiff, channel);
			else if (dataType == TiffSampleFormat.Uint && bitDepth == 32 && !isTiled)
				data = _ReadStripedUInt32(tiff, channel);
			else if (dataType == TiffSampleFormat.IEEEFP && bitDepth == 32 && isTiled)
				data = _ReadTiledFloat(tiff, channel);
			else if (dataType == TiffSampleFormat.IEEEFP && bitDepth == 32 && !isTiled)
				data = _ReadStripedFloat(tiff, channel);
			else
				throw new NotSupportedException($"Не поддерживается формат данных {dataType} с битностью {bitDepth}");

			// The flip happens before georeferencing because the inverted extent formula assumes
			// that row 0 is the bottom of the image.
			if (IsInvertY)
				_InvertY(data);

			// A null directory means the file has no GeoKeyDirectory tag, and the method falls
			// through to a grid with no extent or SRID.
			var geoKeyDirectory = ReadGetKeyDirectoryTag(tiff);

			if (geoKeyDirectory != null)
			{
				// Once a key directory exists, the pixel scale and tie point tags are required,
				// because both helpers index the GetField result without checking it for null.
				double[] modelPixelScale = ReadGeoTiffModelPixelScaleField(tiff);
				GeoTiffTiePoint[] tiePoints = ReadGeoTiffModelTiePoints(tiff);

				int srid;
				// The dictionary indexer throws KeyNotFoundException if the key is missing. The
				// (int) casts below unbox successfully only when the key was stored inline
				// (location 0) as an int.
				GeoTiffModelType modelType = (GeoTiffModelType)geoKeyDirectory[GeoTiffKey.GTModelTypeGeoKey];
				if (modelType == GeoTiffModelType.Geographic)
					srid = (int)geoKeyDirectory[GeoTiffKey.GeographicTypeGeoKey];
				else if (modelType == GeoTiffModelType.Projected)
					srid = (int)geoKeyDirectory[GeoTiffKey.ProjectedCSTypeGeoKey];
				else
					throw new NotSupportedException(
						"Типы систем координат кроме ModelTypeProjected и ModelTypeGeographic не поддерживаются");

				// Чтобы разобраться с корректным извлечением экстента, я прошёл по ссылкам
				// http://geotiff.maptools.org/spec/geotiff2.6.html
				// http://docs.opengeospatial.org/is/19-008r4/19-008r4.html#_local_definition_of_boundingbox
				// Так что теоретически компонента Z могла бы поддерживаться.
				if (tiePoints.Length > 1)
					throw new NotSupportedException(
						"Не поддерживаются GeoTIFF файлы, содержащие более одной точки привязки");
				// Together with the previous check, this leaves exactly one tie point, so Single
				// below cannot throw.
				if (tiePoints.Length < 1)
					throw new NotSupportedException("Не поддерживаются GeoTIFF файлы без точки привязки");
				GeoTiffTiePoint tiePoint = tiePoints.Single();
				if (tiePoint.I != 0 || tiePoint.J != 0)
					throw new NotSupportedException("Не поддерживаются GeoTIFF с привязкой к точке, отличной от (0, 0)");
				if (tiePoint.K != 0 || tiePoint.Z != 0)
					throw new NotSupportedException("Не поддерживаются GeoTIFF с привязкой к трёхмерной точке");

				int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
				int height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
				// Only ScaleX and ScaleY feed the extent; ScaleZ is handled separately below as a
				// value multiplier.
				ExtentD extent = _ExtentFromTiePoints(tiePoint, width, height, modelPixelScale[0], modelPixelScale[1]);

				// GRID_UNITS не записывается по стандарту, но QGIS почему-то начал записывать.
				// Это совершенно бесполезная штука, поскольку для вычисления экстента он не используется (!),
				// а выдаётся в Векторной математике как метр. :-(
				// Пришлось парсить это значение и умножать DEM на него.
				LinearUnit dataUnit;
				// Without a vertical unit key, the values are taken as meters.
				if (geoKeyDirectory.TryGetValue(GeoTiffKey.VerticalUnitsGeoKey, out object dataUnitObj))
					dataUnit = (LinearUnit)dataUnitObj;
				else
					dataUnit = LinearUnit.Meter;
				double unitsPerMeter = dataUnit.UnitsPerMeter();
				// The pixel scale tag is read again for its third element, ScaleZ. For example, a
				// scale of (30, 30, 0.5) with meters gives unitsPerMeter = 1 × 0.5, so every value
				// is halved.
				FieldValue[] pixScale = tiff.GetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG);
				if (pixScale != null)
				{
					double[] pixSizes = pixScale[1].ToDoubleArray();
					// ScaleZ = 0 (двумерные файлы по спецификации GeoTIFF, так пишет GDAL) или его нет - без масштаба
					if (pixSizes.Length > 2 && pixSizes[2] != 0)
						unitsPerMeter *= pixSizes[2];
				}

				var grid = new GridF(data, extent, srid);
				// The multiplication pass is skipped when the combined factor is exactly 1, for
				// example meters with no ScaleZ or a ScaleZ of 0.
				if (unitsPerMeter != 1)
					GridOp.Mul(grid, unitsPerMeter);
				return grid;
			}

			// Without geo keys the grid gets the data only.
			return new GridF(data);
		}

		/// <summary>
		/// Same pipeline as LoadGeoTiff, but it produces double values. Int32 and UInt32 have
		/// dedicated double readers because float keeps only 24 significant bits; for example,
		/// 16777217 would become 16777216. 8-bit, 16-bit and float32 samples are exact in float, so
		/// they are read as float and then widened.
		/// </summary>
		public Grid LoadGeoTiffAsGrid(string fileName, int channel = 0)
		{
			using Tiff tiff = Tiff.Open(fileName, "r");
			// BitDepth
			int bitDepth = tiff.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
			// Data type
			TiffSampleFormat dataType = ReadSampleFormat(tiff);

			string str = "";

			tiff.FieldWithTag(TiffTag.GEOTIFF_MODELPIXELSCALETAG);
			for (int i = 0; i < tiff.GetTagListCount(); i++)
			{
				TiffTag tag = (TiffTag)tiff.GetTagListEntry(i);
				TiffFieldInfo fieldInfo = tiff.FieldWithTag(tag);
				str += string.Format("TAG {0} {1} {2}\n", tag, fieldInfo.Name, fieldInfo.Type);

				FieldValue[] val = tiff.GetField(tag);

				if (fieldInfo.Type == TiffType.DOUBLE)
				{
					str += string.Format("    {0}\n", val[0]);
					foreach (double w in val[1].ToDoubleArray())
					{
						str += FormattableString.Invariant($"    {w}\n");
					}
				}
				else if (fieldInfo.Type == TiffType.SHORT)
				{
					str += string.Format("    {0}\n", val[0]);
					foreach (short w in val[1].ToShortArray())
					{
						str += string.Format("    {0} (0x{1:x4})\n", w, w);
					}
				}
				else if (fieldInfo.Type == TiffType.ASCII)
				{
					str += string.Format("    {0}\n", val[0]);
					string w = val[1].ToString();
					str += "    " + w + "\n";
				}
			}


			bool isTiled = tiff.IsTiled();
			double[,] data;
			// Dispatch mirrors LoadGeoTiff case by case. Only the reader or conversion differs, so
			// the two chains must be kept in step when a format is added.
			if (dataType == TiffSampleFormat.Int && bitDepth == 16 && isTiled)
				data = _ToArrayOfDouble(_ReadTiledInt16(tiff, channel));
			else if (dataType == TiffSampleFormat.Int && bitDepth == 16 && !isTiled)
				data = _ToArrayOfDouble(_ReadStripedInt16(tiff, channel));
			else if (dataType == TiffSampleFormat.Int && bitDepth == 32 && isTiled)
				data = _ReadTiledInt32AsDouble(tiff, channel);
			else if (dataType == TiffSampleFormat.Int && bitDepth == 32 && !isTiled)
				data = _ReadStripedInt32AsDouble(tiff, channel);
			else if ((dataType == TiffSampleFormat.Uint || dataType == TiffSampleFormat.Undefined) && bitDepth == 8 && isTiled)
				data = _ToArrayOfDouble(_ReadTiledByte(tiff, channel));
			else if ((dataType == TiffSampleFormat.Uint || dataType == TiffSampleFormat.Undefined) && bitDepth == 8 && !isTiled)
				data = _ToArrayOfDouble(_ReadStripedByte(tiff, channel));
			else if (dataType == TiffSampleFormat.Uint && bitDepth == 32 && isTiled)
				data = _ReadTiledUInt32AsDouble(tiff, channel);
			else if (dataType == TiffSampleFormat.Uint && bitDepth == 32 && !isTiled)
				data = _ReadStripedUInt32AsDouble(tiff, channel);
			else if (dataType == TiffSampleFormat.IEEEFP && bitDepth == 32 && isTiled)
				data = _ToArrayOfDouble(_ReadTiledFloat(tiff, channel));
			else if (dataType == TiffSampleFormat.IEEEFP && bitDepth == 32 && !isTiled)
				data = _ToArrayOfDouble(_ReadStripedFloat(tiff, channel));
			else
				throw new NotSupportedException($"Не поддерживается формат данных {dataType} с битностью {bitDepth}");

			// The double overload of _InvertY is used here; it flips the rows in place, exactly as
			// the float one does.
			if (IsInvertY)
				_InvertY(data);

			var geoKeyDirectory = ReadGetKeyDirectoryTag(tiff);

			if (geoKeyDirectory != null)
			{
				double[] modelPixelScale = ReadGeoTiffModelPixelScaleField(tiff);
				GeoTiffTiePoint[] tiePoints = ReadGeoTiffModelTiePoints(tiff);

				int srid;
				GeoTiffModelType modelType = (GeoTiffModelType)geoKeyDirectory[GeoTiffKey.GTModelTypeGeoKey];
				if (modelType == GeoTiffModelType.Geographic)
					srid = (int)geoKeyDirectory[GeoTiffKey.GeographicTypeGeoKey];
				else if (modelType == GeoTiffModelType.Projected)
					srid = (int)geoKeyDirectory[GeoTiffKey.ProjectedCSTypeGeoKey];
				else
					throw new NotSupportedException(
						"Типы систем координат кроме ModelTypeProjected и ModelTypeGeographic не поддерживаются");

				// Чтобы разобраться с корректным извлечением экстента, я прошёл по ссылкам
				// http://geotiff.maptools.org/spec/geotiff2.6.html
				// http://docs.opengeospatial.org/is/19-008r4/19-008r4.html#_local_definition_of_boundingbox
				// Так что теоретически компонента Z могла бы поддерживаться.
				if (tiePoints.Length > 1)
					throw new NotSupportedException(
						"Не поддерживаются GeoTIFF файлы, содержащие более одной точки привязки");
				if (tiePoints.Length < 1)
					throw new NotSupportedException("Не поддерживаются GeoTIFF файлы без точки привязки");
				GeoTiffTiePoint tiePoint = tiePoints.Single();
				if (tiePoint.I != 0 || tiePoint.J != 0)
					throw new NotSupportedException("Не поддерживаются GeoTIFF с привязкой к точке, отличной от (0, 0)");
				if (tiePoint.K != 0 || tiePoint.Z != 0)
					throw new NotSupportedException("Не поддерживаются GeoTIFF с привязкой к трёхмерной точке");

				int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
				int height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
				ExtentD extent = _ExtentFromTiePoints(tiePoint, width, height, modelPixelScale[0], modelPixelScale[1]);

				// GRID_UNITS не записывается по стандарту, но QGIS почему-то начал записывать.
				// Это совершенно бесполезная штука, поскольку для вычисления экстента он не используется (!),
				// а выдаётся в Векторной математике как метр. :-(
				// Пришлось парсить это значение и умножать DEM на него.
				LinearUnit heightUnit;
				// Same unit handling as LoadGeoTiff: a missing VerticalUnitsGeoKey means meters,
				// and a non-zero ScaleZ multiplies the factor.
				if (geoKeyDirectory.TryGetValue(GeoTiffKey.VerticalUnitsGeoKey, out object heightUnitObj))
					heightUnit = (LinearUnit)heightUnitObj;
				else
					heightUnit = LinearUnit.Meter;
				double unitsPerMeter = heightUnit.UnitsPerMeter();
				FieldValue[] pixScale = tiff.GetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG);
				if (pixScale != null)
				{
					double[] pixSizes = pixScale[1].ToDoubleArray();
					// ScaleZ = 0 (двумерные файлы по спецификации GeoTIFF, так пишет GDAL) или его нет - без масштаба
					if (pixSizes.Length > 2 && pixSizes[2] != 0)
						unitsPerMeter *= pixSizes[2];
				}

				// GridOp.Mul receives the Grid here, so it is expected to accept both grid types.
				var grid = new Grid(data, extent, srid);
				if (unitsPerMeter != 1)
					GridOp.Mul(grid, unitsPerMeter);
				return grid;
			}

			// Without geo keys the grid gets only its data.
			return new Grid(data);
		}

		/// <summary>
		/// Returns Undefined when the SAMPLEFORMAT tag is absent, otherwise the first value. The
		/// dispatch in both loaders relies on this for 8-bit files written without the tag.
		/// </summary>
		protected TiffSampleFormat ReadSampleFormat(Tiff tiff)
		{
			FieldValue[] v = tiff.GetField(TiffTag.SAMPLEFORMAT);
			if (v == null)
				return TiffSampleFormat.Undefined;
			return (TiffSampleFormat)v[0].ToInt();
		}

		/// <summary>
		/// Parses the GeoKeyDirectory as 16-bit values: a 4-value header whose last value is the
		/// key count, then 4 values per key (id, location, count, value or offset). Location 0
		/// stores the value inline. The GeoDoubleParams location indexes into that tag's doubles,
		/// giving a scalar for count 1 and a copied array otherwise. The GeoAsciiParams location
		/// cuts a substring. Any other location maps to null. A repeated key id keeps the last
		/// entry. Returns null if the directory tag is absent.
		/// </summary>
		protected Dictionary<GeoTiffKey, object> ReadGetKeyDirectoryTag(Tiff tiff)
		{
			FieldValue[] geoKeyDirectoryTag = tiff.GetField(GeoKeyDirectoryTag);

			if (geoKeyDirectoryTag == null)
				return null;

			BinaryReader inp = new BinaryReader(new MemoryStream(geoKeyDirectoryTag[1].ToByteArray()));
			inp.ReadInt16(); //skip dir version
			inp.ReadInt16(); //skip keys revision
			inp.ReadInt16(); //skip minor key revision
			// The fourth header value is the number of 4-value key entries that follow.
			int keyCount = inp.ReadInt16();

			// Either parameter tag may be absent and then stays null; a key that points into a
			// missing tag throws when it is indexed below.
			double[] geoDoubleParams = tiff.GetField(GeoDoubleParamsTag)?[1].ToDoubleArray();
			string geoAsciiParams = tiff.GetField(GeoAsciiParamsTag)?[1].ToString();

			Dictionary<GeoTiffKey, object> res = new Dictionary<GeoTiffKey, object>();
			for (int i = 0; i < keyCount; i++)
			{
				GeoTiffKey keyId = (GeoTiffKey)inp.ReadInt16();
				// The location is read unsigned because the parameter tag numbers are above 32767;
				// read as Int16 they would turn negative and never match the comparisons below.
				int tagLocation = inp.ReadUInt16();
				int count = inp.ReadInt16();
				int valueOrOffset = inp.ReadInt16();
				if (tagLocation == 0)
					res[keyId] = valueOrOffset;
				else if (tagLocation == (int)GeoDoubleParamsTag && count == 1)
					res[keyId] = geoDoubleParams[valueOrOffset];
				else if (tagLocation == (int)GeoDoubleParamsTag)
				{
					double[] d = new double[count];
					Array.Copy(geoDoubleParams, valueOrOffset, d, 0, count);
					res[keyId] = d;
				}
				else if (tagLocation == (int)GeoAsciiParamsTag)
				{
					// The count includes a terminator character, so count - 1 characters are taken
					// from the offset.
					res[keyId] = geoAsciiParams.Substring(valueOrOffset, count - 1);
				}
				else
				{
					// Keys stored in any other tag are kept, but without a value.
					res[keyId] = null;
				}
			}

			return res;
		}

		/// <summary>
		/// LibTiff returns the value count in element 0 and the doubles in element 1; only the
		/// doubles are returned, and the callers use the elements at indexes 0 to 2.
		/// </summary>
		protected double[] ReadGeoTiffModelPixelScaleField(Tiff tiff)
		{
			FieldValue[] v = tiff.GetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG);
			int valCount = v[0].ToInt();
			return v[1].ToDoubleArray();
		}

		/// <summary>
		/// Tie points are stored as groups of six doubles (I, J, K, X, Y, Z). The integer division
		/// drops any trailing partial group, so 13 doubles yield 2 points. A missing tag makes the
		/// [1] index throw.
		/// </summary>
		protected GeoTiffTiePoint[] ReadGeoTiffModelTiePoints(Tiff tiff)
		{
			double[] v = tiff.GetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG)[1].ToDoubleArray();
			int tiepointCount = v.Length / 6;
			GeoTiffTiePoint[] res = new GeoTiffTiePoint[tiepointCount];
			for (int i = 0; i < tiepointCount; i++)
			{
				res[i] = new GeoTiffTiePoint
				{
					I = v[i * 6 + 0],
					J = v[i * 6 + 1],
					K = v[i * 6 + 2],
					X = v[i * 6 + 3],
					Y = v[i * 6 + 4],
					Z = v[i * 6 + 5],
				};
			}

			return res;
		}

		/// <summary>
		/// An absent SAMPLESPERPIXEL tag is treated as one sample per pixel.
		/// </summary>
		protected int ReadSamplesPerPixel(Tiff tiff)
		{
			FieldValue[] fv = tiff.GetField(TiffTag.SAMPLESPERPIXEL);
			if (fv == null)
				return 1;
			return fv[0].ToInt();
		}

		#region Tiled images

		/// <summary>
		/// Reads 8-bit samples tile by tile. Each tile decodes into a buffer laid out with the full
		/// tileWidth stride, even where it overhangs the image. curX is the tile's first image row
		/// and curY its first image column; xlim and ylim are the clipped row and column counts.
		/// Pixels are assumed interleaved: with samples = 3 and channel = 1 the bytes read are 1,
		/// 4, 7 and so on.
		/// </summary>
		private float[,] _ReadTiledByte(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int tileWidth = tiff.GetField(TiffTag.TILEWIDTH)[0].ToInt();
			int tileHeight = tiff.GetField(TiffTag.TILELENGTH)[0].ToInt();
			byte[] tileBuffer = new byte[tiff.TileSize()];

			int tileIncrY = samples;
			float[,] dataArr = new float[imageHeight, imageWidth];
			// Ceiling counts partial edge tiles; for example, 1000 rows with 256-row tiles gives 4
			// tile rows.
			int nYTiles = (int)Math.Ceiling(imageHeight / (double)tileHeight);
			int nXTiles = (int)Math.Ceiling(imageWidth / (double)tileWidth);

			for (int nY = 0; nY < nYTiles; nY++)
			{
				for (int nX = 0; nX < nXTiles; nX++)
				{
					// Any pixel coordinate inside a tile selects that tile, so the tile origin is
					// passed; TileSize gives the decoded size of one tile.
					tiff.ReadTile(tileBuffer, 0, nX * tileWidth, nY * tileHeight, 0, 0);

					int curX = nY * tileHeight;
					int curY = nX * tileWidth;

					int xlim = tileHeight;
					int ylim = tileWidth;

					// For an edge tile, only the part inside the image is copied. With 1000 rows
					// and 256-row tiles, the last tile starts at 768 and copies 232 rows.
					if (curX + tileHeight > imageHeight)
					{
						xlim = imageHeight - curX;
					}
					if (curY + tileWidth > imageWidth)
					{
						ylim = imageWidth - curY;
					}

					for (int ly = 0; ly < xlim; ly++)
					{
						// The start of each row uses the full tile width, not the clipped ylim,
						// because the decoded buffer always has tileWidth pixels per row.
						int ind = ly * tileWidth * samples + channel;
						for (int lx = 0; lx < ylim; lx++)
						{
							dataArr[curX + ly, curY + lx] = tileBuffer[ind];
							ind += tileIncrY;
						}
					}
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same tile walk as _ReadTiledByte with 2-byte samples. The sample index is converted to a
		/// byte offset by multiplying by 2; for example, ly = 3, tileWidth = 256, samples = 1,
		/// channel = 0 gives byte 1536. BitConverter reads in the machine's byte order.
		/// </summary>
		private float[,] _ReadTiledInt16(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int tileWidth = tiff.GetField(TiffTag.TILEWIDTH)[0].ToInt();
			int tileHeight = tiff.GetField(TiffTag.TILELENGTH)[0].ToInt();
			byte[] tileBuffer = new byte[tiff.TileSize()];

			int tileIncrY = samples * 2;
			float[,] dataArr = new float[imageHeight, imageWidth];
			int nYTiles = (int)Math.Ceiling(imageHeight / (double)tileHeight);
			int nXTiles = (int)Math.Ceiling(imageWidth / (double)tileWidth);

			for (int nY = 0; nY < nYTiles; nY++)
			{
				for (int nX = 0; nX < nXTiles; nX++)
				{
					tiff.ReadTile(tileBuffer, 0, nX * tileWidth, nY * tileHeight, 0, 0);

					int curX = nY * tileHeight;
					int curY = nX * tileWidth;

					int xlim = tileHeight;
					int ylim = tileWidth;

					if (curX + tileHeight > imageHeight)
					{
						xlim = imageHeight - curX;
					}
					if (curY + tileWidth > imageWidth)
					{
						ylim = imageWidth - curY;
					}

					for (int ly = 0; ly < xlim; ly++)
					{
						int ind = (ly * tileWidth * samples + channel) * 2;
						for (int lx = 0; lx < ylim; lx++)
						{
							dataArr[curX + ly, curY + lx] = BitConverter.ToInt16(tileBuffer, ind);
							ind += tileIncrY;
						}
					}
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same tile walk with 4-byte signed samples. Values beyond 24 significant bits are rounded
		/// when stored into float.
		/// </summary>
		private float[,] _ReadTiledInt32(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int tileWidth = tiff.GetField(TiffTag.TILEWIDTH)[0].ToInt();
			int tileHeight = tiff.GetField(TiffTag.TILELENGTH)[0].ToInt();
			byte[] tileBuffer = new byte[tiff.TileSize()];

			int tileIncrY = samples * 4;
			float[,] dataArr = new float[imageHeight, imageWidth];
			int nYTiles = (int)Math.Ceiling(imageHeight / (double)tileHeight);
			int nXTiles = (int)Math.Ceiling(imageWidth / (double)tileWidth);

			for (int nY = 0; nY < nYTiles; nY++)
			{
				for (int nX = 0; nX < nXTiles; nX++)
				{
					tiff.ReadTile(tileBuffer, 0, nX * tileWidth, nY * tileHeight, 0, 0);

					int curX = nY * tileHeight;
					int curY = nX * tileWidth;

					int xlim = tileHeight;
					int ylim = tileWidth;

					if (curX + tileHeight > imageHeight)
					{
						xlim = imageHeight - curX;
					}
					if (curY + tileWidth > imageWidth)
					{
						ylim = imageWidth - curY;
					}

					for (int ly = 0; ly < xlim; ly++)
					{
						int ind = (ly * tileWidth * samples + channel) * 4;
						for (int lx = 0; lx < ylim; lx++)
						{
							dataArr[curX + ly, curY + lx] = BitConverter.ToInt32(tileBuffer, ind);
							ind += tileIncrY;
						}
					}
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same tile walk with 4-byte unsigned samples stored into double, which holds every 32-bit
		/// value exactly.
		/// </summary>
		private double[,] _ReadTiledUInt32AsDouble(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int tileWidth = tiff.GetField(TiffTag.TILEWIDTH)[0].ToInt();
			int tileHeight = tiff.GetField(TiffTag.TILELENGTH)[0].ToInt();
			byte[] tileBuffer = new byte[tiff.TileSize()];

			int tileIncrY = samples * 4;
			double[,] dataArr = new double[imageHeight, imageWidth];
			int nYTiles = (int)Math.Ceiling(imageHeight / (double)tileHeight);
			int nXTiles = (int)Math.Ceiling(imageWidth / (double)tileWidth);

			for (int nY = 0; nY < nYTiles; nY++)
			{
				for (int nX = 0; nX < nXTiles; nX++)
				{
					tiff.ReadTile(tileBuffer, 0, nX * tileWidth, nY * tileHeight, 0, 0);

					int curX = nY * tileHeight;
					int curY = nX * tileWidth;

					int xlim = tileHeight;
					int ylim = tileWidth;

					if (curX + tileHeight > imageHeight)
					{
						xlim = imageHeight - curX;
					}
					if (curY + tileWidth > imageWidth)
					{
						ylim = imageWidth - curY;
					}

					for (int ly = 0; ly < xlim; ly++)
					{
						int ind = (ly * tileWidth * samples + channel) * 4;
						for (int lx = 0; lx < ylim; lx++)
						{
							dataArr[curX + ly, curY + lx] = BitConverter.ToUInt32(tileBuffer, ind);
							ind += tileIncrY;
						}
					}
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same tile walk with 4-byte signed samples stored into double, which is exact for all
		/// Int32 values.
		/// </summary>
		private double[,] _ReadTiledInt32AsDouble(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int tileWidth = tiff.GetField(TiffTag.TILEWIDTH)[0].ToInt();
			int tileHeight = tiff.GetField(TiffTag.TILELENGTH)[0].ToInt();
			byte[] tileBuffer = new byte[tiff.TileSize()];

			int tileIncrY = samples * 4;
			double[,] dataArr = new double[imageHeight, imageWidth];
			int nYTiles = (int)Math.Ceiling(imageHeight / (double)tileHeight);
			int nXTiles = (int)Math.Ceiling(imageWidth / (double)tileWidth);

			for (int nY = 0; nY < nYTiles; nY++)
			{
				for (int nX = 0; nX < nXTiles; nX++)
				{
					tiff.ReadTile(tileBuffer, 0, nX * tileWidth, nY * tileHeight, 0, 0);

					int curX = nY * tileHeight;
					int curY = nX * tileWidth;

					int xlim = tileHeight;
					int ylim = tileWidth;

					if (curX + tileHeight > imageHeight)
					{
						xlim = imageHeight - curX;
					}
					if (curY + tileWidth > imageWidth)
					{
						ylim = imageWidth - curY;
					}

					for (int ly = 0; ly < xlim; ly++)
					{
						int ind = (ly * tileWidth * samples + channel) * 4;
						for (int lx = 0; lx < ylim; lx++)
						{
							dataArr[curX + ly, curY + lx] = BitConverter.ToInt32(tileBuffer, ind);
							ind += tileIncrY;
						}
					}
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same tile walk with 4-byte unsigned samples stored into float. Values above 2^24 are
		/// rounded, so LoadGeoTiffAsGrid uses the double variant instead.
		/// </summary>
		private float[,] _ReadTiledUInt32(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int tileWidth = tiff.GetField(TiffTag.TILEWIDTH)[0].ToInt();
			int tileHeight = tiff.GetField(TiffTag.TILELENGTH)[0].ToInt();
			byte[] tileBuffer = new byte[tiff.TileSize()];

			int tileIncrY = samples * 4;
			float[,] dataArr = new float[imageHeight, imageWidth];
			int nYTiles = (int)Math.Ceiling(imageHeight / (double)tileHeight);
			int nXTiles = (int)Math.Ceiling(imageWidth / (double)tileWidth);

			for (int nY = 0; nY < nYTiles; nY++)
			{
				for (int nX = 0; nX < nXTiles; nX++)
				{
					tiff.ReadTile(tileBuffer, 0, nX * tileWidth, nY * tileHeight, 0, 0);

					int curX = nY * tileHeight;
					int curY = nX * tileWidth;

					int xlim = tileHeight;
					int ylim = tileWidth;

					if (curX + tileHeight > imageHeight)
					{
						xlim = imageHeight - curX;
					}
					if (curY + tileWidth > imageWidth)
					{
						ylim = imageWidth - curY;
					}

					for (int ly = 0; ly < xlim; ly++)
					{
						int ind = (ly * tileWidth * samples + channel) * 4;
						for (int lx = 0; lx < ylim; lx++)
						{
							dataArr[curX + ly, curY + lx] = BitConverter.ToUInt32(tileBuffer, ind);
							ind += tileIncrY;
						}
					}
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same tile walk with 4-byte IEEE floats copied without conversion.
		/// </summary>
		private float[,] _ReadTiledFloat(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int tileWidth = tiff.GetField(TiffTag.TILEWIDTH)[0].ToInt();
			int tileHeight = tiff.GetField(TiffTag.TILELENGTH)[0].ToInt();
			byte[] tileBuffer = new byte[tiff.TileSize()];

			int tileIncrY = samples * 4;
			float[,] dataArr = new float[imageHeight, imageWidth];
			int nYTiles = (int)Math.Ceiling(imageHeight / (double)tileHeight);
			int nXTiles = (int)Math.Ceiling(imageWidth / (double)tileWidth);

			for (int nY = 0; nY < nYTiles; nY++)
			{
				for (int nX = 0; nX < nXTiles; nX++)
				{
					tiff.ReadTile(tileBuffer, 0, nX * tileWidth, nY * tileHeight, 0, 0);

					int curX = nY * tileHeight;
					int curY = nX * tileWidth;

					int xlim = tileHeight;
					int ylim = tileWidth;

					if (curX + tileHeight > imageHeight)
					{
						xlim = imageHeight - curX;
					}
					if (curY + tileWidth > imageWidth)
					{
						ylim = imageWidth - curY;
					}

					for (int ly = 0; ly < xlim; ly++)
					{
						int ind = (ly * tileWidth * samples + channel) * 4;
						for (int lx = 0; lx < ylim; lx++)
						{
							dataArr[curX + ly, curY + lx] = BitConverter.ToSingle(tileBuffer, ind);
							ind += tileIncrY;
						}
					}
				}
			}
			return dataArr;
		}

		#endregion

		#region Striped images

		/// <summary>
		/// Reads 8-bit samples strip by strip. Rows per strip are derived from the decoded strip
		/// size divided by the bytes in one row; for example, stripSize 4000 with width 500 and 1
		/// sample gives 8 rows, and 1001 rows then need (1001 + 7) / 8 = 126 strips. The destY
		/// bound stops the copy inside the last, partly filled strip.
		/// </summary>
		private float[,] _ReadStripedByte(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int stripSize = tiff.StripSize();
			int rowsPerStrip = stripSize / (imageWidth * samples);
			int stripCount = (imageHeight + rowsPerStrip - 1) / rowsPerStrip;

			// A channel beyond the samples per pixel is rejected before any strip is read.
			if (channel >= samples)
				throw new ArgumentException("channel");

			byte[] stripBuffer = new byte[stripSize];
			float[,] dataArr = new float[imageHeight, imageWidth];
			int tileIncrY = samples;

			int destY = 0;
			for (int nStrip = 0; nStrip < stripCount; nStrip++)
			{
				// The whole strip is decoded into the reusable buffer. Only the rows that belong
				// to the image are copied out, so a short last strip is still handled.
				tiff.ReadEncodedStrip(nStrip, stripBuffer, 0, stripSize);
					
				// The index is reset per strip but not per row, because the rows in a decoded
				// strip are contiguous with no padding.
				int ind = channel;
				for (int ly = 0; ly < rowsPerStrip && destY < imageHeight; ly++)
				{
					for (int lx = 0; lx < imageWidth; lx++)
					{
						dataArr[destY, lx] = stripBuffer[ind];
						ind += tileIncrY;
					}
					destY++;
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same strip walk as _ReadStripedByte with 2-byte samples; the row size used for
		/// rowsPerStrip and the channel offset are both scaled by 2.
		/// </summary>
		private float[,] _ReadStripedInt16(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int stripSize = tiff.StripSize();
			int rowsPerStrip = stripSize / (imageWidth * samples * 2);
			int stripCount = (imageHeight + rowsPerStrip - 1) / rowsPerStrip;

			int tileIncrY = 2 * samples;
			byte[] stripBuffer = new byte[stripSize];
			float[,] dataArr = new float[imageHeight, imageWidth];

			int destY = 0;
			for (int nStrip = 0; nStrip < stripCount; nStrip++)
			{
				tiff.ReadEncodedStrip(nStrip, stripBuffer, 0, stripSize);

				// The byte offset of the channel within the first pixel; the index then advances
				// by one whole pixel (2 × samples bytes) per column.
				int ind = channel * 2;
				for (int ly = 0; ly < rowsPerStrip && destY < imageHeight; ly++)
				{
					for (int lx = 0; lx < imageWidth; lx++)
					{
						dataArr[destY, lx] = BitConverter.ToInt16(stripBuffer, ind);
						ind += tileIncrY;
					}
					destY++;
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same strip walk with 4-byte signed samples stored into float, which rounds values beyond
		/// 24 significant bits.
		/// </summary>
		private float[,] _ReadStripedInt32(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int stripSize = tiff.StripSize();
			int rowsPerStrip = stripSize / (imageWidth * samples * 4);
			int stripCount = (imageHeight + rowsPerStrip - 1) / rowsPerStrip;

			int tileIncrY = 4 * samples;
			byte[] stripBuffer = new byte[stripSize];
			float[,] dataArr = new float[imageHeight, imageWidth];

			int destY = 0;
			for (int nStrip = 0; nStrip < stripCount; nStrip++)
			{
				tiff.ReadEncodedStrip(nStrip, stripBuffer, 0, stripSize);

				int ind = channel * 4;
				for (int ly = 0; ly < rowsPerStrip && destY < imageHeight; ly++)
				{
					for (int lx = 0; lx < imageWidth; lx++)
					{
						dataArr[destY, lx] = BitConverter.ToInt32(stripBuffer, ind);
						ind += tileIncrY;
					}
					destY++;
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same strip walk with 4-byte unsigned samples stored into double, which is exact for
		/// every value.
		/// </summary>
		private double[,] _ReadStripedUInt32AsDouble(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int stripSize = tiff.StripSize();
			int rowsPerStrip = stripSize / (imageWidth * samples * 4);
			int stripCount = (imageHeight + rowsPerStrip - 1) / rowsPerStrip;

			int tileIncrY = 4 * samples;
			byte[] stripBuffer = new byte[stripSize];
			double[,] dataArr = new double[imageHeight, imageWidth];

			int destY = 0;
			for (int nStrip = 0; nStrip < stripCount; nStrip++)
			{
				tiff.ReadEncodedStrip(nStrip, stripBuffer, 0, stripSize);

				int ind = channel * 4;
				for (int ly = 0; ly < rowsPerStrip && destY < imageHeight; ly++)
				{
					for (int lx = 0; lx < imageWidth; lx++)
					{
						dataArr[destY, lx] = BitConverter.ToUInt32(stripBuffer, ind);
						ind += tileIncrY;
					}
					destY++;
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same strip walk with 4-byte signed samples stored into double, which is exact.
		/// </summary>
		private double[,] _ReadStripedInt32AsDouble(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int stripSize = tiff.StripSize();
			int rowsPerStrip = stripSize / (imageWidth * samples * 4);
			int stripCount = (imageHeight + rowsPerStrip - 1) / rowsPerStrip;

			int tileIncrY = 4 * samples;
			byte[] stripBuffer = new byte[stripSize];
			double[,] dataArr = new double[imageHeight, imageWidth];

			int destY = 0;
			for (int nStrip = 0; nStrip < stripCount; nStrip++)
			{
				tiff.ReadEncodedStrip(nStrip, stripBuffer, 0, stripSize);

				int ind = channel * 4;
				for (int ly = 0; ly < rowsPerStrip && destY < imageHeight; ly++)
				{
					for (int lx = 0; lx < imageWidth; lx++)
					{
						dataArr[destY, lx] = BitConverter.ToInt32(stripBuffer, ind);
						ind += tileIncrY;
					}
					destY++;
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same strip walk with 4-byte unsigned samples stored into float.
		/// </summary>
		private float[,] _ReadStripedUInt32(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int stripSize = tiff.StripSize();
			int rowsPerStrip = stripSize / (imageWidth * samples * 4);
			int stripCount = (imageHeight + rowsPerStrip - 1) / rowsPerStrip;

			int tileIncrY = 4 * samples;
			byte[] stripBuffer = new byte[stripSize];
			float[,] dataArr = new float[imageHeight, imageWidth];

			int destY = 0;
			for (int nStrip = 0; nStrip < stripCount; nStrip++)
			{
				tiff.ReadEncodedStrip(nStrip, stripBuffer, 0, stripSize);

				int ind = channel * 4;
				for (int ly = 0; ly < rowsPerStrip && destY < imageHeight; ly++)
				{
					for (int lx = 0; lx < imageWidth; lx++)
					{
						dataArr[destY, lx] = BitConverter.ToUInt32(stripBuffer, ind);
						ind += tileIncrY;
					}
					destY++;
				}
			}
			return dataArr;
		}

		/// <summary>
		/// Same strip walk with 4-byte IEEE floats copied as they are.
		/// </summary>
		private float[,] _ReadStripedFloat(Tiff tiff, int channel = 0)
		{
			int imageWidth = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
			int imageHeight = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
			int samples = ReadSamplesPerPixel(tiff);
			int stripSize = tiff.StripSize();
			int rowsPerStrip = stripSize / (imageWidth * samples * 4);
			int stripCount = (imageHeight + rowsPerStrip - 1) / rowsPerStrip;

			int tileIncrY = 4 * samples;
			byte[] stripBuffer = new byte[stripSize];
			float[,] dataArr = new float[imageHeight, imageWidth];

			int destY = 0;
			for (int nStrip = 0; nStrip < stripCount; nStrip++)
			{
				tiff.ReadEncodedStrip(nStrip, stripBuffer, 0, stripSize);

				int ind = channel * 4;
				for (int ly = 0; ly < rowsPerStrip && destY < imageHeight; ly++)
				{
					for (int lx = 0; lx < imageWidth; lx++)
					{
						dataArr[destY, lx] = BitConverter.ToSingle(stripBuffer, ind);
						ind += tileIncrY;
					}
					destY++;
				}
			}
			return dataArr;
		}

		#endregion

		// GeoTIFF отсчитывает от верхнего левого. В .NET от нижнего левого.
		private ExtentD _ExtentFromTiePoints(GeoTiffTiePoint tiePoint, int imageWidth, int imageHeight, double stepX,
			double stepY)
		{
			// The tie point is treated as the centre of the top-left pixel, so the extent reaches
			// half a step beyond it. Example: X = 100, Y = 500, step 10, width 3, height 2,
			// inverted. Left = 95, bottom = 500 − 1.5 × 10 = 485, right = 100 + 2.5 × 10 = 125,
			// top = 505, which spans 3 columns and 2 rows. Without inversion, the extent instead
			// grows upward from Y − 5 to Y + 15.
			ExtentD extent;
			if (IsInvertY)
				extent = new ExtentD(
					tiePoint.X - stepX*0.5, tiePoint.Y - (imageHeight - 0.5) * stepY, // Левый нижний пиксель
					tiePoint.X + (imageWidth - 0.5) * stepX, tiePoint.Y + stepY*0.5 // Правый верхний пиксель
				);
			// т.е. экстент - это полуинтервалы от левого нижнего угла (включительно) и до правого верхнего (исключительно) пикселям
			else
				extent = new ExtentD(
					tiePoint.X - stepX*0.5, tiePoint.Y - stepY*0.5, // Левый нижний пиксель
					tiePoint.X + (imageWidth - 0.5) * stepX, tiePoint.Y + (imageHeight - 0.5) * stepY // Правый верхний пиксель
				);
			return extent;
		}

		/// <summary>
		/// Mirrors the rows in place. Dimension 0 is the row count, despite the name width. With 5
		/// rows, the pairs (0, 4) and (1, 3) are swapped, and the loop ends at i = 2 because 2 &lt;
		/// 2 fails, leaving the middle row in place. With 0 or 1 rows nothing is swapped.
		/// </summary>
		private void _InvertY(float[,] data)
		{
			int width = data.GetLength(0), height = data.GetLength(1);
			for (int i = 0; i < width - 1 - i; i++)
			{
				int iMirror = width - 1 - i;
				for (int j = 0; j < height; j++)
				{
					float value = data[i, j];
					data[i, j] = data[iMirror, j];
					data[iMirror, j] = value;
				}
			}
		}

		/// <summary>
		/// Double overload with the same row-mirroring loop, used by LoadGeoTiffAsGrid.
		/// </summary>
		private void _InvertY(double[,] data)
		{
			int width = data.GetLength(0), height = data.GetLength(1);
			for (int i = 0; i < width - 1 - i; i++)
			{
				int iMirror = width - 1 - i;
				for (int j = 0; j < height; j++)
				{
					double value = data[i, j];
					data[i, j] = data[iMirror, j];
					data[iMirror, j] = value;
				}
			}
		}

		/// <summary>
		/// Widens each float to double element by element into a new array of the same shape; the
		/// conversion is exact, and the source array is left unchanged.
		/// </summary>
		private double[,] _ToArrayOfDouble(float[,] source)
		{
			int width = source.GetLength(0), height = source.GetLength(1);
			double[,] result = new double[width, height];
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					result[i, j] = source[i, j];
				}
			}

			return result;
		}
	}
}
