/*
 * Serves license error message texts from embedded resources. One static ResourceManager, created
 * when the class is first used, looks up each message by a key equal to the property name. Each
 * property loads its string on first read and caches it in its own static field, so later reads
 * skip the lookup. The class cannot be instantiated, and nothing here resets the caches.
 */
using System.Resources;

namespace Cylevo.Sys.Security
{
    public sealed class LicenseErrors
    {
        /// <summary>
        /// Every member is static, so a private constructor stops instances from being created.
        /// </summary>
        private LicenseErrors()
        {
        }

        /// <summary>
        /// The base name must match the manifest name of the embedded resource file in this
        /// assembly; otherwise the first GetString call throws MissingManifestResourceException
        /// instead of returning null.
        /// </summary>
        private static ResourceManager sm_ResourceManager = new ResourceManager("Cylevo.Sys.Security.Resources",typeof(LicenseErrors).Assembly);

        /// <summary>
        /// Hands callers the same manager, so they can read other keys or ask for a specific
        /// culture without going through the caching below.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get {return sm_ResourceManager;}
        }

        /// <summary>
        /// Cached text for the property below; null until the first successful read.
        /// </summary>
        private static string sm_strERR_INVALID_HW_HASH;
        public static string ERR_INVALID_HW_HASH
        {
            get
            {
                // A null cache means the text is not loaded yet; when the key is absent in every
                // culture searched, GetString returns null, so the lookup then repeats on each
                // read.
                if (sm_strERR_INVALID_HW_HASH == null)
                {
                    // GetString without a culture argument uses the calling thread's current UI
                    // culture at this moment; the result stays cached, so a later culture change
                    // does not alter this message.
                    sm_strERR_INVALID_HW_HASH = sm_ResourceManager.GetString("ERR_INVALID_HW_HASH");
                }
                return sm_strERR_INVALID_HW_HASH;
            }
        }

        private static string sm_strERR_INVALID_PRODUCT_GROUP;
        public static string ERR_INVALID_PRODUCT_GROUP
        {
            get
            {
                if (sm_strERR_INVALID_PRODUCT_GROUP == null)
                {
                    // The key literal is the same text as the property name; renaming the property
                    // must keep this literal equal to the resource entry's name.
                    sm_strERR_INVALID_PRODUCT_GROUP = sm_ResourceManager.GetString("ERR_INVALID_PRODUCT_GROUP");
                }
                return sm_strERR_INVALID_PRODUCT_GROUP;
            }
        }

        private static string sm_strERR_LIC_FILE_NOT_FOUND;
        public static string ERR_LIC_FILE_NOT_FOUND
        {
            get
            {
                if (sm_strERR_LIC_FILE_NOT_FOUND == null)
                {
                    sm_strERR_LIC_FILE_NOT_FOUND = sm_ResourceManager.GetString("ERR_LIC_FILE_NOT_FOUND");
                }
                return sm_strERR_LIC_FILE_NOT_FOUND;
            }
        }

        private static string sm_strERR_BAD_LIC_FILE_FORMAT;
        public static string ERR_BAD_LIC_FILE_FORMAT
        {
            get
            {
                if (sm_strERR_BAD_LIC_FILE_FORMAT == null)
                {
                    sm_strERR_BAD_LIC_FILE_FORMAT = sm_ResourceManager.GetString("ERR_BAD_LIC_FILE_FORMAT");
                }
                return sm_strERR_BAD_LIC_FILE_FORMAT;
            }
        }

        private static string sm_strERR_CANT_RUN_WITHOUT_VALID_LICENSE;
        public static string ERR_CANT_RUN_WITHOUT_VALID_LICENSE
        {
            get
            {
                if (sm_strERR_CANT_RUN_WITHOUT_VALID_LICENSE == null)
                {
                    sm_strERR_CANT_RUN_WITHOUT_VALID_LICENSE = sm_ResourceManager.GetString("ERR_CANT_RUN_WITHOUT_VALID_LICENSE");
                }
                return sm_strERR_CANT_RUN_WITHOUT_VALID_LICENSE;
            }
        }

        /// <summary>
        /// Each remaining property follows the same pattern: its own cache field, loaded once, with
        /// a key equal to its name.
        /// </summary>
        private static string sm_strERR_INVALID_KEY;
        public static string ERR_INVALID_KEY
        {
            get
            {
                if (sm_strERR_INVALID_KEY == null)
                {
                    sm_strERR_INVALID_KEY = sm_ResourceManager.GetString("ERR_INVALID_KEY");
                }
                return sm_strERR_INVALID_KEY;
            }
        }

        private static string sm_strERR_OPEN_LIC_FILE;
        public static string ERR_OPEN_LIC_FILE
        {
            get
            {
                if (sm_strERR_OPEN_LIC_FILE == null)
                {
                    sm_strERR_OPEN_LIC_FILE = sm_ResourceManager.GetString("ERR_OPEN_LIC_FILE");
                }
                return sm_strERR_OPEN_LIC_FILE;
            }
        }

        private static string sm_strERR_CANT_COPY_LIC_TO_WORK_DIR;
        public static string ERR_CANT_COPY_LIC_TO_WORK_DIR
        {
            get
            {
                if (sm_strERR_CANT_COPY_LIC_TO_WORK_DIR == null)
                {
                    sm_strERR_CANT_COPY_LIC_TO_WORK_DIR = sm_ResourceManager.GetString("ERR_CANT_COPY_LIC_TO_WORK_DIR");
                }
                return sm_strERR_CANT_COPY_LIC_TO_WORK_DIR;
            }
        }

        private static string sm_strERR_LIC_FILE_NOT_VALID;
        public static string ERR_LIC_FILE_NOT_VALID
        {
            get
            {
                if (sm_strERR_LIC_FILE_NOT_VALID == null)
                {
                    sm_strERR_LIC_FILE_NOT_VALID = sm_ResourceManager.GetString("ERR_LIC_FILE_NOT_VALID");
                }
                return sm_strERR_LIC_FILE_NOT_VALID;
            }
        }

        private static string sm_strERR_LIC_EXPIRED;
        public static string ERR_LIC_EXPIRED
        {
            get
            {
                if (sm_strERR_LIC_EXPIRED == null)
                {
                    sm_strERR_LIC_EXPIRED = sm_ResourceManager.GetString("ERR_LIC_EXPIRED");
                }
                return sm_strERR_LIC_EXPIRED;
            }
        }

        private static string sm_strERR_NO_PRODUCT_GROUP_IN_CLASS;
        public static string ERR_NO_PRODUCT_GROUP_IN_CLASS
        {
            get
            {
                if (sm_strERR_NO_PRODUCT_GROUP_IN_CLASS == null)
                {
                    sm_strERR_NO_PRODUCT_GROUP_IN_CLASS = sm_ResourceManager.GetString("ERR_NO_PRODUCT_GROUP_IN_CLASS");
                }
                return sm_strERR_NO_PRODUCT_GROUP_IN_CLASS;
            }
        }
    }
}
