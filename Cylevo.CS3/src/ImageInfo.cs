/*
 * Holds an image stream together with a width and a height.
 */
using System.IO;

namespace Cylevo.CS3
{
    class ImageInfo
    {
        public Stream Stream { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
