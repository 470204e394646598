/*
 * Tests how expense and income records are entered by tapping through the program, and what ends
 * up in the transactions table. Record reads the single category row and Balance reads an
 * account's balance row. Both go through app.Query on the running program's database. Each test
 * starts its own App in a using block, and the return-option theory first edits Options.xml
 * through Options.Set.
 */
using System;
using System.Data;
using Xunit;

namespace MobileEconomist.Tests
{
    public class RecordTests
    {
        /// <summary>
        /// Rows with ARTICLE '0' are the per-account balance rows, so the filter leaves only
        /// category records. The count check makes every test fail early if a tap sequence created
        /// no record or more than one.
        /// </summary>
        static DataRow Record(App app)
        {
            DataTable rows = app.Query("select * from transactions where ARTICLE<>'0'");
            Assert.Equal(1, rows.Rows.Count);
            return rows.Rows[0];
        }

        /// <summary>
        /// Takes the first balance row of the account; Rows[0] fails when the account has no
        /// balance row at all.
        /// </summary>
        static double Balance(App app, int account)
        {
            return Convert.ToDouble(app.Query("select VALUE from transactions where ARTICLE='0' and ACCOUNT=" + account).Rows[0][0]);
        }

        [Fact]
        public void AnExpenseIsRecordedInItsSubcategoryWithItsComment()
        {
            using (var app = new App())
            {
                // The digit taps 1, 2, '.', 5 give 12.5, which an expense stores as -12.5 in both
                // the record and the 2002 balance. The typed comment "tea" is expected back
                // capitalised as "Tea".
                app.Tap("Expense", "2002", "1", "1-2", "1", "2", ".", "5", "Ok").Type("tea").Tap("Ok");

                DataRow row = Record(app);
                Assert.Equal(-12.5, Convert.ToDouble(row["VALUE"]));
                Assert.Equal("1-2", row["ARTICLE"]);
                Assert.Equal(2002L, Convert.ToInt64(row["ACCOUNT"]));
                Assert.Equal("Tea", row["COMMENT"]);
                Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), row["DT"].ToString());
                Assert.Equal(-12.5, Balance(app, 2002));
                Assert.Equal("MainMenuScreen", app.ScreenName);
            }
        }

        [Fact]
        public void AnIncomeIsRecordedPositiveUnderARootCategory()
        {
            using (var app = new App())
            {
                // With no subcategory tapped after root category 1, the taps 1, 0, 0, 0 are the
                // amount and the record's article is 1-0.
                app.Tap("Income", "2004", "1", "1", "0", "0", "0", "Ok").Tap("Ok");

                DataRow row = Record(app);
                Assert.Equal(1000.0, Convert.ToDouble(row["VALUE"]));
                Assert.Equal("1-0", row["ARTICLE"]);
                Assert.Equal(1000.0, Balance(app, 2004));
            }
        }

        [Fact]
        public void CategoriesPastTheFirstPageAreReachedWithMore()
        {
            using (var app = new App())
            {
                // The taps after 7 are the amount, so the record holds 5 under article 7-0.
                app.Tap("Expense", "2002", "More", "7", "5", "Ok", "Ok");

                Assert.Equal("7-0", Record(app)["ARTICLE"]);
            }
        }

        [Fact]
        public void AnAmountTakesOneDotAndTwoDecimals()
        {
            using (var app = new App())
            {
                // Trace: 1, '.', 2 give "1.2"; the second '.' is ignored; 3 gives "1.23"; 9 is
                // refused as a third decimal; Backspace gives "1.2"; 4 gives "1.24".
                app.Tap("Expense", "2002", "2", "1", ".", "2", ".", "3", "9", "Backspace", "4");

                Assert.Equal("1.24", app.Screen.ScreenValue);
            }
        }

        [Theory]
        [InlineData("0", "MainMenuScreen")]
        [InlineData("1", "AccountsScreen0:0")]
        [InlineData("2", "ExpenseArticles0:0")]
        public void ARecordReturnsWhereTheReturnOptionSays(string option, string screen)
        {
            // The option is written into Options.xml before the program starts, so it is in force
            // from the first screen.
            using (var app = new App(dir => Options.Set(dir, "ReturnType", option)))
            {
                app.Tap("Expense", "2002", "2", "5", "Ok", "Ok");

                Assert.Equal(screen, app.ScreenName);
            }
        }
    }
}
