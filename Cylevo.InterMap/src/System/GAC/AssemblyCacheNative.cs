using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace System.GAC
{
    #region Hardcoded pieces of fusion.h

    /// <summary>
    /// Идентификаторы свойств имени сборки (IAssemblyName.GetProperty/SetProperty).
    /// </summary>
    internal enum ASM_NAME
    {
    }

    /// <summary>
    /// Части отображаемого имени сборки (IAssemblyName.GetDisplayName).
    /// </summary>
    [Flags]
    internal enum ASM_DISPLAY_FLAGS
    {
        VERSION = 0x1,
        CULTURE = 0x2,
        PUBLIC_KEY_TOKEN = 0x4
    }

    /// <summary>
    /// Части имени, сравниваемые IAssemblyName.IsEqual.
    /// </summary>
    [Flags]
    internal enum ASM_CMP_FLAGS
    {
    }

    /// <summary>
    /// Ссылка на установку сборки в GAC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FUSION_INSTALL_REFERENCE
    {
        public uint cbSize;
        public uint dwFlags;
        public Guid guidScheme;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string szIdentifier;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string szNonCannonicalData;
    }

    #endregion Hardcoded pieces of fusion.h

    /// <summary>
    /// Перебор сборок глобального кэша через fusion.dll (есть только в .NET Framework под Windows).
    /// </summary>
    internal static class AssemblyCache
    {
        [DllImport("fusion.dll")]
        private static extern int CreateAssemblyEnum(
            out IAssemblyEnum ppEnum,
            IntPtr pUnkReserved,
            IAssemblyName pName,
            ASM_CACHE_FLAGS dwFlags,
            IntPtr pvReserved);

        /// <summary>
        /// Перечислитель всех сборок GAC.
        /// </summary>
        public static IAssemblyEnum CreateGACEnum()
        {
            IAssemblyEnum assemblyEnum;
            int hResult = CreateAssemblyEnum(out assemblyEnum, IntPtr.Zero, null, ASM_CACHE_FLAGS.ASM_CACHE_GAC, IntPtr.Zero);
            if (hResult != 0)
                Marshal.ThrowExceptionForHR(hResult);
            return assemblyEnum;
        }

        /// <summary>
        /// Следующая сборка перечисления; ненулевой результат означает конец перечисления.
        /// </summary>
        public static int GetNextAssembly(IAssemblyEnum assemblyEnum, out IAssemblyName assemblyName)
        {
            return assemblyEnum.GetNextAssembly(IntPtr.Zero, out assemblyName, 0);
        }

        /// <summary>
        /// Имя сборки (имя, версия, культура, маркер открытого ключа).
        /// </summary>
        public static AssemblyName GetAssemblyName(IAssemblyName assemblyName)
        {
            const ASM_DISPLAY_FLAGS flags = ASM_DISPLAY_FLAGS.VERSION | ASM_DISPLAY_FLAGS.CULTURE | ASM_DISPLAY_FLAGS.PUBLIC_KEY_TOKEN;
            uint length = 0;
            assemblyName.GetDisplayName(null, ref length, flags);
            StringBuilder displayName = new StringBuilder((int)length);
            int hResult = assemblyName.GetDisplayName(displayName, ref length, flags);
            if (hResult != 0)
                Marshal.ThrowExceptionForHR(hResult);
            return new AssemblyName(displayName.ToString());
        }
    }
}
