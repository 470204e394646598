/*
 * Drives the app through its Settings and Data screens, then checks the files and database it
 * leaves behind. It covers backups into dated folders under backup/, automatic backups made at
 * start according to the BackupType option, restores, deletion of restore points, XML exports of
 * records and the trial lock. Each test builds an App in a using block, sometimes seeding its
 * directory through the constructor's callback, then adds records with SQL and taps through
 * screens by name or position. It reads the results through App.Get and from the files on disk.
 * The static helpers hold the conventions the tests share: folder name formats, list row geometry
 * and reading the MiscScreen message.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace MobileEconomist.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Formats a date the way backup folder names do, with no leading zeros: month 1, day 6 of
        /// 2000 gives 2000-1-6, as in backup_2000-1-6_10-0-0 below.
        /// </summary>
        static string Day(DateTime d)
        {
            return d.Year + "-" + d.Month + "-" + d.Day;
        }

        /// <summary>
        /// Returns folder names, not paths, under backup/ that start with prefix. Automatic backups
        /// are named backup_auto_..., so a prefix of backup_ matches them too; that is why callers
        /// filter them out.
        /// </summary>
        static string[] Backups(App app, string prefix)
        {
            return Directory.GetDirectories(app.Dir + "backup").Select(Path.GetFileName)
                .Where(n => n.StartsWith(prefix)).ToArray();
        }

        /// <summary>A backup folder holding only a database, as test data.</summary>
        static void PlaceBackup(string dir, string name)
        {
            Directory.CreateDirectory(dir + "backup/" + name);
            File.Copy(dir + "MobileEconomist.db", dir + "backup/" + name + "/MobileEconomist.db");
        }

        /// <summary>
        /// Every result message in these tests appears on MiscScreen. Asserting the screen first
        /// keeps a wrong screen from being reported as a wrong text.
        /// </summary>
        static string Message(App app)
        {
            Assert.Equal("MiscScreen", app.ScreenName);
            return (string)app.Get("MiscScreenText");
        }

        /// <summary>Taps the row of the restore list that shows the restore point of this folder.</summary>
        static void TapRestorePoint(App app, string folder)
        {
            // RestorePoints holds the points from the current page start to the end of the list
            // (two of them after paging to 5 of 7), so only its first five are rows on screen.
            var points = ((ArrayList)app.Get("RestorePoints")).Cast<RestorePoint>().Take(5).ToList();
            // FileName begins with the folder name and a backslash. Matching the folder plus a
            // backslash picks that folder's point and not one whose name merely starts with the
            // same text.
            int row = points.FindIndex(p => p.FileName.StartsWith(folder + "\\"));
            Assert.True(row >= 0, folder + " is not on the page");
            // Rows are 35 units tall below a top edge at 38, and the extra 17 lands near a row's
            // middle: row 2 is tapped at y = 38 + 70 + 17 = 125.
            app.TapAt(120, 38 + 35 * row + 17);
        }

        static void Record(App app, int id, int account, string article, string value, DateTime dt, string comment)
        {
            // The value is passed as text, so a decimal such as -12.5 reaches SQL with a dot
            // whatever the current culture. The date uses the same yyyy-MM-dd HH:mm:ss text that
            // the export test later asserts.
            app.Execute("insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT, COMMENT) values (" + id + ", " + account
                + ", '" + article + "', " + value + ", '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "', '" + comment + "')");
        }

        static XmlElement[] Accounts(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            // Each child of the root element is one account element, and its own children are that
            // account's records.
            return doc.DocumentElement.ChildNodes.Cast<XmlElement>().ToArray();
        }

        [Fact]
        public void BackupCopiesTheDatabaseOptionsAndLanguageFilesIntoADatedFolder()
        {
            using (var app = new App())
            {
                app.Tap("Settings", "Data", "Backup");

                Assert.Equal(MainForm.GetWord("_Backup_message1"), Message(app));
                // Single fails unless the backup made exactly one manual folder; automatic folders
                // are excluded because backup_ matches them too.
                string name = Backups(app, "backup_").Single(n => !n.StartsWith("backup_auto_"));
                // Only today's date and the underscore after it are checked; the time part of the
                // name is left open.
                Assert.StartsWith("backup_" + Day(DateTime.Now) + "_", name);
                string folder = app.Dir + "backup/" + name + "/";
                Assert.Equal(File.ReadAllBytes(app.Dir + "MobileEconomist.db"), File.ReadAllBytes(folder + "MobileEconomist.db"));
                // Inside the backup the options copy is named options.xml in lowercase, unlike
                // Options.xml in the app folder.
                Assert.Equal(File.ReadAllText(app.Dir + "Options.xml"), File.ReadAllText(folder + "options.xml"));
                // Only these three English language files are compared.
                foreach (string file in new[] { "en_accounts.xml", "en_expense_articles.xml", "en_income_articles.xml" })
                    Assert.Equal(File.ReadAllText(app.Dir + "languages/en/" + file), File.ReadAllText(folder + "languages/en/" + file));
            }
        }

        [Fact]
        public void ABackupFailsWhenALanguageFileIsMissing()
        {
            using (var app = new App())
            {
                // Removing one of the language files that the backup copies is enough to turn the
                // result into the second backup message.
                File.Delete(app.Dir + "languages/en/en_income_articles.xml");

                app.Tap("Settings", "Data", "Backup");

                Assert.Equal(MainForm.GetWord("_Backup_message2"), Message(app));
            }
        }

        [Theory]
        [InlineData("0", -1, true)]
        [InlineData("1", -7, true)]
        [InlineData("2", 0, false)]
        public void TheStartKeepsOneAutomaticBackupADayWeekOrMonth(string backupType, int daysBack, bool replaced)
        {
            // Each case places one automatic backup older than the period of its BackupType:
            // yesterday for 0, a week back for 1, and an earlier day of this month for 2. The flag
            // says whether the start should have replaced it with one dated today.
            DateTime date = DateTime.Today.AddDays(daysBack);
            // In the monthly case the old folder is dated day 1 of this month, or day 2 when today
            // is the 1st. Its name therefore never equals today's, so a kept folder can be told
            // apart from a fresh one.
            if (daysBack == 0)
                date = new DateTime(date.Year, date.Month, date.Day == 1 ? 2 : 1);
            string old = "backup_auto_" + Day(date) + "_10-0-0";
            // The callback writes the option and the old folder into the app's directory. The
            // assertions expect the start to have dealt with them by the time the constructor
            // returns.
            using (var app = new App(dir =>
            {
                Options.Set(dir, "BackupType", backupType);
                PlaceBackup(dir, old);
            }))
            {
                // Single requires exactly one automatic folder either way, so a replaced backup
                // must also have had its old folder removed.
                string auto = Backups(app, "backup_auto_").Single();
                if (replaced)
                    Assert.StartsWith("backup_auto_" + Day(DateTime.Now) + "_", auto);
                else
                    Assert.Equal(old, auto);
            }
        }

        [Fact]
        public void ARestoreBringsBackTheDatabaseOptionsAndLanguageFilesAndReloadsThem()
        {
            using (var app = new App())
            {
                // This record is deleted after the backup, so finding its comment again proves
                // that the database came back from the folder.
                Record(app, 1, 2002, "1-2", "-5", DateTime.Now, "tea");
                app.Tap("Settings", "Data", "Backup", "Ok");
                string name = Backups(app, "backup_").Single(n => !n.StartsWith("backup_auto_"));
                string folder = app.Dir + "backup/" + name + "/";
                // The backup's copies are edited rather than the live files, so the later asserts
                // can only pass if the restore read them from the folder.
                File.WriteAllText(folder + "options.xml", File.ReadAllText(folder + "options.xml").Replace("ReturnType=\"0\"", "ReturnType=\"2\""));
                string accounts = folder + "languages/en/en_accounts.xml";
                File.WriteAllText(accounts, File.ReadAllText(accounts).Replace("Text=\"Cash\"", "Text=\"Wallet\""));
                app.Execute("delete from transactions");

                app.Tap("Settings", "Data", "Restore");
                TapRestorePoint(app, name);
                Assert.Equal("DataRestorePointEditScreen", app.ScreenName);
                app.Tap("Restore");

                Assert.Equal(MainForm.GetWord("_Restore_message1"), Message(app));
                Assert.Equal("tea", app.Query("select COMMENT from transactions").Rows[0][0]);
                // The bottom expense value showing the restored -5 means the restored records were
                // loaded into the screen, not only copied to disk.
                Assert.Equal("-5", app.Get("BottomExpenseValue"));
                Assert.Contains("ReturnType=\"2\"", File.ReadAllText(app.Dir + "Options.xml"));
                // ReturnType 2 from the edited backup options must come back as rtCategory in the
                // running app, which shows the options were reloaded.
                Assert.Equal("rtCategory", app.Get("returnType").ToString());
                app.Tap("Ok", "Expense");
                // The Wallet text from the edited accounts file shows that the language files were
                // reloaded too.
                Assert.Equal("Wallet", app.Button("2002").Text);
            }
        }

        [Fact]
        public void RestorePointsPageFiveAtATimeAndOneIsDeleted()
        {
            using (var app = new App(dir =>
            {
                // The expected count of seven is one more than the six folders placed here, so the
                // list spans two pages.
                for (int i = 1; i <= 6; i++)
                    PlaceBackup(dir, "backup_2000-1-" + i + "_10-0-0");
            }))
            {
                app.Tap("Settings", "Data", "Restore");
                Assert.Equal(7, app.Get("CurrentRestorePointsSize"));

                // Tapping 5 moves the page start forward by five. From 5 of 7 there is no further
                // page, so the second tap leaves the index at 5.
                app.Tap("5");
                Assert.Equal(5, app.Get("CurrentRestorePointIndex"));
                Assert.Equal(2, ((ArrayList)app.Get("RestorePoints")).Count);
                app.Tap("5");
                Assert.Equal(5, app.Get("CurrentRestorePointIndex"));

                // The folder name is the part of FileName before the first backslash.
                string folder = ((RestorePoint)((ArrayList)app.Get("RestorePoints"))[0]).FileName.Split('\\')[0];
                TapRestorePoint(app, folder);
                app.Tap("Delete");

                // A successful delete returns to the restore list, removes the folder and shrinks
                // the count from 7 to 6. Paging back with -5 then leaves six points from index 0.
                Assert.Equal("DataRestoreScreen", app.ScreenName);
                Assert.False(Directory.Exists(app.Dir + "backup/" + folder));
                Assert.Equal(6, app.Get("CurrentRestorePointsSize"));
                app.Tap("-5");
                Assert.Equal(0, app.Get("CurrentRestorePointIndex"));
                Assert.Equal(6, ((ArrayList)app.Get("RestorePoints")).Count);

                folder = ((RestorePoint)((ArrayList)app.Get("RestorePoints"))[1]).FileName.Split('\\')[0];
                // An extra file in the folder makes the delete end with the third restore message,
                // and the folder stays.
                File.WriteAllText(app.Dir + "backup/" + folder + "/note.txt", "");
                TapRestorePoint(app, folder);
                app.Tap("Delete");

                Assert.Equal(MainForm.GetWord("_Restore_message3"), Message(app));
                Assert.True(Directory.Exists(app.Dir + "backup/" + folder));
            }
        }

        [Fact]
        public void ExportWritesTheChosenAccountsRecordsOfAPeriodShortcut()
        {
            using (var app = new App())
            {
                // Noon keeps each record inside its own day even after a day is added or
                // subtracted.
                DateTime now = DateTime.Today.AddHours(12);
                Record(app, 1, 2002, "2-0", "-12.5", now, "bus");
                Record(app, 2, 2002, "1-1", "-3", now.AddDays(1), "later");
                Record(app, 3, 2004, "1-0", "40", now, "card");
                // Only record 1 should be exported: record 2 is tomorrow, record 3 is on account
                // 2004, and the transfer row of type 10 is dated yesterday.
                app.Execute("insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT, TR_TYPE) values (4, 2004, '2002', -5, '"
                    + now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + "', 10)");

                app.Tap("Settings", "Data", "Export", "Account", "2002", "Period", "Periods", "Today");
                Assert.Equal("DataExportScreen", app.ScreenName);
                app.Tap("Ok");

                Assert.Equal(MainForm.GetWord("_Export_message1"), Message(app));
                string day = DateTime.Today.ToString("yyyy-MM-dd");
                // The file name carries the account name and the same day as both ends of the
                // period.
                XmlElement account = Accounts(app.Dir + "export/Data [Cash from " + day + " to " + day + "].xml").Single();
                Assert.Equal("Cash", account.GetAttribute("Name"));
                Assert.Equal("USD", account.GetAttribute("Currency"));
                XmlElement record = account.ChildNodes.Cast<XmlElement>().Single();
                Assert.Equal("Transport", record.GetAttribute("Category"));
                // The amount keeps its stored sign, and the category is the name of article 2-0.
                Assert.Equal("-12.5", record.GetAttribute("Amount"));
                Assert.Equal(now.ToString("yyyy-MM-dd HH:mm:ss"), record.GetAttribute("Date"));
                Assert.Equal("bus", record.GetAttribute("Comment"));
            }
        }

        [Fact]
        public void ExportOfAllAccountsTakesThePeriodPickedOnTheDatePickers()
        {
            using (var app = new App())
            {
                // Using next year keeps these records apart from any record dated today.
                int year = DateTime.Today.Year + 1;
                Record(app, 1, 2002, "1-1", "-5", new DateTime(year, 3, 10, 9, 0, 0), "in");
                Record(app, 2, 2004, "1-0", "7", new DateTime(year, 3, 20, 9, 0, 0), "in");
                Record(app, 3, 2002, "1-1", "-1", new DateTime(year, 4, 1, 9, 0, 0), "after");
                Record(app, 4, 2004, "1-0", "2", new DateTime(year, 2, 27, 9, 0, 0), "before");

                app.Tap("Settings", "Data", "Export", "Period");
                app.Tap("StartDate", "1", "Ok", "3", "Ok");
                Assert.Equal("DataExportPeriodScreen", app.ScreenName);
                app.Tap("EndDate", "1", "Ok", "3", "Ok", "Back", "Ok");

                Assert.Equal(MainForm.GetWord("_Export_message1"), Message(app));
                string file = Directory.GetFiles(app.Dir + "export").Single();
                // Only the start date and the end month are asserted in the name; the end day is
                // left open.
                Assert.StartsWith("Data [from " + year + "-03-01 to " + year + "-03-", Path.GetFileName(file));
                XmlElement[] accounts = Accounts(file);
                // Accounts come in the order Cash, Card, each holding only its record marked in;
                // the records before and after March are left out.
                Assert.Equal(new[] { "Cash", "Card" }, accounts.Select(a => a.GetAttribute("Name")));
                Assert.All(accounts, a => Assert.Equal("in", ((XmlElement)a.ChildNodes.Cast<XmlElement>().Single()).GetAttribute("Comment")));
            }
        }

        [Fact]
        public void TheDataScreenIsLockedOnceTheTrialHasRunOut()
        {
            using (var app = new App())
            {
                // A record dated 30 days back is enough for the Data screen to give way to the two
                // trial strings, joined by a backslash.
                Record(app, 1, 2002, "1-1", "-5", DateTime.Today.AddDays(-30), "old");

                app.Tap("Settings", "Data");

                Assert.Equal(MainForm.GetWord("_TrialString1") + "\\" + MainForm.GetWord("_TrialString2"), Message(app));
            }
        }
    }
}
