namespace PcapLib
{
    /// <summary>
    /// A module as DependencyOperations.CreateModule reads it from a packet: the 20-byte module
    /// record and the header byte that came with it, both kept as given.
    /// </summary>
    public class PcapModule
    {
        public byte[] Record { get; private set; }
        public byte HeaderByte { get; private set; }

        public PcapModule(byte[] record, byte headerByte)
        {
            Record = record;
            HeaderByte = headerByte;
        }
    }
}
