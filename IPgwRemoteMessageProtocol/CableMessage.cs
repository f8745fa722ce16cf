/*
 * Holds four arrays, a total, two message Guids and an external message string, all as public
 * mutable fields.
 */
using System;

namespace IPgwRemoteMessageProtocol
{
    public class CableMessage
    {
        public string[] pathName;
        public int[] id;
        public int[] num;
        public string[] details;
        public int totalAmount;
        public Guid sendMessageId;
        public Guid getMessageId;
        public string externalMessage;
    }
}
