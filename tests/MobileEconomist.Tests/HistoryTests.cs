/*
 * Checks the history screens: per-account lists of expenses, income, deposits, debts and
 * transfers, their period and category filters, comment search, and edits or deletions that must
 * also adjust the balance rows. Records() seeds one fixed database with balance rows and one
 * record of each kind, and Add writes records in the program's format. The tests tap through
 * screens, then compare the shown HistoryTable with the transactions table. TapRow picks rows on
 * screen by index, and Amount types amounts on the digit screens. Balance rows are those with
 * ARTICLE '0'. Their seeded values of 1000 and 500 ignore the records, so each edit is checked as
 * a change from them.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Xunit;

namespace MobileEconomist.Tests
{
    public class HistoryTests
    {
        /// <summary>
        /// Captured once, so that every record and expected date in a run agree on one day.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        /// <summary>A record as the program writes it; days counts back from today.</summary>
        static void Add(App app, int id, int account, string article, double value, int days, string comment,
            int state = -1, int trType = 0, string rate = "1")
        {
            // Invariant culture gives a dot in -12.5. The minute of the time is the id, so id 3 is
            // stored at 10:03:00 and records of one day sort by id; that is why id 9 lists before
            // id 3 among today's records.
            app.Execute(string.Format(CultureInfo.InvariantCulture,
                "insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT, STATE, TR_TYPE, COMMENT, RATE) values " +
                "({0}, {1}, '{2}', {3}, '{4:yyyy-MM-dd} 10:{0:00}:00', {5}, {6}, '{7}', '{8}')",
                id, account, article, value, Today.AddDays(-days), state, trType, comment, rate));
        }

        /// <summary>Both accounts with their balances and a record of every kind.</summary>
        static App Records()
        {
            var app = new App();
            // These two ARTICLE '0' rows are the balances of 2002 (1000) and 2004 (500), dated far
            // back.
            app.Execute("insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (1, 2002, '0', 1000, '2000-01-01 00:00:00')");
            app.Execute("insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (2, 2004, '0', 500, '2000-01-01 00:00:00')");
            // Expenses 3 to 8 on 2002 each go back one more day, giving a full first page of five
            // plus one on the next.
            Add(app, 3, 2002, "1-2", -4, 0, "Tea");
            Add(app, 4, 2002, "3-1", -300, 1, "Rent");
            Add(app, 5, 2002, "2-0", -20, 2, "");
            Add(app, 6, 2002, "1-1", -12.5, 3, "Bread");
            Add(app, 7, 2002, "4-0", -7, 4, "Pills");
            Add(app, 8, 2002, "1-1", -3, 5, "Eggs");
            Add(app, 9, 2004, "1-2", -6, 0, "Cake");
            Add(app, 10, 2002, "1-0", 900, 6, "Salary");
            // Records 11 and 12 are an open (STATE 0) deposit and debt of kinds 1 and 2 with
            // negative values. Record 13 is a kind 3 debt with a positive value and STATE 1, the
            // value a close sets.
            Add(app, 11, 2002, "1", -100, 7, "Savings", 0);
            Add(app, 12, 2002, "2", -50, 8, "Lent to Sam", 0);
            Add(app, 13, 2002, "3", 30, 9, "Borrowed", 1);
            // A transfer of 300 from 2002 to 2004 at rate 1.5, type 10. The target's share is the
            // amount divided by the rate, 300 / 1.5 = 200, as the transfer tests assert.
            Add(app, 14, 2002, "2004", -300, 10, "To card", -1, 10, "1.5");
            return app;
        }

        static DataTable Rows(App app)
        {
            return (DataTable)app.Get("HistoryTable");
        }

        static long[] Ids(App app)
        {
            // Returns IDs in list order, so the assertions check both membership and order.
            return Rows(app).Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["ID"])).ToArray();
        }

        /// <summary>A tap on row j of the list.</summary>
        static void TapRow(App app, int j)
        {
            // Uses the same row geometry as the restore list; row 0 is tapped at y = 55.
            app.TapAt(120, 38 + j * 35 + 17);
        }

        static double Value(App app, string where)
        {
            return Convert.ToDouble(app.Query("select VALUE from transactions where " + where).Rows[0][0]);
        }

        /// <summary>Clears the amount on a digit screen and types a new one.</summary>
        static void Amount(App app, string amount)
        {
            // Backspaces until the screen shows 0 or nothing, so the typed digits replace the old
            // amount instead of extending it.
            while (app.Screen.ScreenValue != "0" && app.Screen.ScreenValue != "")
                app.Tap("Backspace");
            foreach (char c in amount)
                app.Tap(c.ToString());
        }

        [Fact]
        public void TheExpensesOfAnAccountAreListedFiveAPageNewestFirst()
        {
            using (var app = Records())
            {
                app.Tap("History", "2002", "Expense", "Ok");

                Assert.Equal("ExpenseHistoryScreen", app.ScreenName);
                // Newest first: ids 3 to 7 are 0 to 4 days back, and id 8 is on the next page.
                Assert.Equal(new long[] { 3, 4, 5, 6, 7 }, Ids(app));
                DataRow first = Rows(app).Rows[0];
                Assert.Equal("Food-Cafe", first["ARTICLE_NAME"]);
                // The list shows the amount without its sign, while -4 is stored.
                Assert.Equal(4.0, Convert.ToDouble(first["VALUE"]));
                Assert.Equal("Tea", first["COMMENT"]);
                Assert.Equal(Today.ToString("yyyy-MM-dd") + " 10:03:00", first["DT"]);

                app.Tap("5");
                Assert.Equal(new long[] { 8 }, Ids(app));
                // With no later page, another 5 keeps the last page.
                app.Tap("5");
                Assert.Equal(new long[] { 8 }, Ids(app));
                app.Tap("-5");
                Assert.Equal(new long[] { 3, 4, 5, 6, 7 }, Ids(app));
            }
        }

        [Fact]
        public void APeriodShortcutOrTheStartDatePickersLimitTheList()
        {
            using (var app = Records())
            {
                app.Tap("History", "2002", "Expense", "Period", "Quick", "Today");
                Assert.Equal("ExpenseHistorySetupScreen", app.ScreenName);
                app.Tap("Ok");
                // The Today shortcut leaves only record 3.
                Assert.Equal(new long[] { 3 }, Ids(app));

                // The start date two days back: year, month, then the day counted from today's.
                DateTime start = Today.AddDays(-2);
                app.Tap("Back", "Period", "StartDate");
                // The year picker starts at this year and needs one -1 per year back; this happens
                // only when two days back falls in the previous year.
                for (int y = Today.Year; y > start.Year; y--)
                    app.Tap("-1");
                app.Tap("Ok", start.Month.ToString());
                // The day picker starts at today's day, clamped to the month's length. If today is
                // the 15th, the start is 13 - 15 = -2, so two taps of -1. If today is the 1st
                // after a 30-day month, the start day is 29, giving 29 - 1 = 28 taps of 1.
                int steps = start.Day - Math.Min(Today.Day, DateTime.DaysInMonth(start.Year, start.Month));
                for (int i = 0; i < Math.Abs(steps); i++)
                    app.Tap(steps < 0 ? "-1" : "1");
                app.Tap("Ok");
                Assert.Equal("HistoryExpensePeriodScreen", app.ScreenName);
                app.Tap("Back", "Ok");
                // Records 0 to 2 days back: 3, 4 and 5.
                Assert.Equal(new long[] { 3, 4, 5 }, Ids(app));

                app.Tap("Back", "Period", "Quick", "AllPeriod", "Ok");
                // The AllPeriod shortcut gives all six of 2002's expenses, 3 to 8.
                Assert.Equal(6, app.Get("CurrentHistorySize"));
            }
        }

        [Fact]
        public void AChosenCategoryLimitsTheList()
        {
            using (var app = Records())
            {
                app.Tap("History", "2002", "Expense", "Category", "1", "1-1");
                Assert.Equal("ExpenseHistorySetupScreen", app.ScreenName);
                app.Tap("Ok");

                // Only the two 1-1 records, 6 and 8.
                Assert.Equal(new long[] { 6, 8 }, Ids(app));
            }
        }

        /// <summary>
        /// Debts lists both kinds 2 and 3. The All button on 2002 gives the newest five, all of
        /// them expenses. Across all accounts the expense list puts 9 from 2004 first, since it
        /// shares today with 3 but has the later minute.
        /// </summary>
        [Theory]
        [InlineData("2002", new[] { "Income", "Ok" }, new long[] { 10 })]
        [InlineData("2002", new[] { "Deposite" }, new long[] { 11 })]
        [InlineData("2002", new[] { "Debts" }, new long[] { 12, 13 })]
        [InlineData("2002", new[] { "Transfers" }, new long[] { 14 })]
        [InlineData("2002", new[] { "All" }, new long[] { 3, 4, 5, 6, 7 })]
        [InlineData("All", new[] { "Expense", "Ok" }, new long[] { 9, 3, 4, 5, 6 })]
        public void EachListShowsItsKindOfRecords(string account, string[] taps, long[] ids)
        {
            using (var app = Records())
            {
                app.Tap("History", account).Tap(taps);

                Assert.Equal(ids, Ids(app));
            }
        }

        [Fact]
        public void AnExpenseIsEditedFieldByFieldAndTheListShowsIt()
        {
            using (var app = Records())
            {
                app.Tap("History", "2002", "Expense", "Ok");
                TapRow(app, 0);
                Assert.Equal("ExpenseHistoryEditScreen", app.ScreenName);
                app.Tap("Amount");
                Amount(app, "6");
                app.Tap("Ok");
                Assert.Equal("ExpenseHistoryScreen", app.ScreenName);
                Assert.Equal(6.0, Convert.ToDouble(Rows(app).Rows[0]["VALUE"]));
                Assert.Equal(-6.0, Value(app, "ID=3"));
                // Changing -4 to -6 takes 2 more from the balance: 1000 - 2 = 998.
                Assert.Equal(998.0, Value(app, "ACCOUNT=2002 and ARTICLE='0'"));

                TapRow(app, 0);
                // Choosing 3 and then 3-2 saves the category at once; no Ok is tapped.
                app.Tap("Category", "3", "3-2");
                Assert.Equal("3-2", app.Query("select ARTICLE from transactions where ID=3").Rows[0][0]);
                Assert.Equal("Home-Utilities", Rows(app).Rows[0]["ARTICLE_NAME"]);

                TapRow(app, 0);
                // Three backspaces clear Tea before milk is typed.
                app.Tap("Comment", "Backspace", "Backspace", "Backspace").Type("milk").Tap("Ok");
                Assert.Equal("milk", app.Query("select COMMENT from transactions where ID=3").Rows[0][0]);

                TapRow(app, 0);
                app.Tap("Date", "1", "-1", "100", "Ok");
                // The expected day is yesterday, except that the month round trip clamps
                // end-of-month days. On the 31st of a month that follows a 30-day month it gives
                // the 29th.
                DateTime day = Today.AddMonths(-1).AddMonths(1).AddDays(-1);
                Assert.Equal(day.ToString("yyyy-MM-dd") + " 10:03:00", app.Query("select DT from transactions where ID=3").Rows[0][0]);

                // The new date can move record 3 in the list, so its row is looked up again.
                TapRow(app, Array.IndexOf(Ids(app), 3L));
                app.Tap("Time", "1", "-100", "-100", "Ok");
                // The time taps move 10:03 to 09:05 and leave the date unchanged.
                Assert.Equal(day.ToString("yyyy-MM-dd") + " 09:05:00", app.Query("select DT from transactions where ID=3").Rows[0][0]);
            }
        }

        /// <summary>
        /// Income going from 900 to 950 adds 50 to the balance (1050). The deposit going from -100
        /// to -120 and the debt from -50 to -70 each take 20 more from it (980), although they are
        /// typed as positive amounts.
        /// </summary>
        [Theory]
        [InlineData(new[] { "Income", "Ok" }, 10, "950", 950, 1050)]
        [InlineData(new[] { "Deposite" }, 11, "120", -120, 980)]
        [InlineData(new[] { "Debts" }, 12, "70", -70, 980)]
        public void AnEditedAmountKeepsTheSignOfItsKindAndMovesTheBalance(string[] list, int id, string amount, double stored, double balance)
        {
            using (var app = Records())
            {
                app.Tap("History", "2002").Tap(list);
                // Row 0 is the newest record of the list; among the debts that is 12, a day later
                // than 13.
                TapRow(app, 0);
                app.Tap("Amount");
                Amount(app, amount);
                app.Tap("Ok");

                Assert.Equal(stored, Value(app, "ID=" + id));
                Assert.Equal(balance, Value(app, "ACCOUNT=2002 and ARTICLE='0'"));
            }
        }

        [Fact]
        public void ATransfersRateAndAmountChangeItsRecordAndBothBalances()
        {
            using (var app = Records())
            {
                app.Tap("History", "2002", "Transfers");
                TapRow(app, 0);
                Assert.Equal("TransfersHistoryEditScreen", app.ScreenName);
                app.Tap("Rate");
                Amount(app, "2");
                app.Tap("Ok");
                Assert.Equal("TransfersHistoryScreen", app.ScreenName);
                // The rate is stored as text.
                Assert.Equal("2", app.Query("select RATE from transactions where ID=14").Rows[0][0]);
                Assert.Equal(1000.0, Value(app, "ACCOUNT=2002 and ARTICLE='0'"));
                // At rate 2 the target's share of 300 falls from 200 to 150, so 2004 drops to 450
                // while 2002 stays at 1000.
                Assert.Equal(450.0, Value(app, "ACCOUNT=2004 and ARTICLE='0'"));

                TapRow(app, 0);
                app.Tap("Amount");
                Amount(app, "400");
                app.Tap("Ok");
                Assert.Equal(-400.0, Value(app, "ID=14"));
                // At rate 2, an amount of 400 takes 100 more from 2002 (900), and 2004's share
                // becomes 200, which is 50 more than 150 (500).
                Assert.Equal(900.0, Value(app, "ACCOUNT=2002 and ARTICLE='0'"));
                Assert.Equal(500.0, Value(app, "ACCOUNT=2004 and ARTICLE='0'"));
            }
        }

        [Fact]
        public void ADeletedExpenseLeavesTheListAndReturnsToTheBalance()
        {
            using (var app = Records())
            {
                app.Tap("History", "2002", "Expense", "Ok");
                TapRow(app, 0);
                app.Tap("Delete");

                Assert.Equal("ExpenseHistoryScreen", app.ScreenName);
                // The remaining records move up, and 8 now fits on the first page.
                Assert.Equal(new long[] { 4, 5, 6, 7, 8 }, Ids(app));
                Assert.Equal(0, app.Query("select * from transactions where ID=3").Rows.Count);
                // The 4 of the deleted expense goes back to the balance: 1004.
                Assert.Equal(1004.0, Value(app, "ACCOUNT=2002 and ARTICLE='0'"));
            }
        }

        [Fact]
        public void AClosedDepositReturnsToTheBalanceOnceAndIsDeletedWithoutIt()
        {
            using (var app = Records())
            {
                app.Tap("History", "2002", "Deposite");
                TapRow(app, 0);
                app.Tap("Close");
                Assert.Equal("DepositeHistoryScreen", app.ScreenName);
                Assert.Equal(1L, Convert.ToInt64(Rows(app).Rows[0]["STATE"]));
                Assert.Equal(1L, Convert.ToInt64(app.Query("select STATE from transactions where ID=11").Rows[0][0]));
                // Closing sets STATE to 1 in both the shown row and the table, and returns the 100
                // to the balance.
                Assert.Equal(1100.0, Value(app, "ACCOUNT=2002 and ARTICLE='0'"));

                TapRow(app, 0);
                app.Tap("Close");
                // A second close on the closed deposit leaves the balance at 1100.
                Assert.Equal(1100.0, Value(app, "ACCOUNT=2002 and ARTICLE='0'"));

                TapRow(app, 0);
                app.Tap("Delete");
                Assert.Empty(Ids(app));
                // Deleting the closed deposit leaves the balance alone, since its amount has
                // already come back.
                Assert.Equal(1100.0, Value(app, "ACCOUNT=2002 and ARTICLE='0'"));
            }
        }

        [Fact]
        public void ADeletedTransferGoesBackToBothAccounts()
        {
            using (var app = Records())
            {
                app.Tap("History", "2002", "Transfers");
                TapRow(app, 0);
                app.Tap("Delete");

                Assert.Empty(Ids(app));
                // 2002 gets its 300 back (1300), and 2004 loses the 200 it received at rate 1.5
                // (300).
                Assert.Equal(1300.0, Value(app, "ACCOUNT=2002 and ARTICLE='0'"));
                Assert.Equal(300.0, Value(app, "ACCOUNT=2004 and ARTICLE='0'"));
            }
        }

        [Fact]
        public void ARecordMovedToACategoryWithoutSubcategoriesIsFoundUnderIt()
        {
            using (var app = Records())
            {
                app.Tap("History", "2002", "Expense", "Ok");
                TapRow(app, 0);
                // A single tap on 2 saves article 2-0, with no subcategory step.
                app.Tap("Category", "2");
                Assert.Equal("2-0", app.Query("select ARTICLE from transactions where ID=3").Rows[0][0]);

                app.Tap("Back", "Category", "2", "Ok");
                // Filtering by category 2 finds record 3 along with 5, the original 2-0 record.
                Assert.Equal(new long[] { 3, 5 }, Ids(app));
            }
        }

        [Fact]
        public void SearchFindsTheCommentsHoldingTheTextAndEachRowOpensTheEditorOfItsKind()
        {
            using (var app = Records())
            {
                app.Tap("History", "2002", "Find").Type("a").Tap("Ok");

                Assert.Equal("FindHistoryScreen", app.ScreenName);
                // These are the comments holding a: Tea, Bread, Salary, Savings, Lent to Sam and
                // To card. Rent, Pills, Eggs, Borrowed and the empty comment do not hold it, and
                // Cake is on 2004.
                Assert.Equal(new long[] { 3, 6, 10, 11, 12 }, Ids(app));
                // Rows 0, 2, 3 and 4 are records 3, 10, 11 and 12; row 1 is another expense and is
                // skipped.
                foreach (var row in new[] { Tuple.Create(0, "Expense"), Tuple.Create(2, "Income"), Tuple.Create(3, "Deposite"), Tuple.Create(4, "Debts") })
                {
                    TapRow(app, row.Item1);
                    Assert.Equal(row.Item2 + "HistoryEditScreen", app.ScreenName);
                    app.Tap("Back");
                }
                // The sixth match, the transfer, is on the second page.
                app.Tap("5");
                Assert.Equal(new long[] { 14 }, Ids(app));
                TapRow(app, 0);
                Assert.Equal("TransfersHistoryEditScreen", app.ScreenName);

                app.Tap("Back", "Back");
                Assert.Equal("EnterFindStirngScreen", app.ScreenName);
                // Backing out twice returns to the search text, which now reads A in capitals.
                Assert.Equal("A", app.Screen.ScreenValue);
            }
        }
    }
}
