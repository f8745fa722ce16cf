/*
 * Keeps the one service last registered with the native synchronization server and forwards
 * registration and server start to the native layer.
 */
using NSSynchronize.UnsafeNativeMethods;

namespace NSSynchronize
{
    public class NSSynchronizeServer
    {
        //Singleton pattern
        private static NSSynchronizeServer m_Instance = new NSSynchronizeServer();
        private NSSynchronizeBase m_Service;

        public static void RegisterService(NSSynchronizeBase service)
        {
            if (service == null || !service.IsValid())
                return;

            // Storing the wrapper in the static instance keeps it reachable, so its finalizer
            // cannot free the native service while the native server holds its pointer; a later
            // registration replaces it.
            m_Instance.m_Service = service;

            UnsafeNativeServerMethods.RegisterSynchronizeService(service.ObjectPtr);
        }

        public static void RegisterAsyncService(NSAsyncCommonMessageService service)
        {
            if (service == null || !service.IsValid())
                return;

            m_Instance.m_Service = service;

            UnsafeNativeServerMethods.RegisterAsynchronizeService(service.ObjectPtr);
        }

        public static void StartServer(ushort port)
        {
            UnsafeNativeServerMethods.StartSynchronizeServer(port);
        }
    }
}
