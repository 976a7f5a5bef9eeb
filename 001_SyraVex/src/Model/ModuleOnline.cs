using PcapLib;

namespace SyraVex.Model
{
    /// <summary>
    /// A module reached over the network through one of this PC's adapters.
    /// </summary>
    public class ModuleOnline : ModuleBase
    {
        /// <summary>
        /// The register block that the panel uses (registers 0 to 199).
        /// </summary>
        public const ushort INITIAL_READ_FIRST = 0;
        public const ushort INITIAL_READ_COUNT = 200;

        // set once an initial read has succeeded
        private bool isInitiallyRead;

        public ModuleOnline(string ipAddr, uint nodeSerialNumber, ushort nodeSubtype, DeviceInfo adapter)
            : base(ipAddr)
        {
            IPAddrDword = DependencyOperations.GetIPDword(DependencyOperations.GetAddressBytes(ipAddr));
            NodeSerialNumber = nodeSerialNumber;
            NodeSubtype = nodeSubtype;
            Adapter = adapter;
        }

        /// <summary>
        /// IPAddr as a big-endian dword (the first octet highest).
        /// </summary>
        public uint IPAddrDword { get; }

        public uint NodeSerialNumber { get; }

        public ushort NodeSubtype { get; }

        /// <summary>
        /// This PC's adapter that reaches the module.
        /// </summary>
        public DeviceInfo Adapter { get; }

        public Tree.ITreeItem OverrideActualSelection { get; set; }

        /// <summary>
        /// Reads the panel's register block. Without force, a module already read returns true at
        /// once; with retry, a failed read is tried once more.
        /// </summary>
        public bool InitialRead(bool force, bool retry)
        {
            if (isInitiallyRead && !force)
                return true;
            bool success = ReadRegisters(INITIAL_READ_FIRST, INITIAL_READ_COUNT)
                || (retry && ReadRegisters(INITIAL_READ_FIRST, INITIAL_READ_COUNT));
            if (success)
                isInitiallyRead = true;
            return success;
        }
    }
}
