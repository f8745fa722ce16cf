using System;
using System.Runtime.InteropServices;

namespace NSSynchronize.UnsafeNativeMethods
{
    /// <summary>
    /// Native geometry messages and requests; getters return a pointer to a UTF-16 string owned by
    /// the native object, setters send UTF-16.
    /// </summary>
    public class UnsafeNativeMessageMethods
    {
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateNSGeoMessage();

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DeleteNSGeoMessage(IntPtr messagePtr);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetNSGeoM_GeoType(IntPtr messagePtr);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetNSGeoM_GeoType(IntPtr messagePtr, int geoType);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetNSGeoM_GeoBuf(IntPtr messagePtr);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetNSGeoM_GeoBuf(IntPtr messagePtr, [MarshalAs(UnmanagedType.LPWStr)]String geoBuf);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetNSGeoM_Layer(IntPtr messagePtr);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetNSGeoM_Layer(IntPtr messagePtr, [MarshalAs(UnmanagedType.LPWStr)]String layer);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetNSGeoM_TextContent(IntPtr messagePtr);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetNSGeoM_TextContent(IntPtr messagePtr, [MarshalAs(UnmanagedType.LPWStr)]String textContent);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateNSGeoRequest();

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DeleteNSGeoRequest(IntPtr requestPtr);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetGeoRequestValue(IntPtr requestPtr);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetGeoRequestValue(IntPtr requestPtr, [MarshalAs(UnmanagedType.LPWStr)]String requestValue);
    }
}
