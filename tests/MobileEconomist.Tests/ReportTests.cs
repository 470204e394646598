/*
 * Tests the report screens by seeding the data folder's SQLite database with Add before the
 * program starts, then driving the screens with taps, long presses and reflected mouse events.
 * Results are read through app.Get on the program's fields. Rows and Table turn the report list
 * and the report table into strings, so each expected report is written as a plain array. Records
 * are dated relative to the shared Now, and where a month or year boundary matters the expectation
 * is chosen at run time. ReportOnCash starts on the reports menu with account 2002 chosen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MobileEconomist.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Read once for the class, so all records and expectations in a run use the same moment.
        /// </summary>
        static readonly DateTime Now = DateTime.Now;

        /// <summary>Puts a record into the data folder's database before the program starts.</summary>
        static void Add(string dir, int account, string article, double value, DateTime dt, int state = -1)
        {
            // The new ID is one above the current maximum, or 1 when the table is empty. The date
            // is stored as "yyyy-MM-dd HH:mm:ss" text, and STATE defaults to -1 unless a test
            // passes another value.
            using (var connection = new SQLiteConnection("Data Source=" + dir + "MobileEconomist.db"))
            {
                connection.Open();
                using (var command = new SQLiteCommand("insert into transactions(ID, ACCOUNT, ARTICLE, VALUE, DT, STATE) " +
                    "values((select ifnull(max(ID), 0) + 1 from transactions), @a, @r, @v, @d, @s)", connection))
                {
                    command.Parameters.AddWithValue("@a", account);
                    command.Parameters.AddWithValue("@r", article);
                    command.Parameters.AddWithValue("@v", value);
                    command.Parameters.AddWithValue("@d", dt.ToString("yyyy-MM-dd HH:mm:ss"));
                    command.Parameters.AddWithValue("@s", state);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The invariant culture makes decimal points parse the same on any system locale.
        /// </summary>
        static double Number(object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The rows of the category report as "name value".</summary>
        static List<string> Rows(App app)
        {
            var rows = new List<string>();
            // Each list item's public fields category_name and value are read by reflection,
            // giving rows such as "Home-Rent 500".
            foreach (object item in (IList)app.Get("ReportList"))
                rows.Add(item.GetType().GetField("category_name").GetValue(item) + " " + item.GetType().GetField("value").GetValue(item));
            return rows;
        }

        /// <summary>The rows of the comparison or composite report, with the named columns.</summary>
        static List<string> Table(App app, params string[] columns)
        {
            var rows = new List<string>();
            // A column with an empty value still adds its space, so an empty KIND shows as two
            // spaces, as in "Cash Debts  200".
            foreach (DataRow row in ((DataTable)app.Get("ReportTable")).Rows)
                rows.Add(string.Join(" ", Array.ConvertAll(columns, c => row[c].ToString())));
            return rows;
        }

        static App ReportOnCash(Action<string> records)
        {
            var app = new App(records);
            app.Tap("Reports", "Accounts", "2002", "Back");
            return app;
        }

        [Fact]
        public void ReportsCoverTheChosenAccountsOrTheAccountsOfTheChosenCurrency()
        {
            // With no account chosen, the Summary tap leaves the program on the reports menu.
            using (var app = new App(dir => { Add(dir, 2002, "0", 100, Now); Add(dir, 2004, "0", 30, Now); }))
            {
                app.Tap("Reports", "Summary");
                Assert.Equal("ReportsMainScreen", app.ScreenName);

                // Tapping 2002 twice removes it again, so only 2004 and its 30 count.
                app.Tap("Accounts", "2002", "2004", "2002", "Back", "Summary");
                Assert.Equal(30, Number(app.Screen.ScreenValue));

                // Choosing the USD currency gives 100, so only account 2002's balance is included.
                app.Tap("Back", "Currency", "USD", "Summary");
                Assert.Equal(100, Number(app.Screen.ScreenValue));

                // Choosing account 0 gives 100 + 30 = 130, both balances.
                app.Tap("Back", "Accounts", "0", "Summary");
                Assert.Equal(130, Number(app.Screen.ScreenValue));
            }
        }

        [Fact]
        public void TheSummaryShowsIncomesExpensesAndBalancesOfThisAndLastMonthAndYear()
        {
            // Starting from the first of this month at noon keeps the date inside last month
            // whatever today's day is.
            DateTime lastMonth = new DateTime(Now.Year, Now.Month, 1, 12, 0, 0).AddMonths(-1);
            using (var app = ReportOnCash(dir =>
            {
                Add(dir, 2002, "1-0", 1000, Now);
                Add(dir, 2002, "1-1", -40, Now);
                Add(dir, 2002, "1-2", -200, lastMonth);
                Add(dir, 2002, "3-1", -300, new DateTime(Now.Year - 1, 1, 15));
                Add(dir, 2004, "1-1", -7, Now);
                Add(dir, 2002, "0", 460, Now);
            }))
            {
                app.Tap("Summary");

                // In January, last month falls in the previous year, so the year balances shift.
                // Same year: this year is 1000 - 40 - 200 = 760 and last year is -300. Otherwise:
                // this year is 960 and last year is -300 - 200 = -500. The -7 on 2004 is outside
                // the chosen account, and the 460 balance row appears only as the screen value.
                bool sameYear = lastMonth.Year == Now.Year;
                Assert.Equal(1000, Number(app.Get("IncomeSum")));
                Assert.Equal(-40, Number(app.Get("ExpenseSum")));
                Assert.Equal(960, Number(app.Get("CurrentMonthBalance")));
                Assert.Equal(-200, Number(app.Get("LastMonthBalance")));
                Assert.Equal(sameYear ? 760 : 960, Number(app.Get("CurrentYearBalance")));
                Assert.Equal(sameYear ? -300 : -500, Number(app.Get("LastYearBalance")));
                Assert.Equal(460, Number(app.Screen.ScreenValue));
            }
        }

        [Fact]
        public void TheCategoryReportListsItsRecordsInViewsAndGroups()
        {
            using (var app = ReportOnCash(dir =>
            {
                Add(dir, 2002, "3-1", -500, Now);
                Add(dir, 2002, "1-1", -40, Now);
                Add(dir, 2002, "2-0", -20, Now);
                Add(dir, 2002, "1-2", -12.5, Now);
                Add(dir, 2004, "3-2", -60, Now);
                Add(dir, 2002, "1-0", 1000, Now);
                Add(dir, 2002, "3-1", 50, Now);
            }))
            {
                app.Tap("Expense", "ByCategory", "Show");

                // Only 2002's expenses are listed, largest first. The -60 on 2004 is left out, and
                // the positive 3-1 record goes to the income report. The sum is 500 + 40 + 20 +
                // 12.5 = 572.5.
                Assert.Equal(new[] { "Home-Rent 500", "Food-Groceries 40", "Transport 20", "Food-Cafe 12.5" }, Rows(app));
                Assert.Equal(572.5, app.Get("CurrentReportSum"));

                // Each View tap moves to the next view type in this order.
                foreach (string view in new[] { "ByPercent", "Pie", "Hystogramm", "General" })
                {
                    app.Tap("View");
                    Assert.Equal(view, app.Get("reportType").ToString());
                }
                // A long press groups subcategories under their root, so Food becomes 40 + 12.5 =
                // 52.5. A second long press ungroups back to the four rows.
                app.LongPress("View");
                Assert.Equal(new[] { "Home 500", "Food 52.5", "Transport 20" }, Rows(app));
                app.LongPress("View");
                Assert.Equal(4, Rows(app).Count);

                // The income report holds the 1000 salary and the positive 50 under Gifts-Family.
                app.Tap("Back", "Back", "Back", "Income", "ByCategory", "Show");
                Assert.Equal(new[] { "Salary 1000", "Gifts-Family 50" }, Rows(app));
            }
        }

        [Fact]
        public void TheListPagesByEightAndTheChartKeepsWithinTheItemsWhenGrouped()
        {
            // Nine articles, so the list has a second page of one row. When grouped, 1-1 and 1-2
            // merge, as do 3-1 and 3-2, leaving seven rows.
            string[] articles = { "1-1", "1-2", "2-0", "3-1", "3-2", "4-0", "5-0", "6-0", "7-0" };
            using (var app = ReportOnCash(dir =>
            {
                for (int i = 0; i < articles.Length; i++)
                    Add(dir, 2002, articles[i], -(i + 1), Now);
            }))
            {
                // Paging forward from 8 stays at 8, because no row exists at 16.
                app.Tap("Expense", "ByCategory", "Show", "8");
                Assert.Equal(8, app.Get("CurrentReportIndex"));
                app.Tap("8");
                Assert.Equal(8, app.Get("CurrentReportIndex"));
                app.Tap("-8");
                Assert.Equal(0, app.Get("CurrentReportIndex"));

                // From the list, two View taps reach the chart. There a -8 from index 0 is
                // expected to land on 8.
                app.Tap("View", "View", "-8");
                Assert.Equal(8, app.Get("CurrentChartIndex"));
                // Grouping leaves seven items and resets the chart index to 0.
                app.LongPress("View");
                Assert.Equal(7, Rows(app).Count);
                Assert.Equal(0, app.Get("CurrentChartIndex"));

                // For one second of pumped messages after the long press, the chart index must
                // stay within the seven grouped items, 0 to 6.
                app.LongPress("-8");
                DateTime end = DateTime.Now.AddSeconds(1);
                app.Pump(() =>
                {
                    Assert.InRange((int)app.Get("CurrentChartIndex"), 0, 6);
                    return DateTime.Now > end;
                });
            }
        }

        [Fact]
        public void APeriodIsAShortcutOrAYearWithAMonth()
        {
            // The first record is dated now and the second falls in a later year, so each period
            // picks out 40, 25 or 65.
            var nextYear = new DateTime(Now.Year + 1, 3, 10);
            using (var app = ReportOnCash(dir => { Add(dir, 2002, "1-1", -40, Now); Add(dir, 2002, "1-1", -25, nextYear); }))
            {
                app.Tap("Expense", "ByCategory", "Show");
                Assert.Equal(40.0, app.Get("CurrentReportSum"));

                // After the year and month choices the program stays on the setup screen until
                // Show, and the report then covers only next year's 25.
                app.Tap("Back", "Year", "1", "Month", "0");
                Assert.Equal("Report1ExpenseSetupScreen", app.ScreenName);
                app.Tap("Show");
                Assert.Equal(25.0, app.Get("CurrentReportSum"));

                app.Tap("Back", "Year", "Month", "3", "Show");
                Assert.Equal(25.0, app.Get("CurrentReportSum"));

                // AllPeriod covers both records, 40 + 25 = 65. CurrentMonth goes back to the 40
                // alone.
                app.Tap("Back", "Period", "Quick", "AllPeriod");
                Assert.Equal("Report1ExpenseSetupScreen", app.ScreenName);
                app.Tap("Show");
                Assert.Equal(65.0, app.Get("CurrentReportSum"));

                app.Tap("Back", "Period", "Quick", "CurrentMonth", "Show");
                Assert.Equal(40.0, app.Get("CurrentReportSum"));
            }
        }

        [Fact]
        public void APeriodIsSetWithTheDatePickers()
        {
            var nextYear = new DateTime(Now.Year + 1, 3, 10);
            using (var app = ReportOnCash(dir => { Add(dir, 2002, "1-1", -40, Now); Add(dir, 2002, "1-1", -25, nextYear); }))
            {
                // The first date is set to the 2nd of February next year. The second date is set
                // to March next year, with its day one less than the number of days in the current
                // month, at 23:59:59. The March 10 record falls between them.
                app.Tap("Expense", "ByCategory", "Period", "Date1", "1", "Ok", "2", "1", "Ok");
                app.Tap("Date2", "1", "Ok", "3", "-1", "Ok");
                Assert.Equal("Report1ExpensePeriodScreen", app.ScreenName);
                Assert.Equal(new DateTime(Now.Year + 1, 2, 2), app.Get("ReportDate1"));
                Assert.Equal(new DateTime(Now.Year + 1, 3, DateTime.DaysInMonth(Now.Year, Now.Month) - 1, 23, 59, 59), app.Get("ReportDate2"));

                app.Tap("Back", "Show");
                Assert.Equal(25.0, app.Get("CurrentReportSum"));
            }
        }

        [Fact]
        public void TheComparisonSumsACategoryByMonthOrByYear()
        {
            // The five records spread category 1 over this month, next month and next year. The
            // 3-1 expense and the income stay out of the comparison.
            DateTime nextMonth = Now.AddMonths(1), nextYear = Now.AddYears(1);
            using (var app = ReportOnCash(dir =>
            {
                Add(dir, 2002, "1-1", -40, Now);
                Add(dir, 2002, "1-2", -30, nextMonth);
                Add(dir, 2002, "1-1", -25, nextYear);
                Add(dir, 2002, "3-1", -500, nextYear);
                Add(dir, 2002, "1-0", 1000, Now);
            }))
            {
                // Taps 1 and 1 choose category 1, whose subcategories 1-1 and 1-2 both count.
                app.Tap("Expense", "Comparison", "Category", "1", "1", "Show");

                Func<DateTime, string> month = d => d.Year + " " + MainForm.GetWord("_Month" + d.Month);
                // Months are listed newest first, each named through the program's own _Month
                // words.
                Assert.Equal(new[] { month(nextYear) + " 25", month(nextMonth) + " 30", month(Now) + " 40" }, Table(app, "MONTH", "VALUE"));

                app.Tap("View");
                // By year, next month's 30 joins this year (40 + 30 = 70) when it is in the same
                // year. Otherwise it joins next year's 25 (25 + 30 = 55).
                Assert.Equal(nextMonth.Year == Now.Year
                    ? new[] { nextYear.Year + " 25", Now.Year + " 70" }
                    : new[] { nextYear.Year + " 55", Now.Year + " 40" }, Table(app, "MONTH", "VALUE"));
            }
        }

        static void Mouse(App app, string handler, int y)
        {
            // Calls the private mouse handler directly, with a left button at x 120 and the given
            // y.
            typeof(MainForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(app.Form, new object[] { app.Form, new MouseEventArgs(MouseButtons.Left, 1, 120, y, 0) });
        }

        static void Drag(App app, int from, int to)
        {
            Mouse(app, "MenuForm_MouseDown", from);
            // Moves in steps of 10 toward the end point, so from and to must differ by a multiple
            // of 10 for y to reach to.
            for (int y = from; y != to; y += Math.Sign(to - from) * 10)
                Mouse(app, "MenuForm_MouseMove", y);
            Mouse(app, "MenuForm_MouseUp", to);
            app.Pump(() => true);
        }

        [Fact]
        public void TheCompositeReportListsEachAccountAndScrollsByDragging()
        {
            using (var app = new App(dir =>
            {
                // Adds four USD accounts, 2006 to 2012, to the account file, each with a balance
                // of its ID minus 2000, so Box2012 has 12. The Replace only takes effect when the
                // file contains that exact closing text.
                string file = dir + "languages/en/en_accounts.xml";
                string more = "";
                for (int id = 2006; id <= 2012; id += 2)
                {
                    more += "<Item ID=\"" + id + "\" Text=\"Box" + id + "\" Image=\"user\\Account.png\" Tag=\"USD\" MaxID=\"0\" Deleted=\"false\"><Items /></Item>";
                    Add(dir, id, "0", id - 2000, Now);
                }
                File.WriteAllText(file, File.ReadAllText(file).Replace("  </Items>\n</Item>", more + "</Items></Item>"));
                // Category-less records on 2002 with STATE 0 are expected as the cash Debts and
                // Deposits rows. The STATE 1 record does not appear among the four cash rows.
                Add(dir, 2002, "1", -100, Now, 0);
                Add(dir, 2002, "2", 200, Now, 0);
                Add(dir, 2002, "3", -50, Now, 0);
                Add(dir, 2002, "1", -70, Now, 1);
                Add(dir, 2002, "0", 40, Now);
            }))
            {
                app.Tap("Reports", "Composite");

                // Eight rows in all: four for cash and one per added account, so the table is
                // taller than the screen and can scroll.
                List<string> rows = Table(app, "ACCOUNT_NAME", "TYPE", "KIND", "VALUE");
                Assert.Equal(8, rows.Count);
                // The order of the cash rows is not fixed, so they are sorted ordinally before
                // comparing.
                List<string> cash = rows.GetRange(0, 4);
                cash.Sort(StringComparer.Ordinal);
                Assert.Equal(new[] { "Cash Debts  200", "Cash Debts - 50", "Cash Deposits  100", "Cash Sum  40" }, cash);
                Assert.Equal("Box2012 Sum  12", rows[7]);

                // Dragging upward is expected to raise ScrollOffset above 0, and dragging back to
                // lower it again.
                Drag(app, 200, 60);
                int scrolled = (int)app.Get("ScrollOffset");
                Assert.True(scrolled > 0, "no scroll");
                Drag(app, 60, 200);
                Assert.True((int)app.Get("ScrollOffset") < scrolled, "no scroll back");
            }
        }

        [Fact]
        public void TheReportsAreLockedOnceTheTrialIsOver()
        {
            // A category record dated 20 days ago is expected to end the trial.
            using (var app = ReportOnCash(dir => Add(dir, 2002, "1-1", -40, Now.AddDays(-20))))
            {
                Assert.True(app.Button("Composite").Locked);
                app.Tap("Expense", "ByCategory", "Show");
                Assert.Equal("MiscScreen", app.ScreenName);
            }
        }
    }
}
