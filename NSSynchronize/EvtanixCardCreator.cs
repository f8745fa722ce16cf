/*
 * Packs the lists of a data container into a cable message, nests its JSON inside a JSON event
 * request, sends that to the port in EvtanixId over a cached client, and then blocks on a native
 * event. Port and data are set through properties before Send is called. Send returns silently if
 * the port is 0, the data is null or no healthy client exists.
 */
using NSDataContainer;
using NSSynchronize.UnsafeNativeMethods;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Net;

namespace NSSynchronize
{
	/// <summary>
	/// Builds a cable message from a data container, sends it as JSON to the engine on port EvtanixId,
	/// then blocks on a native event.
	/// </summary>
	public class EvtanixCardCreator<T>
	{
		/// <summary>
		/// constructor
		/// </summary>
		public EvtanixCardCreator(Guid respondCardGuid)
		{
			// The guid given here is sent as the component id of every request this creator
			// builds.
			this.compomentGuid = respondCardGuid;
		}

		public UInt16 EvtanixId
		{
			get
			{
				return evtanixId;
			}
			set
			{
				this.evtanixId = value;
			}
		}

		public DataContainer<T> TransmitData
		{
			get
			{
				return dataObjs;
			}
			set
			{
				this.dataObjs = value;
			}
		}

		public Guid EvtanixInstanceGuid
		{
			get
			{
				return m_EvtanixInstanceGuid;
			}
			set
			{
				this.m_EvtanixInstanceGuid = value;
			}
		}

		public IPAddress LANTargetIp
		{
			set
			{
				this.lanTargetIp = value;
			}
		}


		#region method
		NSCommonMessageClient client;

		/// <summary>
		/// send message and receive transmit data, to cancel receiveData, please close evtanix engine first
		/// </summary>
		public void Send()
		{
			if (this.EvtanixId == 0)
			{
				return;
			}

			if (this.dataObjs == null)
			{
				return;
			}

			// The per-port client is reused only after it passes a health round trip; null means
			// neither the cached client nor a fresh one answered.
			client = NSCommonMessageClient.CreateClientIfNotExist(this.EvtanixId);
			if (client == null)
			{
				return;
			}

			IPgwRemoteMessageProtocol.CableMessage cableMessage = SetCableMessage(this.dataObjs);

			string jsonCableMessage = JsonConvert.SerializeObject(cableMessage);
			NSGeoRequest geoRequest = new NSGeoRequest();

			//assign current guid to card
			if (EvtanixInstanceGuid == Guid.Empty)
			{
				// The id is generated once and kept, so later Send calls on this object reuse the
				// same instance id.
				EvtanixInstanceGuid = Guid.NewGuid();
			}

			// create evtanix engine event
			IPgwRemoteMessageProtocol.EvtanixMessageEventArgs geoMessageArgs =

	new IPgwRemoteMessageProtocol.EvtanixMessageEventArgs(10001, jsonCableMessage, this.compomentGuid, this.EvtanixInstanceGuid, 0);

			string jsonGeoMessage = JsonConvert.SerializeObject(geoMessageArgs);
			geoRequest.RequestValue = jsonGeoMessage;
			NSGeoMessage returnGeoMessage = new NSGeoMessage();

			// The event is created before the request goes out and is closed in the finally block,
			// so the native handle is released even when the call or the wait throws.
			IntPtr waitEvent = NSSynchronize.UnsafeNativeMethods.UnsafeEvtanixEventMethods.
				CreateEVTANIXEvent(sendEventMessage.ToString());
			try
			{
				client.GetCadObject(geoRequest, returnGeoMessage);

				// UInt64.MaxValue is passed as the wait time, so this call blocks until the event
				// is signalled.
				NSSynchronize.UnsafeNativeMethods.UnsafeEvtanixEventMethods.WaitEVTANIXEvent(waitEvent, UInt64.MaxValue);
			}
			finally
			{
				NSSynchronize.UnsafeNativeMethods.UnsafeEvtanixEventMethods.CloseEVTANIXEvent(waitEvent);
			}
		}
		#endregion

		/// <summary>
		/// Builds one slot per container index. For two indexes holding 3 and 5 items, id is [0,1],
		/// num is [3,5], details holds each list as JSON, and totalAmount ends at 8.
		/// </summary>
		private static IPgwRemoteMessageProtocol.CableMessage SetCableMessage(IDataContainer dataObjs)
		{
			IPgwRemoteMessageProtocol.CableMessage cableMessage = new IPgwRemoteMessageProtocol.CableMessage();

			int iCount = dataObjs.CindexCount;
			string[] pathName = new string[iCount];
			int[] id = new int[iCount];
			int[] num = new int[iCount];
			string[] details = new string[iCount];
			int totalAmount = 0;

			// The arrays are attached before the loop and filled in place through the message's
			// fields.
			cableMessage.pathName = pathName;
			cableMessage.id = id;
			cableMessage.num = num;
			cableMessage.details = details;
			cableMessage.totalAmount = totalAmount;
			for (int i = 0; i < dataObjs.CindexCount; i++)
			{
				IList list = dataObjs[i];
				string listJson = JsonConvert.SerializeObject(list);
				cableMessage.details[i] = listJson;
				cableMessage.pathName[i] = dataObjs.GetCindex(i).ToString();
				cableMessage.id[i] = i;
				cableMessage.num[i] = dataObjs[i].Count;
				cableMessage.totalAmount += dataObjs[i].Count;

			}

			return cableMessage;
		}

		#region Field
		private NSDataContainer.DataContainer<T> dataObjs = new NSDataContainer.DataContainer<T>();
		private UInt16 evtanixId;
		private Guid compomentGuid;
		private Guid m_EvtanixInstanceGuid;
		protected System.Guid sendEventMessage;
		private IPAddress lanTargetIp;
		#endregion

	}
}
