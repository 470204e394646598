using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileEconomist.Tests
{
    /// <summary>
    /// The program on a fresh copy of its data folder: MainForm shown under Xvfb, tapped through its
    /// own mouse handlers, its timers' work pumped until the screen settles.
    /// </summary>
    sealed class App : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly string Built = Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath);
        const string PinKey = "{2DF1C61F-434B-4985-A04A-4F990B1D3A64}";

        public readonly string Dir;
        public MainForm Form;

        /// <param name="prepare">Changes the data folder before the program starts.</param>
        public App(Action<string> prepare = null)
        {
            Dir = Path.Combine(Path.GetTempPath(), "me-test-" + Guid.NewGuid().ToString("N")) + "/";
            foreach (string name in new[] { "Images", "languages", "sounds" })
                CopyFolder(Path.Combine(Built, name), Dir + name);
            foreach (string name in new[] { "MobileEconomist.xml", "Options.xml", "MobileEconomist.db" })
                File.Copy(Path.Combine(Built, name), Dir + name);
            // Sound plays on a thread of its own that would outlive the folder; the LED sleeps.
            Options.Set(Dir, "PlaySound", "0");
            Options.Set(Dir, "Vibrate", "0");
            if (prepare != null) prepare(Dir);
            Start();
        }

        /// <summary>Starts the program on the data folder, as a new start of the phone program.</summary>
        public void Start()
        {
            SetStatic("ExePath", Dir);
            SetStatic("Serial", "");
            Form = new MainForm();
            Form.Show();
            Pump(() => (bool)Get("DoLoadUserData"));
        }

        /// <summary>Closes the program as the phone does, so that its files are released.</summary>
        public void Restart()
        {
            Form.Close();
            Form.Dispose();
            Start();
        }

        public void Dispose()
        {
            if (!Form.IsDisposed)
            {
                Form.Close();
                Form.Dispose();
            }
            SQLiteConnection.ClearAllPools();
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(PinKey, false);
            Directory.Delete(Dir, true);
        }

        public ScreenClass Screen { get { return (ScreenClass)Get("ActiveScreen"); } }

        public string ScreenName { get { return Screen.Name; } }

        public ScreenButton Button(string name)
        {
            ScreenButton button = Screen.GetButtonByName(name);
            foreach (ScreenButton b in Screen.Buttons)
                if (button == null && b.Text == MainForm.GetWord("_" + name))
                    button = b;
            Assert.True(button != null, "no button " + name + " on " + ScreenName);
            return button;
        }

        /// <summary>A short tap at the centre of the button of the active screen with this name, or
        /// with the caption of the word "_" + name (Back, More).</summary>
        public App Tap(string name)
        {
            MouseDown(Button(name));
            Handler("MenuForm_MouseUp", Mouse);
            Pump(() => true);
            return this;
        }

        /// <summary>Taps the named buttons one after the other.</summary>
        public App Tap(params string[] names)
        {
            foreach (string name in names)
                Tap(name);
            return this;
        }

        /// <summary>A press held until the program takes it as a long one.</summary>
        public App LongPress(string name)
        {
            MouseDown(Button(name));
            Pump(() => !Timer("MouseDownTimer").Enabled);
            Handler("MenuForm_MouseUp", Mouse);
            Pump(() => true);
            return this;
        }

        /// <summary>A tap at a point of the form.</summary>
        public App TapAt(int x, int y)
        {
            Mouse = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
            Handler("MenuForm_MouseDown", Mouse);
            Handler("MenuForm_MouseUp", Mouse);
            Pump(() => true);
            return this;
        }

        /// <summary>Types text on the multi-tap keys of the active screen.</summary>
        public App Type(string text)
        {
            string last = null;
            foreach (char c in text.ToLowerInvariant())
            {
                ScreenButton key = null;
                int presses = 0;
                foreach (ScreenButton b in Screen.Buttons)
                {
                    string letters = b.ActionType == ActionTypes.Key ? MainForm.GetWord(b.Text) : "";
                    int at = letters.IndexOf(c == ' ' ? '_' : c, 1);
                    if (at > 0) { key = b; presses = at; break; }
                }
                Assert.True(key != null, "no key for " + c);
                if (key.Name == last)
                    Pump(() => !Timer("MouseUpTimer").Enabled);
                for (int i = 0; i < presses; i++)
                    Tap(key.Name);
                last = key.Name;
            }
            Pump(() => !Timer("MouseUpTimer").Enabled);
            return this;
        }

        MouseEventArgs Mouse;

        void MouseDown(ScreenButton button)
        {
            Rectangle r = button.BoundsRect;
            int x = r.X + r.Width / 2, y = r.Y + 26 + r.Height / 2;
            if (Get("wideScreenType").ToString() == "wstNone" || ScreenName == "FirstPasswordScreen")
                y += (Form.Height - MainForm.ScreenHeight) / 2;
            Mouse = new MouseEventArgs(MouseButtons.Left, 1, (int)(x * MainForm.ScaleKoeff), (int)(y * MainForm.ScaleKoeff), 0);
            Handler("MenuForm_MouseDown", Mouse);
        }

        void Handler(string name, MouseEventArgs e)
        {
            typeof(MainForm).GetMethod(name, Any).Invoke(Form, new object[] { Form, e });
        }

        System.Windows.Forms.Timer Timer(string name)
        {
            return (System.Windows.Forms.Timer)Get(name);
        }

        /// <summary>Runs the form's messages and timers until done holds and no screen change,
        /// press or long operation is pending.</summary>
        public void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
                if (Form.IsDisposed)
                    return;
                Assert.True(DateTime.Now < end, "the program did not settle on " + ScreenName);
            }
            while (!done() || Timer("HideTimer").Enabled || Timer("MouseDownTimer").Enabled
                || Timer("LongOperationTimer").Enabled || Timer("SlowTimer").Enabled);
            Form.Refresh();
        }

        public object Get(string name)
        {
            return typeof(MainForm).GetField(name, Any).GetValue(Form);
        }

        public void Set(string name, object value)
        {
            typeof(MainForm).GetField(name, Any).SetValue(Form, value);
        }

        static void SetStatic(string name, object value)
        {
            typeof(MainForm).GetField(name, Any).SetValue(null, value);
        }

        /// <summary>Rows of a query on the program's database.</summary>
        public DataTable Query(string sql)
        {
            var table = new DataTable();
            using (var connection = new SQLiteConnection("Data Source=" + Dir + "MobileEconomist.db"))
            using (var adapter = new SQLiteDataAdapter(sql, connection))
                adapter.Fill(table);
            return table;
        }

        public void Execute(string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + Dir + "MobileEconomist.db"))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from))
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }
}
