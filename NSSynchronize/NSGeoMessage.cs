/*
 * Managed wrapper over a native geometry message whose GeoType, GeoBuf, Layer and TextContent are
 * read and written straight through native getters and setters, with no managed copy kept. The
 * public constructor makes and owns a new native message; the internal one wraps an existing
 * pointer, owned or not as the caller says.
 */
using NSSynchronize.UnsafeNativeMethods;
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace NSSynchronize
{
    /// <summary>
    /// JsonObject and the JsonProperty names below let Json.NET serialize the class, with each
    /// value fetched from native memory at that moment.
    /// </summary>
    [JsonObject]
    public class NSGeoMessage : NSSynchronizeBase
    {
        public NSGeoMessage(): base()
        {
            
        }
        internal NSGeoMessage(IntPtr objectPtr, bool managedByCS = true) : base()
        {
            // The base constructor made a native message of its own; it is freed before the wrap.
            DeleteService(this.m_ObjectPtr);
            this.m_ObjectPtr = objectPtr;

            this.m_ManagedByCs = managedByCS;
        }

        protected override void CreateNewService()
        {
            this.m_ObjectPtr = UnsafeNativeMessageMethods.CreateNSGeoMessage();
            // Marks the new native message as owned, so the base finalizer deletes it.
            this.m_ManagedByCs = true;
            return;
        }

        protected override void DeleteService(IntPtr objectPtr)
        {
            UnsafeNativeMessageMethods.DeleteNSGeoMessage(objectPtr);
        }

        [JsonProperty("GeoType")]
        public int GeoType
        {
            get
            {
                return UnsafeNativeMessageMethods.GetNSGeoM_GeoType(this.m_ObjectPtr);
                
            }
            set
            {
                UnsafeNativeMessageMethods.SetNSGeoM_GeoType(this.m_ObjectPtr, value);
              
            }
        }

        [JsonProperty("Geobuf")]
        public String GeoBuf
        {
            get
            {
                IntPtr ptrGeoBuf = UnsafeNativeMessageMethods.GetNSGeoM_GeoBuf(this.m_ObjectPtr);
                // The native getter returns a UTF-16 string pointer; a zero pointer gives null.
                return Marshal.PtrToStringUni(ptrGeoBuf);
            }
            set
            {
                UnsafeNativeMessageMethods.SetNSGeoM_GeoBuf(this.m_ObjectPtr, value);
            }
        }

        [JsonProperty("Layer")]
        public String Layer
        {
            get
            {
                IntPtr ptrLayer = UnsafeNativeMessageMethods.GetNSGeoM_Layer(this.m_ObjectPtr);
                return Marshal.PtrToStringUni(ptrLayer);
            }
            set
            {
                UnsafeNativeMessageMethods.SetNSGeoM_Layer(this.m_ObjectPtr, value);
            }
        }

        [JsonProperty("TextContent")]
        public String TextContent
        {
            get
            {
                IntPtr ptrTextContent = UnsafeNativeMessageMethods.GetNSGeoM_TextContent(this.m_ObjectPtr);
                return Marshal.PtrToStringUni(ptrTextContent);
            }
            set
            {
                UnsafeNativeMessageMethods.SetNSGeoM_TextContent(this.m_ObjectPtr, value);
            }
        }
    }
}
