/*
 * Managed declarations for the Fusion global assembly cache COM interfaces, with the flag and
 * result enums they use. All five interfaces are IUnknown-based, so their members must stay in
 * native vtable order and each Guid must match the native interface. Assembly names come back from
 * IAssemblyEnum as IAssemblyName objects, and install references are walked through
 * IInstallReferenceEnum and IInstallReferenceItem.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace System.GAC
{
    #region Hardcoded pieces of GAC.eh

    /// <summary>
    /// Enum values mirror native integer constants and cross the boundary as raw numbers, so none
    /// of them may be renumbered.
    /// </summary>
    internal enum IASSEMBLYCACHE_INSTALL_FLAG : int
    {
        IASSEMBLYCACHE_INSTALL_FLAG_REFRESH = 0x1,
        IASSEMBLYCACHE_INSTALL_FLAG_FORCE_REFRESH = 0x2,
    }

    /// <summary>
    /// Disposition codes run from one to six; zero has no name here.
    /// </summary>
    internal enum IASSEMBLYCACHE_UNINSTALL_DISPOSITION
    {
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_UNINSTALLED = 1,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_STILL_IN_USE = 2,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_ALREADY_UNINSTALLED = 3,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_DELETE_PENDING = 4,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_HAS_INSTALL_REFERENCES = 5,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_REFERENCE_NOT_FOUND = 6
    }

    /// <summary>
    /// Marked Flags, so cache kinds can be OR-ed to query several at once.
    /// </summary>
    [Flags]
    internal enum ASM_CACHE_FLAGS
    {
        ASM_CACHE_ZAP = 0x1,
        ASM_CACHE_GAC = 0x2,
        ASM_CACHE_DOWNLOAD = 0x4
    }

    internal enum CREATE_ASM_NAME_OBJ_FLAGS
    {
        CANOF_PARSE_DISPLAY_NAME = 0x1,
        CANOF_SET_DEFAULT_VALUES = 0x2
    }

    internal enum QUERYASMINFO_FLAG
    {
        QUERYASMINFO_FLAG_VALIDATE = 0x1,
        QUERYASMINFO_FLAG_GETSIZE = 0x2
    }

    #endregion Hardcoded pieces of GAC.eh

    #region Interop types to interface to GAC native methods

    [ComImport]
    [Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAssemblyName
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing, so callers must check it.
        /// </summary>
        [PreserveSig]
        int SetProperty(ASM_NAME PropertyId, IntPtr pvProperty, uint cbProperty);

        /// <summary>
        /// pcbProperty is passed by ref so the native side can write back a byte count.
        /// </summary>
        [PreserveSig]
        int GetProperty(ASM_NAME PropertyId, IntPtr pvProperty, ref uint pcbProperty);

        /// <summary>
        /// A native method in this slot, not a .NET finalizer.
        /// </summary>
        [PreserveSig()]
        int Finalize();

        /// <summary>
        /// szDisplayName is filled in place, so its capacity limits the result; the count travels
        /// by ref.
        /// </summary>
        [PreserveSig()]
        int GetDisplayName([Out(), MarshalAs(UnmanagedType.LPWStr)] StringBuilder szDisplayName, ref uint pccDisplayName, ASM_DISPLAY_FLAGS dwDisplayFlags);

        [PreserveSig]
        int BindToObject(
            ref Guid refIID,
            [MarshalAs(UnmanagedType.IUnknown)] object pUnkSink,
            [MarshalAs(UnmanagedType.IUnknown)] object pUnkContext,
            [MarshalAs(UnmanagedType.LPWStr)] string szCodeBase,
            Int64 llFlags,
            System.IntPtr pvReserved,
            uint cbReserved,
            out System.IntPtr ppv);

        /// <summary>
        /// The length comes before the buffer here, the reverse of GetDisplayName's order.
        /// </summary>
        [PreserveSig()]
        int GetName(ref uint lpcwBuffer, [Out(), MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwzName);

        /// <summary>
        /// The version arrives split into two 32-bit halves.
        /// </summary>
        [PreserveSig()]
        int GetVersion(out uint pdwVersionHi, out uint pdwVersionLow);

        [PreserveSig()]
        int IsEqual(IAssemblyName pName, ASM_CMP_FLAGS dwCmpFlags);

        [PreserveSig]
        int Clone(out IAssemblyName pName);
    }

    [ComImport]
    [Guid("9E3AAEB4-D1CD-11D2-BAB9-00C04F8ECEAE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAssemblyCacheItem
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT from these three methods is thrown as an
        /// exception.
        /// </summary>
        void CreateStream(uint dwFlags,
                          [MarshalAs(UnmanagedType.LPWStr)] string pszStreamName,
                          uint dwFormat,
                          uint dwFormatFlags,
                          out System.Runtime.InteropServices.UCOMIStream ppIStream,
                          ref Int64 puliMaxSize);

        void Commit(uint dwFlags, out Int64 pulDisposition);

        void AbortItem();
    }

    [ComImport]
    [Guid("21b8916c-f28e-11d2-a473-00c04f8ef448")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAssemblyEnum
    {
        /// <summary>
        /// Yields one IAssemblyName per successful call; check the int result at each step.
        /// </summary>
        [PreserveSig]
        int GetNextAssembly(System.IntPtr pvReserved, out IAssemblyName ppName, uint dwFlags);

        [PreserveSig]
        int Reset();

        [PreserveSig]
        int Clone(out IAssemblyEnum ppEnum);
    }

    [ComImport]
    [Guid("582dac66-e678-449f-aba6-6faaec8a9394")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInstallReferenceItem
    {
        /// <summary>
        /// The reference data is marshalled back as an array through LPArray.
        /// </summary>
        [PreserveSig()]
        int GetReference([MarshalAs(UnmanagedType.LPArray)] out FUSION_INSTALL_REFERENCE[] ppRefData, uint dwFlags, System.IntPtr pvReserved);
    }

    [ComImport]
    [Guid("56b1a988-7c0c-4aa2-8639-c3eb5a90226f")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInstallReferenceEnum
    {
        /// <summary>
        /// Call repeatedly, checking the int result, to step through install references one item at
        /// a time.
        /// </summary>
        [PreserveSig()]
        int GetNextInstallReferenceItem(out IInstallReferenceItem ppRefItem, uint dwFlags, System.IntPtr pvReserved);
    }

    #endregion Interop types to interface to GAC native methods
}
