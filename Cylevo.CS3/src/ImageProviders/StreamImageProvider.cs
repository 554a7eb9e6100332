/*
 * Treats a Stream as an image when its first eight bytes match PNG_SIGNATURE, then caches two
 * 32-bit values read further on as width and height. GetImageWidth and GetImageHeight ignore their
 * argument and return those cached fields, so IsImage must be called on the stream first. Encode
 * copies the stream's bytes unchanged.
 */
using System;
using System.IO;

namespace Cylevo.CS3.ImageProviders
{
    public class StreamImageProvider : IReportImageProvider
    {
        /// <summary>
        /// Reverses the four bytes before BitConverter, so on a little-endian host the value is
        /// read in big-endian order.
        /// </summary>
        static int _ReadLittleEndianInt32(BinaryReader binaryReader)
        {
            byte[] bytes = binaryReader.ReadBytes(4);
            Array.Reverse(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        const double CENTIMETERS_PER_INCH = 2.54;
        const double POINTS_PER_INCH = 96;
        const ulong PNG_SIGNATURE = 727905341920923785;

        /// <summary>
        /// Set only by a successful IsImage, so after a mismatch they still hold the last matching
        /// stream's values.
        /// </summary>
        int _Width, _Height;

        public bool IsImage(object obj)
        {
            Stream stream = obj as Stream;
            if (stream == null)
            {
                return false;
            }
            if (stream.CanSeek && stream.Position > 0)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }
            // The reader is left undisposed, since disposing a BinaryReader also closes the stream
            // that Encode later copies.
            BinaryReader binaryReader = new BinaryReader(stream);
            try
            {
                if (binaryReader.ReadUInt64() == PNG_SIGNATURE)
                {
                    // Skips the next eight bytes so the following two reads fill width and height.
                    binaryReader.ReadUInt64();
                    _Width = _ReadLittleEndianInt32(binaryReader);
                    _Height = _ReadLittleEndianInt32(binaryReader);
                    return true;
                }
                return false;
            }
            finally
            {
                // Rewinds on every exit, including a mismatch or an EndOfStreamException from a
                // stream shorter than the reads.
                stream.Seek(0, SeekOrigin.Begin);
            }
        }

        public void Encode(object image, Stream stream)
        {
            Stream imageStream = image as Stream;
            if (imageStream.CanSeek && imageStream.Position > 0)
            {
                imageStream.Seek(0, SeekOrigin.Begin);
            }
            imageStream.CopyTo(stream);
        }

        public double GetImageWidth(object image)
        {
            // Example: a cached width of 960 gives 960 * 2.54 / 96 = 25.4.
            return _Width * CENTIMETERS_PER_INCH / POINTS_PER_INCH;
        }

        public double GetImageHeight(object image)
        {
            return _Height * CENTIMETERS_PER_INCH / POINTS_PER_INCH;
        }
    }
}
