using RaptorStandIn;
using SyraVex.Model;
using System;
using System.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ModuleOnline against the stand-in module on 127.0.0.21 (with motor) and 127.0.0.22 (without).
    /// </summary>
    public class ModuleOnlineTests : IDisposable
    {
        private const string MOTOR_INFO = "Gear:10.0 diameter:50.0 rateRPM:4000 peakCur:7.5";
        // nothing listens there
        private const string NO_MODULE = "127.0.0.29";

        private readonly RaptorModule withMotor = new RaptorModule(IPAddress.Parse("127.0.0.21"), MOTOR_INFO);
        private readonly RaptorModule withoutMotor = new RaptorModule(IPAddress.Parse("127.0.0.22"), null);

        public ModuleOnlineTests()
        {
            withMotor.Start();
            withoutMotor.Start();
        }

        public void Dispose()
        {
            withMotor.Stop();
            withoutMotor.Stop();
        }

        private static ModuleOnline Module(string ipAddr) => new ModuleOnline(ipAddr, 1, 0, null);

        [Fact]
        public void WrittenRegistersAreReadBack()
        {
            Assert.True(Module("127.0.0.21").WriteRegister(112, 4321));
            Assert.True(Module("127.0.0.21").WriteRegisters(40, new ushort[] { 1, 2, 3, 4 }));

            ModuleOnline reader = Module("127.0.0.21");
            // Reads registers 0 through 299 into RegsMap, which is then indexed by register
            // address, so 112 and 40 to 43 fall inside the range.
            Assert.True(reader.ReadRegisters(0, 300));
            Assert.Equal(4321, reader.RegsMap[112]);
            Assert.Equal(new ushort[] { 1, 2, 3, 4 }, new ArraySegment<ushort>(reader.RegsMap, 40, 4));
        }

        [Fact]
        public void ReadRegistersArrayGivesTheValuesOrNull()
        {
            withMotor.Registers[150] = 7;
            withMotor.Registers[151] = 8;

            Assert.Equal(new ushort[] { 7, 8 }, Module("127.0.0.21").ReadRegistersArray(150, 2));
            Assert.Null(Module(NO_MODULE).ReadRegistersArray(150, 2));
        }

        [Fact]
        public void TelnetInfoTellsTheMotor()
        {
            Assert.True(Module("127.0.0.21").GetRaptorTelnetInfo(out string info));
            Assert.Equal(MOTOR_INFO, info);
            Assert.True(Module("127.0.0.22").GetRaptorTelnetInfo(out info));
            Assert.Equal("No actuator attached", info);
        }

        [Fact]
        public void ModuleWithNothingListeningFails()
        {
            Assert.False(Module(NO_MODULE).ReadRegisters(0, 10));
            Assert.False(Module(NO_MODULE).WriteRegister(112, 1));
            Assert.False(Module(NO_MODULE).GetRaptorTelnetInfo(out string info));
            // On failure the out text is empty rather than null.
            Assert.Equal(string.Empty, info);
        }
    }
}
