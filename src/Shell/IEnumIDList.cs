using System;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.WPF.Shell
{
    /// <summary>
    /// Enumerates the item identifiers of a shell folder; the returned PIDLs are relative and owned by the caller.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214F2-0000-0000-C000-000000000046")]
    public interface IEnumIDList
    {
        [PreserveSig]
        int Next(uint celt, ref IntPtr rgelt, out int pceltFetched);

        [PreserveSig]
        int Skip(uint celt);

        [PreserveSig]
        int Reset();

        [PreserveSig]
        int Clone(out IEnumIDList ppenum);
    }
}
