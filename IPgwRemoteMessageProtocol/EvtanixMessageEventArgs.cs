/*
 * Event data carrying a message type, its text content, two Guids and a source port. All values
 * are fixed at construction and serialized by Newtonsoft.Json under the capitalized names given in
 * each JsonProperty attribute.
 */
using System;
using Newtonsoft.Json;

namespace IPgwRemoteMessageProtocol
{
    [JsonObject]
    public class EvtanixMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Every property is get-only, so this constructor is the only place their values are set.
        /// </summary>
        public EvtanixMessageEventArgs(
            ulong messageType, string messageContent,
            Guid compomentGuid, Guid instanceGuid, ushort messageFromPort)
        {
            this.messageType = messageType;
            this.messageContent = messageContent;
            this.compomentGuid = compomentGuid;
            this.instanceGuid = instanceGuid;
            this.messageFromPort = messageFromPort;
        }

        [JsonProperty("MessageType")]
        public ulong messageType { get; }

        [JsonProperty("MessageContent")]
        public string messageContent { get; }

        [JsonProperty("CompomentGuid")]
        public Guid compomentGuid { get; }

        [JsonProperty("InstanceGuid")]
        public Guid instanceGuid { get; }

        [JsonProperty("MessageFromPort")]
        public ushort messageFromPort { get; }
    }
}
