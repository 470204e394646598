/*
 * Checks the operations an account offers: transferring to another account at a rate, deposits and
 * debts, clearing an account, setting its balance, and the trial lock. Each test starts a fresh
 * App, taps through the operation screens, then reads the transactions table. The ARTICLE '0' row
 * of an account holds its balance, and Balance reads it.
 */
using System;
using System.Data;
using Xunit;

namespace MobileEconomist.Tests
{
    public class OperationsTests
    {
        static double Balance(App app, int account)
        {
            // Reads the first balance row of the account; indexing Rows[0] throws if the account
            // has none.
            return Convert.ToDouble(app.Query("select VALUE from transactions where ARTICLE='0' and ACCOUNT=" + account).Rows[0][0]);
        }

        [Fact]
        public void ATransferDebitsTheSourceAndCreditsTheTargetAtTheRate()
        {
            using (var app = new App())
            {
                // The rate is typed as 2, dot, 5, giving 2.5.
                app.Tap("Operations", "2002", "Transfer", "Account", "2004", "Rate", "2", ".", "5", "Ok");
                Assert.Equal("TransferScreen", app.ScreenName);
                Assert.Equal("2004", app.Get("TransferAccountID"));

                // Ok on the transfer screen opens the amount, where 10 is typed, followed by the
                // comment r.
                app.Tap("Ok", "1", "0", "Ok").Type("r").Tap("Ok");

                DataTable rows = app.Query("select * from transactions where TR_TYPE=10");
                Assert.Equal(1, rows.Rows.Count);
                DataRow row = rows.Rows[0];
                Assert.Equal(2002L, Convert.ToInt64(row["ACCOUNT"]));
                Assert.Equal("2004", row["ARTICLE"].ToString());
                Assert.Equal(-10.0, Convert.ToDouble(row["VALUE"]));
                // The rate is stored as the text 2.5, and the comment is stored in capitals.
                Assert.Equal("2.5", row["RATE"]);
                Assert.Equal("R", row["COMMENT"]);
                Assert.Equal(-10.0, Balance(app, 2002));
                // The target gets the amount divided by the rate, 10 / 2.5 = 4, while the source
                // loses the full 10.
                Assert.Equal(4.0, Balance(app, 2004));
                Assert.Equal("OperationsScreen", app.ScreenName);
            }
        }

        [Fact]
        public void TheAmountOpensOnlyOnceATargetIsChosenAndTheRateTakesTenDecimals()
        {
            using (var app = new App())
            {
                // With no target account chosen, Ok leaves the transfer screen open.
                app.Tap("Operations", "2002", "Transfer", "Ok");
                Assert.Equal("TransferScreen", app.ScreenName);

                app.Tap("Rate", "1", ".", "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "1");
                // Eleven digits were typed after the dot, and the last one is dropped at ten.
                Assert.Equal("1.1234567890", app.Screen.ScreenValue);
            }
        }

        [Theory]
        [InlineData("1", -50.0)]
        [InlineData("2", -50.0)]
        [InlineData("3", 50.0)]
        public void ADepositOrDebtIsAnOpenRecordWithTheSignOfItsKind(string kind, double value)
        {
            using (var app = new App())
            {
                // Kinds 1 and 2 store -50 and kind 3 stores +50. The record is open (STATE 0), and
                // on a fresh account the balance equals the value.
                app.Tap("Operations", "2004", "Deposite", kind, "5", "0", "Ok").Type("b").Tap("Ok");

                DataTable rows = app.Query("select * from transactions where ARTICLE<>'0'");
                Assert.Equal(1, rows.Rows.Count);
                Assert.Equal(kind, rows.Rows[0]["ARTICLE"]);
                Assert.Equal(value, Convert.ToDouble(rows.Rows[0]["VALUE"]));
                Assert.Equal(0L, Convert.ToInt64(rows.Rows[0]["STATE"]));
                Assert.Equal("B", rows.Rows[0]["COMMENT"]);
                Assert.Equal(value, Balance(app, 2004));
                Assert.Equal("OperationsScreen", app.ScreenName);
            }
        }

        /// <summary>Account 2002 holds a balance of -30 from one expense; 2004 has no records.</summary>
        static void OneExpense(App app)
        {
            app.Execute("insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (1, 2002, '0', -30, datetime('now', 'localtime'))");
            app.Execute("insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (2, 2002, '1-1', -30, datetime('now', 'localtime'))");
        }

        [Fact]
        public void ClearingAnAccountDropsItsRecordsAndSetsItsBalance()
        {
            using (var app = new App())
            {
                OneExpense(app);

                app.Tap("Operations", "2002", "Empty", "Ok", "7", "5", "Ok");

                // Both 2002 rows are replaced by a single balance row of 75.
                Assert.Equal(1, app.Query("select * from transactions").Rows.Count);
                Assert.Equal(75.0, Balance(app, 2002));
                Assert.Equal("OperationsScreen", app.ScreenName);
            }
        }

        [Fact]
        public void ClearingAnAccountWithoutRecordsGivesItItsBalance()
        {
            using (var app = new App())
            {
                OneExpense(app);

                app.Tap("Operations", "2004", "Empty", "Ok", "7", "5", "Ok");

                Assert.Equal(75.0, Balance(app, 2004));
                Assert.Equal(-30.0, Balance(app, 2002));
                // 2002's two rows stay, and 2004 gains its balance row, making three rows.
                Assert.Equal(3, app.Query("select * from transactions").Rows.Count);
            }
        }

        [Fact]
        public void TheBalanceButtonSetsTheBalanceAndKeepsTheRecords()
        {
            using (var app = new App())
            {
                OneExpense(app);

                // The balance entered is 250; unlike the other operations, this one ends on the
                // main menu.
                app.Tap("Operations", "2002", "0", "2", "5", "0", "Ok", "Ok");

                Assert.Equal(250.0, Balance(app, 2002));
                // Both rows stay, and only the balance value changes from -30.
                Assert.Equal(2, app.Query("select * from transactions").Rows.Count);
                Assert.Equal("MainMenuScreen", app.ScreenName);
            }
        }

        [Fact]
        public void OnceTheTrialIsOverTransfersAndDepositsOnlyWarn()
        {
            using (var app = new App())
            {
                // A record 15 days back is enough here for the deposit button to be locked and for
                // a transfer to open only the message screen.
                app.Execute("insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (1, 2002, '1-1', -30, datetime('now', '-15 days'))");

                app.Tap("Operations", "2002");
                Assert.True(app.Button("Deposite").Locked);

                app.Tap("Transfer");
                Assert.Equal("MiscScreen", app.ScreenName);
            }
        }
    }
}
