/*
 * Checks the static conversions between a raw register value and the number shown to the user,
 * scaled by 10, 100 or 1000 and rounded on the way back.
 */
using System.Globalization;
using System.Threading;
using SyraVex.ModulePanel;
using Xunit;

namespace Tests
{
    public class ModuleTabPropertiesTests
    {
        [Fact]
        public void Conversions_BetweenRegisterAndShownNumber()
        {
            // Invariant culture makes the expected texts use a dot as the decimal separator
            // whatever the machine's settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal(15, ModuleTabProperties.MultiplyBy10(1.5));
            Assert.Equal("1.5", ModuleTabProperties.DivideBy10(15));
            // rounded to the nearest unit: 2.3 * 100 is 229.99999999999997 in doubles
            Assert.Equal(230, ModuleTabProperties.MultiplyBy100(2.3));
            Assert.Equal("1.50", ModuleTabProperties.DivideBy100_Show2Points(150));
            Assert.Equal(7, ModuleTabProperties.MultiplyBy1000(0.007));
            Assert.Equal("0.007", ModuleTabProperties.DivideBy1000(7));
        }
    }
}
