/*
 * COM interop declarations for the Windows shell memory allocator and shell folder interfaces.
 * Each is bound to its COM interface identifier and derives only from IUnknown, and PreserveSig
 * makes every method return its raw result instead of throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.WPF.Shell
{
    [ComImport]
    [Guid("00000002-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMalloc
    {
        /// <summary>
        /// Methods must stay in this order, because COM interop maps them to vtable slots by
        /// declaration position.
        /// </summary>
        [PreserveSig]
        IntPtr Alloc(uint cb);

        [PreserveSig]
        IntPtr Realloc(IntPtr pv, uint cb);

        [PreserveSig]
        void Free(IntPtr pv);

        [PreserveSig]
        uint GetSize(IntPtr pv);

        [PreserveSig]
        short DidAlloc(IntPtr pv);

        [PreserveSig]
        void HeapMinimize();
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214E6-0000-0000-C000-000000000046")]
    public interface IShellFolder
    {
        /// <summary>
        /// The int returns are HRESULTs that the caller must check. Item identifier lists come back
        /// as raw pointers that the caller frees through the shell allocator, for example
        /// IMalloc.Free.
        /// </summary>
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref ShellAPI.SFGAO pdwAttributes);

        [PreserveSig]
        int EnumObjects(IntPtr hwnd, ShellAPI.SHCONTF grfFlags, out IEnumIDList enumIDList);

        [PreserveSig]
        int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);

        [PreserveSig]
        int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);

        [PreserveSig]
        int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref ShellAPI.SFGAO rgfInOut);

        [PreserveSig]
        int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);

        [PreserveSig]
        int GetDisplayNameOf(IntPtr pidl, ShellAPI.SHGNO uFlags, out ShellAPI.STRRET pName);

        [PreserveSig]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, ShellAPI.SHGNO uFlags, out IntPtr ppidlOut);
    }
}
