/*
 * Wraps a native synchronous message client for one local port and caches one client per port in a
 * static dictionary. CreateClientIfNotExist hands out the cached client only after a HealthCheck
 * round trip succeeds, and otherwise builds and checks a new one. Single requests go through
 * GetCadObject and batches through the stream methods, all passing the native handles of the
 * request and reply wrappers.
 */
using NSSynchronize.UnsafeNativeMethods;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NSSynchronize
{
    public class NSCommonMessageClient : NSSynchronizeBase
    {
		/// <summary>
		/// The constructor is private, so instances come only from
		/// CreateCommonMessageClientService, which sets the native pointer; the base constructor
		/// leaves it zero because CreateNewService is empty.
		/// </summary>
		private NSCommonMessageClient()
		{

		}

		//create new service

		/// <summary>
		/// use the new port number as a parameter to create new evtanix service
		/// </summary>
		internal static NSCommonMessageClient CreateCommonMessageClientService(UInt16 port)
		{
			IntPtr servicePtr = UnsafeNativeClientMethods.CreateNSCommonMessageClientService(port, "localhost");

			NSCommonMessageClient client = new NSCommonMessageClient();

			client.m_ObjectPtr = servicePtr;

			client.m_ManagedByCs = true;

			return client;
		}

		protected override void DeleteService(IntPtr objectPtr)
		{
			UnsafeNativeClientMethods.DeleteNSCommonMessageClientService(objectPtr);
		}


		public void GetCadObject(NSGeoRequest request,NSGeoMessage message)
		{
			UnsafeNativeClientMethods.GetSynchronizeCADObject(ObjectPtr, request.ObjectPtr, message.ObjectPtr);
		}


		/// <summary>
		/// get cad object stream from a remote computer
		/// </summary>
		public List<NSGeoMessage> GetCadObjectStream(IEnumerable<NSGeoRequest> request)
		{
			// request is enumerated twice, here and in the Select below, so it must yield the same
			// items both times.
			int iRequestCount = request.Count();

			if (iRequestCount == 0)
				return null;

			IntPtr[] requestPtrs = request.Select(x => x.ObjectPtr).ToArray();

			//1. get message structure
			IntPtr structpointer = UnsafeNativeClientMethods.GetSynchronizeCADObjectStream(ObjectPtr, requestPtrs, iRequestCount);

			// Each returned pointer is wrapped as an owned message, so each wrapper's finalizer
			// deletes its native message; null comes back when the native call returns zero.
			List<IntPtr> geomessageList = GetListFromUnmanagedRegion<IntPtr>(structpointer, true);

			if (geomessageList == null)
				return null;

			//3. from geomessageptrs, get managed NSGeoMessage objects
			List<NSGeoMessage> resultMessages = new List<NSGeoMessage>();
			foreach (var item in geomessageList)
			{
				resultMessages.Add(new NSGeoMessage(item));
			}

			return resultMessages;

		}

		/// <summary>
		/// send max memory stream
		/// </summary>
		/// <param name="geoMessages"> geo messages list</param>
		public void SendCadObjectStream(List<NSGeoMessage> geoMessages)
		{
			if (geoMessages == null)
				return;

			if (geoMessages.Count == 0)
				return;


			IntPtr[] messagePtrArr = geoMessages.Select(q => q.ObjectPtr).ToArray();

			UnsafeNativeClientMethods.SendSynchronizeCADObjectStream(ObjectPtr, messagePtrArr, messagePtrArr.Length);

		}


		protected override void CreateNewService()
		{

		}

	
		//to create and save client in the Dictionary
		static Dictionary<UInt16, NSCommonMessageClient> clientsDic = new Dictionary<UInt16, NSCommonMessageClient>();

		public static NSCommonMessageClient CreateClientIfNotExist(UInt16 portID)
		{
			bool bResult =clientsDic.TryGetValue(portID, out NSCommonMessageClient oCurrentClient);

			// A cached client is rechecked on every call, so each call costs one health round
			// trip; a cached entry that fails is dropped before a replacement is made.
			if(!bResult ||(bResult && !HealthCheck(oCurrentClient)))
			{
				clientsDic.Remove(portID);
				oCurrentClient = NSCommonMessageClient.CreateCommonMessageClientService(portID);
				if (HealthCheck(oCurrentClient))
				{
					clientsDic.Add(portID, oCurrentClient);
				}
				else
				{
					// A new client that fails its check is not cached, so the next call tries
					// again.
					return null;
				}
				
			}
			

			return oCurrentClient;
		}

		public static bool HealthCheck(NSCommonMessageClient client)
		{
			NSGeoMessage geoMessage = new NSGeoMessage();
			NSGeoRequest geoRequest = new NSGeoRequest();
			geoRequest.RequestValue = "HealthCheck";

			try
			{
				client.GetCadObject(geoRequest, geoMessage);
				// Only a reply whose GeoType is exactly 10086 counts as healthy; a null client or
				// any exception from the native call also gives false.
				if (geoMessage.GeoType != 10086)
					return false;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}


	}
}
