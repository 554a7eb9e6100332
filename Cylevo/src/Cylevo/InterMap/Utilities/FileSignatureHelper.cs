/*
 * Reads the first four bytes of a file or stream as an unsigned 32-bit number and compares it with
 * fixed constants to recognise file formats. TryGetSignature opens the file and delegates to
 * ReadSignature, and the Is… predicates then classify the returned value. Zero means no signature,
 * and it is returned both when the file cannot be opened and when fewer than four bytes are read.
 */
using System;
using System.IO;

namespace Cylevo.InterMap.Utilities
{
    internal static class FileSignatureHelper
    {
        private const int SIGNATURE_LENGTH = 4;
        private const UInt32 TIFF_LITTLE_ENDIAN_SIGNATURE = 0x002A4949U;
        private const UInt32 TIFF_BIG_ENDIAN_SIGNATURE   = 0x2A004D4DU;
        private const UInt32 GSSURFER6_SIGNATURE = 0x42425344U;
        private const UInt32 GSSURFER6_REVERSED_SIGNATURE = 0x44534242U;

        /// <summary>
        /// Every exception is swallowed and reported as 0, which callers cannot tell apart from a
        /// short file.
        /// </summary>
        public static UInt32 TryGetSignature(string fileName)
        {
            try {
                using (Stream stream = File.OpenRead(fileName)) {
                    return ReadSignature(stream);
                }
            } catch {
                // Unable to open the file
                return 0;
            }
        }

        public static UInt32 ReadSignature(Stream stream)
        {
            byte[] buffer = new byte[FileSignatureHelper.SIGNATURE_LENGTH];
            // A single Read call from the stream's current position; if it returns fewer than four
            // bytes, the result is 0.
            if (stream.Read(buffer, 0, FileSignatureHelper.SIGNATURE_LENGTH) != FileSignatureHelper.SIGNATURE_LENGTH) {
                // File has a length less than 4 bytes
                return 0;
            }
            // BitConverter decodes in the machine's byte order, and the constants are compared
            // with that decoded value.
            return BitConverter.ToUInt32(buffer, 0);
        }

        public static bool IsTiffSignature(UInt32 signature)
        {
            // Either of the two constants counts as a match.
            return signature == FileSignatureHelper.TIFF_LITTLE_ENDIAN_SIGNATURE ||
                signature == FileSignatureHelper.TIFF_BIG_ENDIAN_SIGNATURE;
        }

        public static bool IsGSSurfer6Signature(UInt32 signature)
        {
            return signature == FileSignatureHelper.GSSURFER6_SIGNATURE ||
                signature == FileSignatureHelper.GSSURFER6_REVERSED_SIGNATURE;
        }
    }
}
