using System;

using System.Runtime.InteropServices;
using System.Reflection;

namespace Shell32
{
    /// <summary>
    /// Minimal COM interface that declares only the members called here. The Guid and DispId values
    /// must match the Shell dispatch interface. Not an embedded interop type, so that the Shell
    /// stand-in can implement it where there is no COM. Calls go through IDispatch by DispId,
    /// because the interface declares only some of the COM methods.
    /// </summary>
    [Guid("D8F015C0-C278-11CE-A49E-444553540000")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IShellDispatch
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1610743810)]
        Folder NameSpace([In][MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object vDir);
    }


    /// <summary>
    /// Only ParseName and GetDetailsOf are declared. The DispIds bind calls by dispatch id, not by
    /// method order.
    /// </summary>
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("Title")]
    public interface Folder
    {
        //
        // Resumen:
        //     Gets a FolderItem object for the specified folder.
        //
        // Parámetros:
        //   bName:
        //     Char string that contains the name of the folder for which you want the
        //     Automation object reference. Name formats can vary by operating system and
        //     regional settings, but you should be able to use standard file path syntax.
        [DispId(1610743813)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItem ParseName([In][MarshalAs(UnmanagedType.BStr)] string bName);
        //
        // Resumen:
        //     Returns details about a file or folder.
        //
        // Parámetros:
        //   vItem:
        //     Folder or file for which to get information.
        //
        //   iColumn:
        //     Index of the column containing the required property, from 0 to 287.
        //
        // Devuelve:
        //     Returned information.
        [DispId(1610743817)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDetailsOf([In][MarshalAs(UnmanagedType.Struct)] object vItem, [In] int iColumn);
    }

    /// <summary>
    /// A file or folder of a shell Folder; no member is called, it is only handed back to GetDetailsOf.
    /// </summary>
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [ComImport]
    public interface FolderItem
    {
    }
}
