/*
 * Uses reflection to find WPF's BitmapSource, PngBitmapEncoder and BitmapFrame types in an already
 * loaded PresentationCore assembly, so such objects can be recognized and saved without naming
 * those types in code. IsImage triggers a one-time lookup that fills static fields, and Encode and
 * the size methods then rely on those fields, so IsImage must be called first. Encode wraps the
 * image in one frame and saves it as PNG. The size methods scale the BitmapSource dimensions by
 * 2.54 / 96.
 */
using System;
using System.IO;
using System.Reflection;
using System.Linq;

namespace Cylevo.CS3.ImageProviders
{
    public class WpfImageProvider : IReportImageProvider
    {
        static bool _IsInitialized = false;
        static Type _BitmapSourceType, _PngBitmapEncoderType, _BitmapFrameType;
        static PropertyInfo _BitmapSourceWidthProperty, _BitmapSourceHeightProperty,
            _PngBitmapEncoderFramesProperty;
        static MethodInfo _PngBitmapEncoderSaveMethod, _BitmapFrameCreateStaticMethod,
            _AddBitmapFrameMethod;
        const double CENTIMETERS_PER_INCH = 2.54;
        const double POINTS_PER_INCH = 96;

        static void _Init()
        {
            // Set before the lookup so that a failed lookup is never retried; if PresentationCore
            // is not loaded at that first call, IsImage returns false from then on.
            _IsInitialized = true;
            // Any exception is caught and discarded, which leaves the fields that were not yet
            // assigned null.
            try
            {
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(
                    assemblyItem => assemblyItem.GetName().Name == "PresentationCore");
                if (assembly == null)
                {
                    return;
                }
                _BitmapSourceType = assembly.GetType("System.Windows.Media.Imaging.BitmapSource");
                _PngBitmapEncoderType = assembly.GetType("System.Windows.Media.Imaging.PngBitmapEncoder");
                _BitmapFrameType = assembly.GetType("System.Windows.Media.Imaging.BitmapFrame");
                _BitmapSourceWidthProperty = _BitmapSourceType.GetProperty("Width");
                _BitmapSourceHeightProperty = _BitmapSourceType.GetProperty("Height");
                _PngBitmapEncoderFramesProperty = _PngBitmapEncoderType.GetProperty("Frames");
                _PngBitmapEncoderSaveMethod = _PngBitmapEncoderType.GetMethod("Save");
                // The parameter type list selects the Create overload that takes a single
                // BitmapSource.
                _BitmapFrameCreateStaticMethod = _BitmapFrameType.GetMethod("Create", new Type[] { _BitmapSourceType });
            }
            catch { }
        }

        public bool IsImage(object obj)
        {
            if (!_IsInitialized)
            {
                _Init();
            }
            if (obj == null)
            {
                return false;
            }
            // False when the lookup found no BitmapSource type; otherwise true for a BitmapSource
            // or any instance of a derived type.
            return _BitmapSourceType != null && _BitmapSourceType.IsInstanceOfType(obj);
        }

        public void Encode(object image, Stream stream)
        {
            // Relies on _Init having run through IsImage, because before that the reflected fields
            // are null.
            var encoder = Activator.CreateInstance(_PngBitmapEncoderType);
            var bitmapFrame = _BitmapFrameCreateStaticMethod.Invoke(null, new object[] { image });
            var frames = _PngBitmapEncoderFramesProperty.GetValue(encoder);
            // Add is looked up on the runtime type of the Frames collection during the first call,
            // then cached in a static field for every later call.
            if (_AddBitmapFrameMethod == null)
            {
                _AddBitmapFrameMethod = frames.GetType().GetMethod("Add");
            }
            _AddBitmapFrameMethod.Invoke(frames, new object[] { bitmapFrame });
            // The encoder writes its single frame as PNG into the caller's stream.
            _PngBitmapEncoderSaveMethod.Invoke(encoder, new object[] { stream });
        }

        public double GetImageWidth(object image)
        {
            // Width is read as a double; for example, 192 gives 192 * 2.54 / 96 = 5.08.
            return (double)_BitmapSourceWidthProperty.GetValue(image) * CENTIMETERS_PER_INCH / POINTS_PER_INCH;
        }

        public double GetImageHeight(object image)
        {
            // Height uses the same scale, so 96 gives 2.54.
            return (double)_BitmapSourceHeightProperty.GetValue(image) * CENTIMETERS_PER_INCH / POINTS_PER_INCH;
        }
    }
}
