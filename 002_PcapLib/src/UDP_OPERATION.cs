using System.ComponentModel.Design;


namespace PcapLib
{
    /// <summary>
    /// Values are the command codes sent in the UDP packets, so changing one breaks talking to
    /// existing modules; only the numbers matter, not the declaration order.
    /// </summary>
    public enum UDP_OPERATION
    {
        //-----------------------------------------------------------------------------
        PACKET_CFG_READ_TAGS = 0x01,            // Read Module Config
        PACKET_CFG_WRITE_TAG = 0x02,            // Write Module Config
        PACKET_CFG_SET_BIT = 0x03,              // Set Bit in Module Config
        PACKET_CFG_CLEAR_BIT = 0x04,            // Clear Bit in Module Config

        PACKET_PING_ALL_REQUEST = 0x10,         // Discover All
        /// <summary>
        /// Most replies use the request code plus one, but discovery replies to 0x10 with 0x1F, so
        /// reply codes cannot be derived by adding one.
        /// </summary>
        PACKET_PING_RESPONSE = 0x1F,            // Discover All - Response
        PACKET_SET_IP_SERIAL = 0x20,            // Set Module Serial Number (For DHCP)
        PACKET_SET_RESPONSE = 0x21,             // IP Address Set Response
        PACKET_SET_FIRST_LAST = 0x30,
        PACKET_SET_FIRST_LAST_RESP = 0x31,
       
        /// <summary>
        /// Declared out of numeric order; 0x12 sits between the ping codes and does not follow
        /// them.
        /// </summary>
        PACKET_GET_MODULES_FOR_GATEWAY = 0x12,  // Read Modules on Ethernet Gateways (P1)
       
        PACKET_SET_PARAM = 0x34,                // For Calibration
        PACKET_GATEWAY_DISABLE_TX = 0x35,       // For Calibration
        PACKET_GATEWAY_ENABLE_TX = 0x36,        // For Calibration
        PACKET_NEW_MEASURMENT = 0x37,           // For Calibration
        PACKET_SELF_CALIBRATE = 0x38,           // For Calibration
        PACKET_GET_INFO = 0x39,                 // For Calibration, Read Module SW & HW 

        PACKET_GO_NORMAL = 0x41,                // P1 Command
       
        PACKET_AUTO_CONFIG = 0x4A,              // Auto Configure Module
        PACKET_REPLACE = 0x4B,                  // Replace Module
        PACKET_FACTORY_DEFAULT = 0x4D,          // Return Module To Its Factors Settings

        PACKET_DISCOVER_ON_LEFT = 0x50,         // Discover Devices on the Left Side of the Gateway
        PACKET_DISCOVER_ON_RIGHT = 0x51,        // Discover Devices on the Rightt Side of the Gateway
        /// <summary>
        /// Left and right side discovery replies add 8 to the request code, 0x50 to 0x58 and 0x51
        /// to 0x59, not 1.
        /// </summary>
        PACKET_DISCOVER_ON_LEFT_RESP = 0x58,    // Discover Devices on the Left Side of the Gateway - Response
        PACKET_DISCOVER_ON_RIGHT_RESP = 0x59,   // Discover Devices on the Rightt Side of the Gateway - Response

        /// <summary>
        /// 0x53 falls between the discover requests and their replies; keep it distinct from 0x50,
        /// 0x51, 0x58 and 0x59.
        /// </summary>
        PACKET_ALL_GO_ROUTING_NEW = 0x53,       // Do New P1 
        
        PACKET_GET_TOPOLOGY = 0x60,             // Get Topology
        PACKET_GET_TOPOLOGY_RESP = 0x61,        // Responce         
        PACKET_GET_FUNCTIONS_REQT = 0x62,       // Get Module Setup Functions
        PACKET_GET_FUNCTIONS_RESP = 0x63,
        //-----------------------------------------------------------------------------
        PACKET_LOCK_PLC_MODE = 0x70,
        PACKET_LOCK_PLC_MODE_RESPONSE = 0x71,
        
        PACKET_READ_LOCK_BITS_OLD = 0x72,
        PACKET_READ_LOCK_BITS_RESPONSE_OLD = 0x73,

        /// <summary>
        /// The 0x74/0x75 pair sits alongside the 0x72/0x73 pair marked old, so both request forms
        /// are kept as separate codes.
        /// </summary>
        PACKET_READ_LOCK_BITS = 0x74,
        PACKET_READ_LOCK_BITS_RESPONSE = 0x75,

        PACKET_SET_CLEAR_DHCP = 0x76,
        PACKET_SET_CLEAR_DHCP_RESP = 0x77,

        PACKET_GET_NEIGHBORS = 0x78,
        PACKET_GET_NEIGHBORS_RESP = 0x79,


        //-----------------------------------------------------------------------------
        PACKET_UDP_AUTO_CONFIG = 0x90,          // Auto Configure Module
        PACKET_UDP_AUTO_CONFIG_RESP = 0x91,      // Auto Configure Module Response

        PACKET_UDP_REPLACE = 0x92,                  // Replace Module
        PACKET_UDP_REPLACE_RESP = 0x93,

        PACKET_UDP_FACTORY_DEFAULT = 0x94,          // Return Module To Its Factors Settings
        PACKET_UDP_FACTORY_DEFAULT_RESP = 0x95,

        PACKET_UDP_GET_PROCESS_DATA = 0x96,
        PACKET_UDP_GET_PROCESS_DATA_RESP = 0x97,
        
        PACKET_UDP_GET_PROFINET_NAME = 0x98,
        PACKET_UDP_GET_PROFINET_NAME_RESP = 0x99,
        
        PACKET_UDP_GET_SOURCE_MAC = 0x9A,
        PACKET_UDP_GET_SOURCE_MAC_RESP = 0x9B,
        
        //=============================================================================
        //-----------------------------------------------------------------------------
        PACKET_GRAPH_REQUEST = 0xA0,
        PACKET_GRAPH_RESPONSE = 0xA1,

        //=============================================================================
        // N-SEGMENT FUNCTIONS
        //------------------------------------------------------------------------------
        PACKET_GO_RESET = 0xB0,
        PACKET_LOCK_ERSC = 0xC0,
        
        /// <summary>
        /// 0x1000 does not fit in one byte, unlike every other code here, so it cannot be carried
        /// in a one-byte command field.
        /// </summary>
        UNLOCK_PLC_MODE = 0x1000,
        /// <summary>
        /// Declared here but numerically sits below 0x41; values must stay unique across the whole
        /// enum.
        /// </summary>
        PACKET_TEST_MESSAGES = 0x40,

        //=============================================================================
        // PLCA GATEWAY SPECIFIC PACKETS
        //
        //------------------------------------------------------------------------------
        PLCA_ENABLE_DISABLE = 0x80,
        PLCA_TOPOLOGY_INFO = 0x81,
        PLCA_CONFIGURE_TOTMR = 0x82,
        PLCA_CONFIGURE_BURST = 0x83,
    }
}
