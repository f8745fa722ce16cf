using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace NSSynchronize
{
    /// <summary>
    /// Base for all native wrappers: holds the native pointer and whether this object must delete
    /// it.
    /// </summary>
    [ComVisible(true)]
    public abstract class NSSynchronizeBase
    {
        protected IntPtr m_ObjectPtr;

        protected Boolean m_ManagedByCs;

        public NSSynchronizeBase()
        {
            m_ObjectPtr = IntPtr.Zero;
            m_ManagedByCs = false;
            // Virtual call from the constructor: subclass constructors have not run yet when it
            // executes.
            CreateNewService();
        }

        ~NSSynchronizeBase()
        {
            // Only objects marked as owned free their native object; borrowed pointers are left to
            // native code.
            if(m_ManagedByCs && m_ObjectPtr!= IntPtr.Zero)
                DeleteService(m_ObjectPtr);
        }

        //virtual bool IsValid rather than X != Nullptr everywhere
        public virtual Boolean IsValid()
        {
            return m_ObjectPtr != IntPtr.Zero;
        }

        #region create and delete service object interface
        //hide the difference between different services
        protected abstract void CreateNewService();

        protected abstract void DeleteService(IntPtr objectPtr);
        #endregion
        /// <summary>
        /// Reads a native block laid out as [pointer to int count][pointer to array of T]; returns
        /// null for a zero pointer.
        /// </summary>
        public static List<T> GetListFromUnmanagedRegion<T>(IntPtr objectPtr,bool eraseObject =false)
        {
            if (objectPtr == IntPtr.Zero)
            {
                return null;
            }
            //deference from pointer stream , get current address of the unmanaged block
            IntPtr currentPtr = (IntPtr)Marshal.PtrToStructure(objectPtr, typeof(IntPtr));

            int iCurrentCount = (int)Marshal.PtrToStructure(currentPtr, typeof(int));

            //dereference from pointer stream, get current address of the unmanaged block
            IntPtr ptrCurrent = objectPtr + Marshal.SizeOf(typeof(IntPtr));
            IntPtr messageptrs = (IntPtr)Marshal.PtrToStructure(ptrCurrent, typeof(IntPtr));

            List<T> multitemList = new List<T>();


            //deference from pointer to get geomessage ptrs
            for (int i = 0; i < iCurrentCount; i++)
            {
                // Items are read as a packed array of T, so T's marshalled size must match the
                // native element size.
                IntPtr currptr = messageptrs + i * Marshal.SizeOf(typeof(T));
                T multitem = (T)Marshal.PtrToStructure(currptr, typeof(T));
                multitemList.Add(multitem);
            }



            return multitemList;
        }

        internal IntPtr ObjectPtr { get => m_ObjectPtr;  }
    }
}
