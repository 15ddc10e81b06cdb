/*
 * Declares managed views of shell COM interfaces for autocomplete and memory allocation, so that
 * code can call them through interop. Each interface is marked ComImport and is IUnknown-based, so
 * the runtime maps its methods to vtable slots in declaration order. Reordering or dropping a
 * method would call the wrong slot. The GUID on each must equal the native interface ID, or the
 * cast to it fails. With PreserveSig, a call returns the raw HRESULT or value instead of throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace ShellLib
{
  [  ComImportAttribute(), GuidAttribute("00BB2762-6A77-11D0-A535-00C04FD7D062"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAutoComplete
  {
    /// <summary>
    /// punkACL is the object that supplies the completion strings; the int result is an HRESULT,
    /// where 0 means success.
    /// </summary>
    [PreserveSig]
    int Init(IntPtr hwndEdit, [MarshalAs(UnmanagedType.IUnknown)] object punkACL, [MarshalAs(UnmanagedType.LPWStr)] string pwszRegKeyPath, [MarshalAs(UnmanagedType.LPWStr)] string pwszQuickComplete);

    [PreserveSig]
    int Enable(int fEnable);
  }

  [  ComImportAttribute(), GuidAttribute("EAC04BC0-3791-11D2-BB95-0060977B464C"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAutoComplete2
  {
    /// <summary>
    /// Init and Enable repeat the IAutoComplete order, so SetOptions and GetOptions take the slots
    /// after them.
    /// </summary>
    [PreserveSig]
    int Init(IntPtr hwndEdit, [MarshalAs(UnmanagedType.IUnknown)] object punkACL, [MarshalAs(UnmanagedType.LPWStr)] string pwszRegKeyPath, [MarshalAs(UnmanagedType.LPWStr)] string pwszQuickComplete);

    [PreserveSig]
    int Enable(int fEnable);

    [PreserveSig]
    int SetOptions(uint dwFlag);

    [PreserveSig]
    int GetOptions(out uint pdwFlag);
  }

  [  ComImportAttribute(), GuidAttribute("00000002-0000-0000-C000-000000000046"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMalloc
  {
    /// <summary>
    /// Alloc returns IntPtr.Zero when the allocation fails.
    /// </summary>
    [PreserveSig]
    IntPtr Alloc(uint cb);

    [PreserveSig]
    IntPtr Realloc(IntPtr pv, uint cb);

    /// <summary>
    /// Free and HeapMinimize return nothing, so PreserveSig only stops the marshaller from
    /// expecting an HRESULT.
    /// </summary>
    [PreserveSig]
    void Free(IntPtr pv);

    [PreserveSig]
    uint GetSize(IntPtr pv);

    [PreserveSig]
    short DidAlloc(IntPtr pv);

    [PreserveSig]
    void HeapMinimize();
  }

  [  ComImportAttribute(), GuidAttribute("77A130B0-94FD-11D0-A544-00C04FD7D062"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IACList
  {
    [PreserveSig]
    int Expand([MarshalAs(UnmanagedType.LPWStr)] string pszExpand);
  }

  [  ComImportAttribute(), GuidAttribute("470141A0-5186-11D2-BBB6-0060977B464C"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IACList2
  {
    /// <summary>
    /// Expand is repeated first, as in IAutoComplete2, so SetOptions and GetOptions land on their own slots.
    /// </summary>
    [PreserveSig]
    int Expand([MarshalAs(UnmanagedType.LPWStr)] string pszExpand);

    [PreserveSig]
    int SetOptions(uint dwFlag);

    [PreserveSig]
    int GetOptions(out uint pdwFlag);
  }

  [  ComImportAttribute(), GuidAttribute("00BB2761-6A77-11D0-A535-00C04FD7D062"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjMgr
  {
    /// <summary>
    /// Append adds a completion source object to the manager, and Remove takes it out again.
    /// </summary>
    [PreserveSig]
    int Append([MarshalAs(UnmanagedType.IUnknown)] object punk);

    [PreserveSig]
    int Remove([MarshalAs(UnmanagedType.IUnknown)] object punk);
  }
}
