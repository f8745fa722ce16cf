/*
 * Wraps a native common message service that keeps two buffers, one of reply messages and one of
 * requests, which the application fills, clears and reads back as lists of managed wrappers. The
 * native service is created in the base constructor, and a delegate may be registered on it.
 * GetPortRunningInfo is a static probe that opens a fresh, uncached client on a port and reads the
 * text and title a live peer reports.
 */
using NSSynchronize.UnsafeNativeMethods;
using System;
using System.Collections.Generic;
using NSSynchronize;
using IPgwRemoteMessageProtocol;
using NSDataContainer;

namespace NSSynchronize
{
    public class NSCommonMessageService : NSSynchronizeBase
    {
        protected override void CreateNewService()
        {
             m_ObjectPtr = UnsafeNativeServerMethods.CreateCommonMessageService();
        }

        protected override void DeleteService(IntPtr objectPtr)
        {
            UnsafeNativeServerMethods.DestroyCommonMessageService(m_ObjectPtr);
        }
        public void RegisterServiceDelegate(ServiceDelegate serviceDelegate)
        {
            // The native side keeps only a function pointer to the delegate, so the caller must
            // keep the delegate object reachable while the service may call it.
            UnsafeNativeServerMethods.RegisterCommonMessageServiceDelegate(ObjectPtr, serviceDelegate);
        }

        public void ShutDownEvtanixServer()
        {
            // No service pointer is passed to this native call.
            UnsafeNativeServerMethods.ShutDownServer();
        }
        /// <summary>
        /// serve as a pure server
        /// </summary>
        public void AddMessageBuf(NSGeoMessage message)
        {
            UnsafeNativeServerMethods.AddCommonMessageServiceBuf(ObjectPtr, message.ObjectPtr);
        }

        public void ClearMessageBuf()
        {
            UnsafeNativeServerMethods.ClearCommonMessageServiceBuf(m_ObjectPtr);
        }


        /////get input request
        public List<NSGeoMessage> GetMessages()
        {
            //create object in cpp, return the start address of message pointer list
            IntPtr structPtr = UnsafeNativeServerMethods.GetCommonMessageServiceBuf(ObjectPtr);
            

            // Zero means the native side has no buffer to give, and null is returned rather than
            // an empty list.
            if (structPtr == IntPtr.Zero)
                return null;
            List<IntPtr> geomessageList = GetListFromUnmanagedRegion<IntPtr>(structPtr);

            List<NSGeoMessage> messageList = new List<NSGeoMessage>();

            for (int i = 0; i < geomessageList.Count; i++)
            {
                IntPtr messagePtr = geomessageList[i];
                // Wrapped with managedByCS false, so the native buffer keeps ownership and these
                // wrappers never delete the messages when finalized.
                NSGeoMessage message = new NSGeoMessage(messagePtr,false);

                messageList.Add(message);
            }

            
            return messageList;
        }

       
        public void AddGeoRequest(NSGeoRequest request)
        {
            UnsafeNativeServerMethods.AddCommonMessageRequestBuf(ObjectPtr, request.ObjectPtr);
        }

        public void ClearRequestBuf()
        {
            UnsafeNativeServerMethods.ClearCommonMessageRequestBuf(m_ObjectPtr);
        }
        public List<NSGeoRequest> GetRequests()
        {
            IntPtr structPtr = UnsafeNativeServerMethods.GetCommonMessageRequestBuf(ObjectPtr);

            if (structPtr == IntPtr.Zero)
                return null;
            List<IntPtr> geomessageList = GetListFromUnmanagedRegion<IntPtr>(structPtr);

            List<NSGeoRequest> requestList = new List<NSGeoRequest>();

            for (int i = 0; i < geomessageList.Count; i++)
            {
                IntPtr requestPtr = geomessageList[i];
                // As in GetMessages, these wrappers are not owned, so finalizing them leaves the
                // buffered requests alone.
                NSGeoRequest geoRequest = new NSGeoRequest(requestPtr,false);

                requestList.Add(geoRequest);
            }


            return requestList;
         
        }

        /// <summary>
        /// Returns true only when a peer on portId answers the health request with GeoType 10086.
        /// In that case currentInfo[0] gets the reply's TextContent and currentInfo[1] the file
        /// name part of its Layer. currentInfo needs at least two slots; a shorter array throws
        /// inside the try and yields false, as does any other failure.
        /// </summary>
        public static Boolean GetPortRunningInfo(UInt16 portId,String[] currentInfo)
        {
            NSGeoMessage geoMessage = new NSGeoMessage();
            NSGeoRequest geoRequest = new NSGeoRequest();
            geoRequest.RequestValue = "HealthCheck";
        

            try
            {
                //when portId is invalid, it will return with error
                NSCommonMessageClient client = NSCommonMessageClient.CreateCommonMessageClientService(portId);

                client.GetCadObject(geoRequest,geoMessage);

                if (geoMessage.GeoType != 10086)//there's no evtanixClient
                    return false;

                String textContent = geoMessage.TextContent;
                // For a Layer such as C:\tools\app.exe, only app.exe is stored.
                String windowTitle = geoMessage.Layer;

                //this change is adapted to evtanix so that evtanix can search running or idle port
                windowTitle =System.IO.Path.GetFileName(windowTitle);

                currentInfo.SetValue(textContent,0);
                currentInfo.SetValue(windowTitle,1);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
