using System;
using System.Runtime.InteropServices;

namespace NSSynchronize.UnsafeNativeMethods
{
    /// <summary>
    /// Native port monitor: the occupied ports of this machine in the block ServerMonitor reads.
    /// </summary>
    public class UnsafeNativeMonitorMethods
    {
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FindSynchronizeAllOccupiedPorts();

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DeleteSynchronizePortPairsDic(IntPtr portPairsPtr);
    }
}
