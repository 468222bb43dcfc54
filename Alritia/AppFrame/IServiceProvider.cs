using System;
using System.Runtime.InteropServices;

namespace Alritia.AppFrame {
    /// <summary>
    /// Defines the COM IServiceProvider interface
    /// </summary>
    [ComVisible(true),ComImport(),Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        // expose only methods of interest
        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int QueryService(
            ref Guid guidService,
            ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)]out object ppvObject);
    }
}
