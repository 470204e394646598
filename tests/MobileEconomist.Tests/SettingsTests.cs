/*
 * Tests setup, PIN, language, registration, trial and exit behaviour by tapping through the
 * program and checking both its fields and the attributes saved in Options.xml. Several tests call
 * app.Restart to show a saved value is read back at the next start. Option reads the saved file
 * directly, and SetPin and Pin enter one tap per character. FontSmoothing and the key handler are
 * reached through reflection on MainForm's non-public members.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.WindowsCE.Forms;
using Xunit;

namespace MobileEconomist.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Reads the saved file rather than the program's fields, so it shows what a new start
        /// would load.
        /// </summary>
        static string Option(App app, string name)
        {
            var doc = new XmlDocument();
            doc.Load(app.Dir + "Options.xml");
            return ((XmlElement)doc.GetElementsByTagName("Options")[0]).GetAttribute(name);
        }

        /// <summary>
        /// Opens the PIN screen, enters the first PIN, confirms it, then enters and confirms the
        /// second.
        /// </summary>
        static void SetPin(App app, string first, string second)
        {
            app.Tap("Settings", "Setup", "More", "More", "PIN");
            foreach (char c in first) app.Tap(c.ToString());
            app.Tap("Ok");
            foreach (char c in second) app.Tap(c.ToString());
            app.Tap("Ok");
        }

        static void Pin(App app, string pin)
        {
            foreach (char c in pin) app.Tap(c.ToString());
        }

        /// <summary>Font smoothing of the system, read through the program's own coredll call.</summary>
        static int FontSmoothing(uint action = 74, uint value = 0)
        {
            // After the call, the result is read back from args[2], where Invoke leaves the new
            // value of a by-ref argument. Tests pass 75 with 0 or 1 to set the value and use the
            // default 74 to read it.
            var args = new object[] { action, value, 0, 0u };
            typeof(MainForm).GetMethod("SystemParametersInfo", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
            return (int)args[2];
        }

        [Fact]
        public void EverySettingIsChangedOnATapSavedAndInForceAfterANewStart()
        {
            using (var app = new App())
            {
                // One tap per setting toggles it and saves it at once. More moves on to the next
                // setup screen, so Return ends on SetupScreen4, while Sound sits on SetupScreen1.
                app.Tap("Settings", "Setup", "Vibro", "More", "Animate", "Backlight", "More", "Screen", "More", "Backup", "Return");
                Assert.Equal("SetupScreen4", app.ScreenName);
                app.Tap("Back", "Back", "Back", "Sound");
                Assert.Equal("SetupScreen1", app.ScreenName);

                foreach (var pair in new[] { "PlaySound=1", "Vibrate=1", "Animate=0", "Backlight=0", "ScreenType=0", "BackupType=2", "ReturnType=1" })
                    Assert.Equal(pair, pair.Split('=')[0] + "=" + Option(app, pair.Split('=')[0]));

                // After the restart, the fields must match the values saved above.
                app.Restart();
                Assert.True((bool)app.Get("DoPlaySound"));
                Assert.True((bool)app.Get("DoVibrate"));
                Assert.False((bool)app.Get("DoAnimate"));
                Assert.False((bool)app.Get("DoBacklight"));
                Assert.Equal("wstNone", app.Get("wideScreenType").ToString());
                Assert.Equal("btMonth", app.Get("backupType").ToString());
                Assert.Equal("rtAccount", app.Get("returnType").ToString());
            }
        }

        [Fact]
        public void TheScreenTypeCyclesBetweenNoneAndTheBalancePanelAndLeavesWhite()
        {
            // The program starts with ScreenType 2. Taps then go to 0 and 1, and are not expected
            // to bring back 2.
            using (var app = new App(dir => Options.Set(dir, "ScreenType", "2")))
            {
                Assert.Equal("wstWhite", app.Get("wideScreenType").ToString());
                app.Tap("Settings", "Setup", "More", "More", "Screen");
                Assert.Equal("0", Option(app, "ScreenType"));
                app.Tap("Screen");
                Assert.Equal("1", Option(app, "ScreenType"));
                Assert.Equal("wstBalance", app.Get("wideScreenType").ToString());
            }
        }

        [Fact]
        public void APinIsSetTwiceOpensTheNextStartAndIsCleared()
        {
            using (var app = new App())
            {
                // A second PIN that differs from the first shows the _EnterPIN2 message and leaves
                // no password set.
                SetPin(app, "1234", "1235");
                Assert.Equal("MiscScreen", app.ScreenName);
                Assert.Equal(MainForm.GetWord("_EnterPIN2"), app.Get("MiscScreenText"));
                Assert.Equal("", app.Get("Password"));

                app.Tap("Ok");
                SetPin(app, "1234", "1234");
                Assert.Equal("SetupScreen3", app.ScreenName);

                // A saved PIN makes the next start open the password screen, where the right
                // digits lead to the main menu.
                app.Restart();
                Assert.Equal("FirstPasswordScreen", app.ScreenName);
                Pin(app, "1234");
                Assert.Equal("MainMenuScreen", app.ScreenName);

                // With a PIN set, the PIN button clears it instead of asking again, so the next
                // start goes straight to the main menu.
                app.Tap("Settings", "Setup", "More", "More", "PIN");
                Assert.Equal("SetupScreen3", app.ScreenName);
                Assert.Equal("", app.Get("Password"));
                app.Restart();
                Assert.Equal("MainMenuScreen", app.ScreenName);
            }
        }

        [Fact]
        public void ThreeWrongPinsCloseTheProgram()
        {
            using (var app = new App())
            {
                SetPin(app, "1234", "1234");
                app.Restart();
                // After two wrong PINs the entry is emptied and the attempt counter reads 1; the
                // third wrong PIN disposes the form.
                Pin(app, "4321");
                Pin(app, "1111");
                Assert.Equal("", app.Screen.ScreenValue);
                Assert.Equal(1, app.Get("PasswordAttempCount"));
                Assert.False(app.Form.IsDisposed);
                Pin(app, "0000");
                Assert.True(app.Form.IsDisposed);
            }
        }

        [Fact]
        public void ASecondLanguageSwitchesWordsAccountsAndCategoriesAndIsKept()
        {
            using (var app = new App())
            {
                app.Tap("Settings", "Language");
                Assert.Equal("LanguagesScreen0", app.ScreenName);
                Assert.Equal("English", app.Button("en").Text);
                Assert.Equal("Русский", app.Button("ru").Text);

                // Choosing a language saves it and returns to the main menu. The new words,
                // accounts, categories and currency names are checked after a restart.
                app.Tap("ru");
                Assert.Equal("MainMenuScreen", app.ScreenName);
                Assert.Equal("ru", Option(app, "Language"));

                app.Restart();
                Assert.Equal("Расход", app.Button("Expense").Text);
                Assert.Equal("Наличные", ((Item)app.Get("AccountsRootItem")).Items[0].Text);
                Assert.Equal("Еда", ((Item)app.Get("ExpenseRootArticles")).Items[0].Text);
                Assert.Equal("Зарплата", ((Item)app.Get("IncomeRootArticles")).Items[0].Text);
                Assert.Contains("Российский рубль = RUB", (System.Collections.Generic.List<string>)typeof(MainForm)
                    .GetField("CurrencyTable", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            }
        }

        [Fact]
        public void AKeyMissingFromALanguageFileReadsAsTheDefaultGiven()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "[English]\r\n_Back = Back\r\n");

            // The file is deleted straight after construction, so both reads must come from what
            // the constructor loaded.
            var ini = new Config.IniFile(file);
            File.Delete(file);

            Assert.Equal("Back", ini.ReadKey("English", "_Back", "none"));
            Assert.Equal("none", ini.ReadKey("English", "_Missing", "none"));
        }

        [Fact]
        public void AWrongSerialIsRefusedAndNotKept()
        {
            using (var app = new App())
            {
                app.Tap("Info", "Register");
                Assert.Equal("EnterExpenseScreen", app.ScreenName);
                // Entering a serial returns to the registration screen, and the check happens on
                // Register. A wrong serial shows _RegisterString3 and leaves both the Serial field
                // and the saved option empty.
                app.Tap("Serial", "1", "2", "3", "4", "Ok");
                Assert.Equal("EnterExpenseScreen", app.ScreenName);
                app.Tap("Register");

                Assert.Equal("MiscScreen", app.ScreenName);
                Assert.Equal(MainForm.GetWord("_RegisterString3"), app.Get("MiscScreenText"));
                Assert.Equal("", typeof(MainForm).GetField("Serial", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
                Assert.Equal("", Option(app, "Serial"));
                // The Register button is still expected on the Info screen.
                app.Tap("Ok", "Info");
                app.Button("Register");
            }
        }

        [Fact]
        public void AfterTheTrialTheLockedTilesShowTheTrialWarning()
        {
            using (var app = new App())
            {
                // A balance row has no category and does not start the trial.
                app.Execute("insert into transactions(ID, ACCOUNT, ARTICLE, VALUE, DT) values(1, 2002, '0', 10, '"
                    + DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd HH:mm:ss") + "')");
                app.Tap("Settings");
                Assert.False(app.Button("Data").Locked);
                Assert.False(app.Button("Categories").Locked);

                // A category record 15 days old is expected to lock Data and Categories while
                // Language stays open. Leaving and reopening the Settings menu shows the new lock
                // state.
                app.Execute("insert into transactions(ID, ACCOUNT, ARTICLE, VALUE, DT) values(2, 2002, '1-1', -5, '"
                    + DateTime.Now.AddDays(-15).ToString("yyyy-MM-dd HH:mm:ss") + "')");
                app.Tap("Back", "Settings");
                Assert.True(app.Button("Data").Locked);
                Assert.True(app.Button("Categories").Locked);
                Assert.False(app.Button("Language").Locked);

                app.Tap("Data");
                Assert.Equal("MiscScreen", app.ScreenName);
                // The two trial words are joined with a backslash in the message text.
                Assert.Equal(MainForm.GetWord("_TrialString1") + @"\" + MainForm.GetWord("_TrialString2"), app.Get("MiscScreenText"));
            }
        }

        [Fact]
        public void ExitClosesTheProgramAndPutsBackOrientationAndFontSmoothing()
        {
            // Turns the screen and changes font smoothing before the start, so the test can check
            // that the program changes both while running and puts them back on Exit.
            SystemSettings.ScreenOrientation = ScreenOrientation.Angle90;
            FontSmoothing(75, 0);
            try
            {
                using (var app = new App())
                {
                    Assert.Equal(ScreenOrientation.Angle0, SystemSettings.ScreenOrientation);
                    Assert.Equal(1, FontSmoothing());
                    app.Tap("Exit");
                    Assert.True(app.Form.IsDisposed);
                    Assert.Equal(ScreenOrientation.Angle90, SystemSettings.ScreenOrientation);
                    Assert.Equal(0, FontSmoothing());
                }
            }
            finally
            {
                // Puts both settings back whether or not the asserts pass, so later tests start
                // from the same system state.
                SystemSettings.ScreenOrientation = ScreenOrientation.Angle0;
                FontSmoothing(75, 1);
            }
        }

        [Fact]
        public void ALongPressOnExitMinimisesAndF4GoesToTheMenuThenCloses()
        {
            using (var app = new App())
            {
                Assert.Equal(FormBorderStyle.None, app.Form.FormBorderStyle);
                // A long press on Exit keeps the form open and gives it a dialog border instead of
                // none.
                app.LongPress("Exit");
                Assert.False(app.Form.IsDisposed);
                Assert.Equal(FormBorderStyle.FixedDialog, app.Form.FormBorderStyle);

                app.Tap("Settings", "Setup");
                MethodInfo keyUp = typeof(MainForm).GetMethod("MenuForm_KeyUp", BindingFlags.Instance | BindingFlags.NonPublic);
                // The first F4 goes back to the main menu, and pumping messages lets the screen
                // change take effect. A second F4 on the main menu disposes the form.
                keyUp.Invoke(app.Form, new object[] { app.Form, new KeyEventArgs(Keys.F4) });
                app.Pump(() => true);
                Assert.Equal("MainMenuScreen", app.ScreenName);
                keyUp.Invoke(app.Form, new object[] { app.Form, new KeyEventArgs(Keys.F4) });
                Assert.True(app.Form.IsDisposed);
            }
        }
    }
}
