/*
 * Launch expression for a file activator, with flags for labels, objects and relative paths.
 */
namespace Cylevo.InterMap.MifMid
{
    internal struct FileActivator
    {
        public string LaunchExpession;
        public bool IsOnLabels;
        public bool IsOnObjects;
        public bool IsRelativePath;
    }
}
