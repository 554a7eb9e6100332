/*
 * Recognizes image objects, writes them to a stream, and reports their width and height.
 */
using System.IO;

namespace Cylevo.CS3
{
    public interface IReportImageProvider
    {
        bool IsImage(object obj);
        void Encode(object image, Stream stream);
        double GetImageWidth(object obj);
        double GetImageHeight(object obj);
    }
}
