using System.Runtime.InteropServices;

namespace NSSynchronize
{
    /// <summary>
    /// The callback the native service runs on each client call, after the sent requests have
    /// replaced its request buffer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ServiceDelegate();
}
