/*
 * Checks SupportUtilities.GetMoneyString with the invariant format. Stored amounts are grouped by
 * threes with spaces and rounded to two decimals, while typed ones keep their digits, cut to two.
 */
using System.Globalization;
using Support;
using Xunit;

namespace MobileEconomist.Tests
{
    public class MoneyStringTests
    {
        static readonly NumberFormatInfo Dot = CultureInfo.InvariantCulture.NumberFormat;

        [Fact]
        public void AmountsAreGroupedByThreesAndRoundedToTwoDecimals()
        {
            // A comma is accepted as the decimal separator here.
            Assert.Equal("-1 234 567.89", SupportUtilities.GetMoneyString("-1234567,891", false, Dot));
            Assert.Equal("123 456.00", SupportUtilities.GetMoneyString("123456", false, Dot));
        }

        [Fact]
        public void TypedAmountsKeepWhatWasTypedCutToTwoDecimals()
        {
            Assert.Equal("1 000.5", SupportUtilities.GetMoneyString("1000.5", true, Dot));
            Assert.Equal("12.34", SupportUtilities.GetMoneyString("12.3456", true, Dot));
        }
    }
}
