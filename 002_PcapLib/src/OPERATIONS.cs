/*
 * Enumerates network operation states, and each value carries a Description attribute with
 * readable text for that step.
 */
using System.ComponentModel;

namespace PcapLib
{
    public enum OPERATIONS
    {
        [Description("None")]
        OP_NONE,

        [Description("Discovering Network")]
        OP_DISCOVERING,

        [Description("Programming MAC Addresses")]
        OP_SET_NODE_IP,

        [Description("Set MAC Addresses Complete")]
        OP_SET_IP_DONE,

        [Description("Update Topology")]
        OP_GET_TOPOLOGY,
    }
}
