/*
 * Lists outcomes of receiving a packet: success, timeout, end of file, loop break, or None.
 */
namespace PcapLib
{
    public enum PacketCommunicatorReceiveResultProxy
    {
        Ok,
        Timeout,
        Eof,
        BreakLoop,
        None
    }
}
