/*
 * Declares the exported client entry points of NSSynchronizeC.dll with the Cdecl convention.
 * Services, requests and messages cross the boundary only as opaque pointers held by the managed
 * wrappers.
 */
using NSDataContainer;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace NSSynchronize
{
    internal class UnsafeNativeClientMethods
    {
        #region  NSSynchronize CommonMessageClient interface

        /// <summary>
        /// get message from remote, given a remote port
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetSynchronizeCADObject(IntPtr servicePtr, IntPtr request, IntPtr geoMessage);

        /// <summary>
        /// post message array to remote
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendSynchronizeCADObjectStream(IntPtr serviceptr, IntPtr[] requests, int requestCount);

        /// <summary>
        /// get message stream with max memory allocated
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetSynchronizeCADObjectStream(IntPtr servicePtr, IntPtr[] request,int num);

        /// <summary>
        /// The host string carries no MarshalAs, so it follows the default string marshaling,
        /// unlike the event names, which are explicitly UTF-16; the managed factory always passes
        /// localhost.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateNSCommonMessageClientService(UInt16 port, string host = "localhost");

        /// <summary>
        /// Called from the client's DeleteService, which the base finalizer runs for owned clients.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DeleteNSCommonMessageClientService(IntPtr objectPtr);
        #endregion


        #region   NSSynchronize AsyncCommonMessage interface
        /// <summary>
        /// Takes only a port and no host, unlike the synchronous client factory.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateNSAsyncCommonMessageClientService(UInt16 port);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DeleteNSAsyncCommonMessageClientService(IntPtr objectPtr);

        /// <summary>
        /// Uses the same argument order as GetSynchronizeCADObject: service, request, reply
        /// message.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetAsyncCommonMessage(IntPtr objectPtr, IntPtr request, IntPtr messagePtr);
        #endregion

    }
}
