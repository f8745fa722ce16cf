/*
 * Wraps a native asynchronous message service that is created in the base constructor and
 * destroyed through DeleteService; NSSynchronizeServer.RegisterAsyncService accepts only this
 * type.
 */
using NSSynchronize.UnsafeNativeMethods;
using System;

namespace NSSynchronize
{
    public class NSAsyncCommonMessageService : NSSynchronizeBase
    {

        protected override void CreateNewService()
        {
            m_ObjectPtr = UnsafeNativeServerMethods.CreateAsyncCommonMessageService();
        }

        protected override void DeleteService(IntPtr objectPtr)
        {
            UnsafeNativeServerMethods.DestroyAsyncCommonMessageService(objectPtr);
        }
    }
}
