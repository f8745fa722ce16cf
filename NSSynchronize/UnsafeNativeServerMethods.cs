/*
 * Declares the server-side entry points of NSSynchronizeC.dll. These create and destroy common and
 * asynchronous services, register them and a delegate, start and shut down the server, and fill,
 * clear and read the message and request buffers.
 */
using System;
using System.Runtime.InteropServices;


namespace NSSynchronize
{
    internal class UnsafeNativeServerMethods
    {
        #region  NSSynchronize Server interface method
        /// <summary>
        /// the function which actually start the server
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr StartSynchronizeServer(UInt16 port);



        /// <summary>
        /// The delegate is marshaled as a function pointer, which stays valid only while the
        /// managed delegate is reachable.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterCommonMessageServiceDelegate(IntPtr objectPtr, ServiceDelegate serverDelegate);

        //create common service
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateCommonMessageService();

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyCommonMessageService(IntPtr objectPtr);

        /// <summary>
        /// Called by NSSynchronizeServer.RegisterService after its null and IsValid checks.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterSynchronizeService(IntPtr objectPtr);
        /// <summary>
        /// Takes no service pointer; the managed side exposes it through
        /// NSCommonMessageService.ShutDownEvtanixServer.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ShutDownServer();



        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearCommonMessageServiceBuf(IntPtr objectPtr);


        /// <summary>
        /// The message pointer is handed to the buffer, and managed readers later wrap buffered
        /// entries without ownership.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AddCommonMessageServiceBuf(IntPtr objectPtr, IntPtr message);
        

        #endregion

        #region  NSSynchronize AsyncCommonMessageService interface method
        //create asyn common Service
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateAsyncCommonMessageService();

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyAsyncCommonMessageService(IntPtr objectPtr);
        /// <summary>
        /// Used by NSSynchronizeServer.RegisterAsyncService.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RegisterAsynchronizeService(IntPtr servicePtr);

        #endregion


        #region in APP,serve as common server to get input request

        /// <summary>
        /// Returns zero or a block whose first pointer leads to an entry count and whose second
        /// leads to an array of message pointers, as read by GetListFromUnmanagedRegion.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCommonMessageServiceBuf(IntPtr servicePtr);

        /// <summary>
        /// Uses the same block layout, holding request pointers.
        /// </summary>
        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCommonMessageRequestBuf(IntPtr servicePtr);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AddCommonMessageRequestBuf(IntPtr objectPtr, IntPtr request);

        [DllImport("NSSynchronizeC.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearCommonMessageRequestBuf(IntPtr servicePtr);
        #endregion


    }



}
