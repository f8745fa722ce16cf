/*
 * Managed wrapper over a native geometry request holding one string, RequestValue, which is read
 * and written through native calls. The public constructor makes and owns a new request; the
 * internal one wraps an existing pointer with the ownership the caller gives.
 */
using NSSynchronize.UnsafeNativeMethods;
using System;
using System.Runtime.InteropServices;

namespace NSSynchronize
{
    public class NSGeoRequest : NSSynchronizeBase
    {
       public NSGeoRequest():base()
        {
           
        }

        internal NSGeoRequest(IntPtr objectPtr, bool managedByCS = true) : base()
        {
            // The base constructor made a native request of its own; it is freed before the wrap.
            DeleteService(this.m_ObjectPtr);
            this.m_ObjectPtr = objectPtr;

            this.m_ManagedByCs = managedByCS;
        }

        protected override void CreateNewService()
        {
            this.m_ObjectPtr = UnsafeNativeMessageMethods.CreateNSGeoRequest();

            this.m_ManagedByCs = true;
        }

        protected override void DeleteService(IntPtr objectPtr)
        {
            UnsafeNativeMessageMethods.DeleteNSGeoRequest(objectPtr);
        }

        public String RequestValue
        {
            get
            {
                IntPtr ptrRequestValue = UnsafeNativeMessageMethods.GetGeoRequestValue(this.m_ObjectPtr);
                // The string is read as UTF-16 from the pointer the native getter returns; a zero
                // pointer gives null.
                return Marshal.PtrToStringUni(ptrRequestValue);
            }
            set
            {
                UnsafeNativeMessageMethods.SetGeoRequestValue(this.m_ObjectPtr, value);
            }
        }
    }
}
