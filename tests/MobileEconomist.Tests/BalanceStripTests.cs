/*
 * Checks the balance strip's expense, income and sum values for the current account, and that a
 * tap below the screen moves the strip to the next account.
 */
using Xunit;

namespace MobileEconomist.Tests
{
    public class BalanceStripTests
    {
        [Fact]
        public void TheStripShowsTheAccountsMonthAndATapBelowTheScreenMovesToTheNextAccount()
        {
            using (var app = new App())
            {
                // The first "2" picks category 2, so the amount is 20, not 220; in the next line
                // the "1" picks category 1 and the amount is 50.
                app.Tap("Expense", "2002", "2", "2", "0", "Ok", "Ok");
                app.Tap("Income", "2004", "1", "5", "0", "Ok", "Ok");

                Assert.Equal("-20", app.Get("BottomExpenseValue"));
                Assert.Equal("-20", app.Get("BottomSumValue"));

                // TapAt takes form coordinates as they are, while Tap scales them by ScaleKoeff.
                app.TapAt(120, 360);

                Assert.Equal(2004, app.Get("CurrentScreenAccountID"));
                Assert.Equal("50", app.Get("BottomIncomeValue"));
                Assert.Equal("50", app.Get("BottomSumValue"));
            }
        }
    }
}
