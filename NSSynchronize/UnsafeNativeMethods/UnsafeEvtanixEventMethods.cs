/*
 * Declares native named events identified by a UTF-16 string. EvtanixCardCreator creates one,
 * waits on it with the largest timeout and closes the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace NSSynchronize.UnsafeNativeMethods
{
    public class UnsafeEvtanixEventMethods
    {
        /// <summary>
        /// Returns a handle that the caller passes to Wait and Close.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateEVTANIXEvent([MarshalAs(UnmanagedType.LPWStr)]String instanceGuidStr);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OpenEVTANIXEvent([MarshalAs(UnmanagedType.LPWStr)]String instanceGuidStr);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEVTANIXEvent(IntPtr eventHandle);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void WaitEVTANIXEvent(IntPtr eventHandle,UInt64 milSecond);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseEVTANIXEvent(IntPtr eventHandle);
    }


}
