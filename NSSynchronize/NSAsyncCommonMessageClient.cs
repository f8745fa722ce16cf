/*
 * Wraps a native asynchronous message client. The factory creates the native service for a port
 * and marks it owned, so the base finalizer deletes it. GetAsycnCadObject passes the request and
 * reply handles to the native call.
 */
using NSSynchronize.UnsafeNativeMethods;
using System;

namespace NSSynchronize
{
	public class NSAsyncCommonMessageClient : NSSynchronizeBase
	{

		protected override void CreateNewService()
		{
			//no implementation
		}

		protected override void DeleteService(IntPtr objectPtr)
		{
			UnsafeNativeClientMethods.DeleteNSAsyncCommonMessageClientService(objectPtr);
		}

		public static NSAsyncCommonMessageClient CreateAsyncCommonMessageClient(UInt16 port)
		{
			NSAsyncCommonMessageClient client = new NSAsyncCommonMessageClient();
			// The base constructor leaves the pointer zero, because CreateNewService does nothing
			// here, so the factory must set it.
			IntPtr servicePtr = UnsafeNativeClientMethods.CreateNSAsyncCommonMessageClientService(port);
			client.m_ObjectPtr = servicePtr;
			client.m_ManagedByCs = true;

			return client;

		}

		public void GetAsycnCadObject(NSGeoRequest request,NSGeoMessage message)
		{
			UnsafeNativeClientMethods.GetAsyncCommonMessage(ObjectPtr, request.ObjectPtr, message.ObjectPtr);
		}
	}
}
