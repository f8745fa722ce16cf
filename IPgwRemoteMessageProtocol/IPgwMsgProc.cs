using System;


namespace IPgwRemoteMessageProtocol
{
    public interface IPgwMsgProc
    {
        bool IsValid { get; }

        void ResumeMainWindow();
        void PgwRibbenExit();
        void PgwRibbenEnter();
        /// <summary>
        /// The two Guids are plain parameters here, not a EvtanixMessageEventArgs.
        /// </summary>
        void SendStringMessage(UInt64 msg_type,
            string msg_content,
            Guid message_receiving_identifier,
            Guid additional_guid);

        /// <summary>
        /// The result comes back through the ref parameter rather than a return value.
        /// </summary>
        void ExecuteMagic(ulong magic_num,
          string magic_string, ref string magic_string_out);
    }
}
