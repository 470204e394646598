/*
 * Each test drives the program through App taps and then checks what it saved to disk: the
 * accounts in en_accounts.xml, an option in Options.xml and rows of the transactions table, along
 * with the screen it settles on. The helpers reload the files on every call, so they see only what
 * the program has written. Each App starts on a fresh copy of the data folder, which holds the
 * accounts 2002 Cash USD and 2004 Card EUR, as the asserts show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Xunit;

namespace MobileEconomist.Tests
{
    public class AccountTests
    {
        /// <summary>The accounts of en_accounts.xml in order, as "ID Text Tag".</summary>
        static List<string> Accounts(App app)
        {
            var doc = new XmlDocument();
            doc.Load(app.Dir + "languages/en/en_accounts.xml");
            var list = new List<string>();
            // The path "/Item/Items/Item" takes only the top-level items, in document order, so
            // the list follows the order in which the program saved the accounts.
            foreach (XmlElement e in doc.SelectNodes("/Item/Items/Item"))
                list.Add(e.GetAttribute("ID") + " " + e.GetAttribute("Text") + " " + e.GetAttribute("Tag"));
            return list;
        }

        static string Option(App app, string name)
        {
            var doc = new XmlDocument();
            doc.Load(app.Dir + "Options.xml");
            // The attribute comes from the first Options element; XmlElement.GetAttribute gives ""
            // when the attribute is missing.
            return ((XmlElement)doc.GetElementsByTagName("Options")[0]).GetAttribute(name);
        }

        /// <summary>Whether the form paints any dark pixel in the rectangle, as text does.</summary>
        static bool Inked(App app, Rectangle r)
        {
            // The whole form is rendered on each call. The rectangle is in form pixels and must
            // lie inside the form, or GetPixel throws. For example, Rectangle(164, 150, 70, 36)
            // scans x from 164 to 233 and y from 150 to 185.
            using (var bmp = new Bitmap(app.Form.Width, app.Form.Height))
            {
                app.Form.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                for (int x = r.Left; x < r.Right; x++)
                    for (int y = r.Top; y < r.Bottom; y++)
                        if (bmp.GetPixel(x, y).R < 100)
                            return true;
            }
            return false;
        }

        [Fact]
        public void ANewAccountIsSavedWithItsNameCurrencyAndABalanceRow()
        {
            using (var app = new App())
            {
                // Type lowercases "bag", yet the assert expects "Bag", so the saved name begins
                // with a capital.
                app.Tap("Settings", "Accounts", "Accounts", "NewAccount", "Name").Type("bag").Tap("Ok");
                app.Tap("Currency", "More", "Swiss franc", "Ok");

                Assert.Equal(new[] { "2002 Cash USD", "2004 Card EUR", "2006 Bag CHF" }, Accounts(app));
                Assert.Equal(0.0, Convert.ToDouble(app.Query("select VALUE from transactions where ACCOUNT=2006 and ARTICLE='0'").Rows[0][0]));
                Assert.Equal("AccountsScreen0:0", app.ScreenName);
                // Button asserts that the button exists, so this checks that the list shows the
                // new ID 2006.
                app.Button("2006");
            }
        }

        [Fact]
        public void ANewAccountNeedsACurrency()
        {
            using (var app = new App())
            {
                // The second Ok is tapped before any currency is chosen.
                app.Tap("Settings", "Accounts", "Accounts", "NewAccount", "Name").Type("bag").Tap("Ok", "Ok");

                Assert.Equal("NewAccountScreen", app.ScreenName);
                Assert.Equal(2, Accounts(app).Count);
            }
        }

        [Fact]
        public void AnAccountIsRenamedGivenAnotherCurrencyAndMovedUp()
        {
            using (var app = new App())
            {
                app.Tap("Settings", "Accounts", "Accounts", "2004", "Name").Type("bank").Tap("Ok");
                app.Tap("Currency", "Pound sterling");
                // The currency is painted beside the picture.
                Assert.True(Inked(app, new Rectangle(164, 150, 70, 36)));
                // "-1" moves the account up one place, so 2004 comes before 2002 at the assert.
                app.Tap("-1", "Ok");

                Assert.Equal(new[] { "2004 Bank GBP", "2002 Cash USD" }, Accounts(app));
                Assert.Equal("AccountsScreen0:0", app.ScreenName);
            }
        }

        [Fact]
        public void ADeletedAccountLeavesTheListAndItsRecordsGo()
        {
            using (var app = new App())
            {
                // "2" picks expense category 2 and "5" is the amount.
                app.Tap("Expense", "2004", "2", "5", "Ok", "Ok");
                app.Tap("Settings", "Accounts", "Accounts", "2004", "Delete");

                Assert.Equal(new[] { "2002 Cash USD" }, Accounts(app));
                Assert.Equal(0L, app.Query("select count(*) from transactions where ACCOUNT=2004 and ARTICLE<>'0'").Rows[0][0]);
                // Rows[0] shows that the balance row of the deleted account is kept, with its
                // value set to 0.
                Assert.Equal(0.0, Convert.ToDouble(app.Query("select VALUE from transactions where ACCOUNT=2004 and ARTICLE='0'").Rows[0][0]));
                Assert.Equal("AccountsScreen0:0", app.ScreenName);
            }
        }

        [Fact]
        public void TheDefaultAccountSkipsTheAccountPickerUntilItIsTappedAgain()
        {
            using (var app = new App())
            {
                app.Tap("Settings", "Accounts", "Default", "2004");
                Assert.Equal("2004", Option(app, "DefaultAccount"));

                app.LongPress("Back").Tap("Expense");
                // With a default account set, Expense goes straight to the categories screen and
                // skips the account picker.
                Assert.Equal("ExpenseArticles0:0", app.ScreenName);
                app.Tap("2", "5", "Ok", "Ok");
                Assert.Equal(2004L, Convert.ToInt64(app.Query("select ACCOUNT from transactions where ARTICLE<>'0'").Rows[0][0]));

                app.Tap("Settings", "Accounts", "Default");
                // The default account's button shows as Selected, and tapping it again sets the
                // option back to "0".
                Assert.True(app.Button("2004").Selected);
                app.Tap("2004");
                Assert.Equal("0", Option(app, "DefaultAccount"));
            }
        }

        [Fact]
        public void PastTheTrialTheAccountAndCategoryListsAreLocked()
        {
            using (var app = new App())
            {
                // This record, dated long ago, is written straight into the database after
                // start-up and puts the program past its trial.
                app.Execute("insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (1, 2002, '2-0', -5, '2000-01-01 10:00:00')");
                app.Tap("Settings");
                Assert.True(app.Button("Categories").Locked);

                app.Tap("Accounts", "Accounts");
                // Accounts leads to MiscScreen instead of the account list, and the saved accounts
                // stay as they were.
                Assert.Equal("MiscScreen", app.ScreenName);
                Assert.Equal(new[] { "2002 Cash USD", "2004 Card EUR" }, Accounts(app));
            }
        }
    }
}
