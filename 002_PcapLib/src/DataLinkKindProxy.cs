/*
 * Lists five link-layer kinds, from Ethernet to Linux cooked capture.
 */
namespace PcapLib
{
    public enum DataLinkKindProxy
    {
        Ethernet,
        IpV4,
        Docsis,
        PppWithDirection,
        LinuxSll
    }

}
