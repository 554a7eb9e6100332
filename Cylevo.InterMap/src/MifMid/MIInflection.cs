/*
 * Image adjustment settings: inflection count, percent mode, contrast, brightness and a grayscale
 * flag.
 */
namespace Cylevo.InterMap.MifMid
{
    internal struct MIInflection
    {
        public int NumInflections;
        public bool IsByPercent;
        public double Contrast;
        public double Brightness;
        public bool IsGrayScale;
    }
}
