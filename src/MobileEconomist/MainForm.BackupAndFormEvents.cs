/*
 * Keeps copies of the program's data under ExePath\backup, holds the form's event handlers and
 * screen helpers, and computes the serial key used for the registration check. MakeBackup copies
 * MobileEconomist.db, Options.xml and each language folder's three XML files into a folder named
 * backup_[auto_]Y-M-D_h-m-s. GetRestoreInfo, MakeAutoBackup and the restore and delete paths all
 * parse that name, so the naming in MakeBackup must stay in step with them. MakeRestore closes
 * Connection, copies the chosen backup over the live files, reloads options and tables, and
 * reconnects through ConnectToDatabase. CheckSerial and MakeSecretCode run the device ID through
 * MyCrypto1, MyCrypto2 and the MixHardwareID helpers in different orders, and CheckSerial compares
 * the resulting digit strings with Serial.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Threading;
using System.Data;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
using Microsoft.WindowsCE.Forms;
using OpenNETCF.WindowsCE.Notification;
using System.Security.Cryptography;
using System.Globalization;
using System.Drawing;
using System.Runtime.InteropServices;
namespace MobileEconomist
{
    partial class MainForm : Form
    {

        #region restore points

        #region getting restore information
        /// <summary>
        /// Rebuilds RestorePoints and CurrentRestorePointsSize from the backup folders.
        /// CurrentRestorePointsSize counts every folder that holds a database. Only folders at or
        /// past CurrentRestorePointIndex are turned into RestorePoint entries, so the list can show
        /// one page of points while the count covers all of them.
        /// </summary>
        private void GetRestoreInfo()
        {
            try
            {
                // If the backup folder is missing, this throws and the catch below shows the error
                // screen.
                string[] dirs = System.IO.Directory.GetDirectories(ExePath + "backup");
                CurrentRestorePointsSize = 0;
                RestorePoints.Clear();
                // Walks the directory array from its last entry back to its first, so
                // RestorePoints is filled in the reverse of the array's order.
                for (int i = dirs.Length - 1; i >= 0; i--)
                {
                    DirectoryInfo di = new DirectoryInfo(dirs[i]);
                    if (di.Name.StartsWith("backup_"))
                    {
                        if (File.Exists(di.FullName + "\\" + "MobileEconomist.db"))
                        {
                            CurrentRestorePointsSize++;
                            // The position is counted over every entry in dirs, including folders
                            // without the backup_ prefix or the database. The skip therefore uses
                            // the raw directory position, not the number of valid points.
                            if (dirs.Length - 1 - i >= CurrentRestorePointIndex)
                            {
                                FileInfo file = new FileInfo(di.FullName + "\\" + "MobileEconomist.db");
                                RestorePoint restorePoint = new RestorePoint();
                                // FileName is relative to the backup folder, as
                                // "folder\MobileEconomist.db". DeleteRestorePoint and MakeRestore
                                // split it at the last backslash to get the folder back.
                                restorePoint.FileName = di.Name + "\\" + "MobileEconomist.db";
                                if (Language == "he")
                                {
                                    // Integer division truncates, so a 1535-byte file shows as 1
                                    // KB. The Hebrew form puts the unit before the number.
                                    restorePoint.FileSize = "KB " + (file.Length / 1024).ToString();
                                }
                                else
                                {
                                    restorePoint.FileSize = (file.Length / 1024).ToString() + "KB";
                                }
                                // Strips both prefixes, so "backup_auto_Y-M-D_h-m-s" becomes
                                // "Y-M-D_h-m-s". The Auto flag is taken from the original name.
                                string fName = di.Name.Replace("backup_", "").Replace("auto_", "");
                                if (di.Name.IndexOf("auto_") != -1)
                                        restorePoint.Auto = true;
                                // The part after the underscore is the time. Its dashes become
                                // colons, giving "h:m:s" without zero padding, because MakeBackup
                                // writes the numbers unpadded.
                                restorePoint.TimeText = fName.Split('_')[1].Replace('-', ':');
                                fName = fName.Split('_')[0];
                                // dateParts holds year, month and day in that order. The month
                                // number picks a word from the language table, so month 3 looks up
                                // "_Month3".
                                string[] dateParts = fName.Split('-');
                                if (Language == "he")
                                {
                                    // Hebrew shows year, day and then the month name. Other
                                    // languages show day, month name and then year.
                                    restorePoint.DateText = dateParts[0] + ", " + dateParts[2] + " " + GetWord("_Month" + dateParts[1]);
                                }
                                else
                                {
                                    restorePoint.DateText = dateParts[2] + " " + GetWord("_Month" + dateParts[1]) + " " + dateParts[0];
                                }
                                RestorePoints.Add(restorePoint);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure, including a folder name without the "_" time part, ends the scan
                // and leaves RestorePoints holding only the entries added so far.
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Restore_message4"));
            }
        }
        #endregion
        #region deleting a restore point
        /// <summary>
        /// FileName is "folder\MobileEconomist.db", so only the folder part is passed on for
        /// deletion. The list is then rebuilt, and false tells that the folder could not be removed.
        /// </summary>
        private bool DeleteRestorePoint()
        {
            try
            {

                // Each empty exception jumps to the catch, which returns false without touching
                // the list.
                if (CurrentRestorePoint == null)
                    throw (new Exception());
                System.IO.FileInfo fInfo = new System.IO.FileInfo((ExePath + "backup" + "\\" + CurrentRestorePoint.FileName));
                if (!System.IO.Directory.Exists(fInfo.DirectoryName))
                    throw (new Exception());
                if (!System.IO.File.Exists(ExePath + "backup" + "\\" + CurrentRestorePoint.FileName))
                    throw (new Exception());
                // Gives the folder part of FileName, for example "backup_Y-M-D_h-m-s".
                int idx = CurrentRestorePoint.FileName.LastIndexOf("\\");
                string folderName = CurrentRestorePoint.FileName.Substring(0, idx);
                bool deleted = this.DeleteBackupFolder(folderName);
                // The list is reloaded whether or not the deletion succeeded, so the screen
                // reflects whatever is left on disk.
                GetRestoreInfo();
                return deleted;
            }
            catch
            {
                return false;
            }
        }

        #endregion
        #endregion
        #region CheckSerial
        /// <summary>
        /// Changes the array in place and returns it, and needs at least 16 bytes. Byte 15 becomes
        /// byte 4 plus 170, divided by 8 and reduced by MakeByte, so a byte 4 of 6 gives 176 / 8 =
        /// 22. Byte 0 is then overwritten with byte 2.
        /// </summary>
        private static byte[] MixHardwareID3(byte[] HardwareID)
        {
            HardwareID[15] = MakeByte((HardwareID[4] + (byte)170) / 8);
            HardwareID[0] = HardwareID[2];
            return HardwareID;
        }
        #region MakeRestore
        /// <summary>
        /// Replaces the live database with the backup copy and reconnects. Options and language
        /// files are replaced only when the backup holds options.xml. Returns false if the point or
        /// either database file is missing, or if the database copy fails.
        /// </summary>
        private bool MakeRestore()
        {
            try
            {
                if (CurrentRestorePoint == null)
                {
                    throw (new Exception());
                }
                if (!File.Exists(ExePath + "backup" + "\\" + CurrentRestorePoint.FileName))
                {
                    throw (new Exception());
                }
                // The connection is closed and disposed so the database file is released before it
                // is deleted and replaced.
                Connection.Close();
                Connection.Dispose();

                if (!File.Exists(ExePath + "MobileEconomist.db"))
                {
                    throw (new Exception());
                }
                // File.Copy below does not overwrite, so the live database has to be removed
                // first.
                File.Delete(ExePath + "MobileEconomist.db");

                int idx = CurrentRestorePoint.FileName.LastIndexOf("\\");
                string folderName = CurrentRestorePoint.FileName.Substring(0, idx);

                File.Copy(ExePath + "backup" + "\\" + folderName + "\\MobileEconomist.db", ExePath + "MobileEconomist.db");
                // Failures while restoring options and language files are swallowed here, so a
                // restored database still reports success.
                try
                {
                    // The backup stores the options file as lower-case "options.xml", as written
                    // by MakeBackup, while the live file is "Options.xml".
                    if (File.Exists(ExePath + "backup" + "\\" + folderName + "\\options.xml"))
                    {
                        File.Delete(ExePath + "Options.xml");
                        File.Copy(ExePath + "backup" + "\\" + folderName + "\\options.xml", ExePath + "Options.xml");

                        // A missing languages folder in the backup throws into the catch below,
                        // which also skips the four reload calls.
                        string[] LanguagesDir = System.IO.Directory.GetDirectories(ExePath + "backup" + "\\" + folderName + "\\languages");
                        for (int i = 0; i < LanguagesDir.Length; i++)
                        {
                            // The text after the last separator is the language folder name, which
                            // is also the prefix of its XML files.
                            int separatorIndex = LanguagesDir[i].LastIndexOfAny(new char[] { '\\', '/' });
                            string LName = LanguagesDir[i].Substring(separatorIndex + 1, LanguagesDir[i].Length - separatorIndex - 1);
                            // Each language has its own try, so a failure in one language does not
                            // stop the others from being restored.
                            try
                            {
                                if (File.Exists(ExePath + "backup" + "\\" + folderName + "\\languages" + "\\" + LName + "\\" + LName + "_accounts.xml"))
                                {
                                    // The existing file is deleted first because File.Copy without
                                    // overwrite throws if the target exists.
                                    if (File.Exists(ExePath + "languages" + "\\" + LName + "\\" + LName + "_accounts.xml"))
                                        File.Delete(ExePath + "languages" + "\\" + LName + "\\" + LName + "_accounts.xml");
                                    File.Copy(ExePath + "backup" + "\\" + folderName + "\\languages" + "\\" + LName + "\\" + LName + "_accounts.xml", ExePath + "languages" + "\\" + LName + "\\" + LName + "_accounts.xml");
                                }
                                if (File.Exists(ExePath + "backup" + "\\" + folderName + "\\languages" + "\\" + LName + "\\" + LName + "_expense_articles.xml"))
                                {
                                    if (File.Exists(ExePath + "languages" + "\\" + LName + "\\" + LName + "_expense_articles.xml"))
                                        File.Delete(ExePath + "languages" + "\\" + LName + "\\" + LName + "_expense_articles.xml");
                                    File.Copy(ExePath + "backup" + "\\" + folderName + "\\languages" + "\\" + LName + "\\" + LName + "_expense_articles.xml", ExePath + "languages" + "\\" + LName + "\\" + LName + "_expense_articles.xml");
                                }
                                if (File.Exists(ExePath + "backup" + "\\" + folderName + "\\languages" + "\\" + LName + "\\" + LName + "_income_articles.xml"))
                                {
                                    if (File.Exists(ExePath + "languages" + "\\" + LName + "\\" + LName + "_income_articles.xml"))
                                        File.Delete(ExePath + "languages" + "\\" + LName + "\\" + LName + "_income_articles.xml");
                                    File.Copy(ExePath + "backup" + "\\" + folderName + "\\languages" + "\\" + LName + "\\" + LName + "_income_articles.xml", ExePath + "languages" + "\\" + LName + "\\" + LName + "_income_articles.xml");
                                }
                            }
                            catch
                            {
                            }
                        }
                        // The reloads run after every file has been replaced, so options, language
                        // table, user data and articles are read from the restored copies.
                        LoadOptions();
                        LoadLanguageTable();
                        LoadUserData();
                        LoadArticlesTable();
                    }
                }
                catch
                {
                }
                // Reached whether or not the options and languages were restored, so the form
                // always reopens the restored database.
                ConnectToDatabase("Data Source = " + ExePath + "MobileEconomist.db");
                return true;
            }
            catch
            {
                return false;
            }

        }
        #endregion

        #region DeleteBackupFolder
        /// <summary>
        /// Deletes the known backup files and then the directories. Directory.Delete without
        /// recursion only removes empty folders, so any other file left inside makes the removal
        /// fail. Returns true only if the backup folder itself was removed.
        /// </summary>
        private bool DeleteBackupFolder(string FolderName)
        {
            try
            {
                // Problems among the inner files, such as a backup with no languages folder, are
                // swallowed here. The final removal of the backup folder is still tried.
                try
                {
                    if (File.Exists(ExePath + "backup" + "\\" + FolderName + "\\" + "MobileEconomist.db"))
                        File.Delete(ExePath + "backup" + "\\" + FolderName + "\\" + "MobileEconomist.db");

                    if (File.Exists(ExePath + "backup" + "\\" + FolderName + "\\" + "options.xml"))
                        File.Delete(ExePath + "backup" + "\\" + FolderName + "\\" + "options.xml");

                    string[] LanguagesDir = System.IO.Directory.GetDirectories(ExePath + "backup" + "\\" + FolderName + "\\languages");
                    for (int i = 0; i < LanguagesDir.Length; i++)
                    {

                        int separatorIndex = LanguagesDir[i].LastIndexOfAny(new char[] { '\\', '/' });
                        string LName = LanguagesDir[i].Substring(separatorIndex + 1, LanguagesDir[i].Length - separatorIndex - 1);

                        if (File.Exists(ExePath + "backup" + "\\" + FolderName + "\\languages" + "\\" + LName + "\\" + LName + "_accounts.xml"))
                            File.Delete(ExePath + "backup" + "\\" + FolderName + "\\languages" + "\\" + LName + "\\" + LName + "_accounts.xml");
                        if (File.Exists(ExePath + "backup" + "\\" + FolderName + "\\languages" + "\\" + LName + "\\" + LName + "_expense_articles.xml"))
                            File.Delete(ExePath + "backup" + "\\" + FolderName + "\\languages" + "\\" + LName +
                                "\\" + LName + "_expense_articles.xml");
                        if (File.Exists(ExePath + "backup" + "\\" + FolderName + "\\languages" + "\\" + LName + "\\" + LName + "_income_articles.xml"))
                        {
                            File.Delete(ExePath + "backup" + "\\" + FolderName + "\\languages" + "\\" + LName + "\\" + LName + "_income_articles.xml");
                        }

                        // Throws if the language folder still holds other files. That skips the
                        // remaining languages and the languages folder, and the outer delete then
                        // fails too.
                        Directory.Delete(ExePath + "backup" + "\\" + FolderName + "\\languages" + "\\" + LName);
                    }
                    Directory.Delete(ExePath + "backup" + "\\" + FolderName + "\\languages");
                }
                catch
                {
                }
                Directory.Delete(ExePath + "backup" + "\\" + FolderName);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region MakeAutoBackup
        /// <summary>
        /// Makes at most one automatic backup per period chosen by backupType. If any backup_auto_
        /// folder falls in the current period, the method returns without backing up. Auto folders
        /// from other periods are deleted as the loop meets them. For backupType values without a
        /// case, every auto folder is deleted and a new one is made.
        /// </summary>
        private void MakeAutoBackup()
        {

            try
            {
                if (System.IO.Directory.Exists(ExePath + @"backup"))
                {
                    string[] Dirs = System.IO.Directory.GetDirectories(ExePath + @"backup");

                    for (int i = Dirs.Length - 1; i >= 0; i--)
                    {
                        DirectoryInfo di = new DirectoryInfo(Dirs[i]);
                        if (di.Name.StartsWith("backup_auto_"))
                        {
                            // Splitting "backup_auto_Y-M-D_h-m-s" on '_' puts "Y-M-D" at index 2.
                            string[] dateParts = di.Name.Split('_')[2].Split('-');
                            switch (backupType)
                            {
                                case BackupType.btMonth:
                                    // The string comparison works because MakeBackup and ToString
                                    // here both write unpadded numbers, so month 3 is "3" on both
                                    // sides.
                                    if ((dateParts[0] != System.DateTime.Now.Year.ToString()) || (dateParts[1] != System.DateTime.Now.Month.ToString()))
                                        DeleteBackupFolder(di.Name);
                                    else
                                        return;
                                    break;
                                case BackupType.btWeek:
                                    // Only the week numbers are compared, using the FirstDay rule
                                    // with Monday as the first day of the week.
                                    DateTime backupDate = new DateTime(Convert.ToInt32(dateParts[0]), Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[2]), 0, 0, 1);
                                    int currentWeek = (System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(
                                        System.DateTime.Now, CalendarWeekRule.FirstDay, DayOfWeek.Monday));
                                    int backupWeek = (System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(
                                        backupDate, CalendarWeekRule.FirstDay, DayOfWeek.Monday));
                                    if (currentWeek != backupWeek)
                                        DeleteBackupFolder(di.Name);
                                    else
                                        return;
                                    break;
                                case BackupType.btDay:
                                    if ((dateParts[0] != System.DateTime.Now.Year.ToString()) || (dateParts[1] != System.DateTime.Now.Month.ToString()) || (dateParts[2] != System.DateTime.Now.Day.ToString()))
                                        DeleteBackupFolder(di.Name);
                                    else
                                        return;
                                    break;
                                default:
                                    // backupType values without a case of their own delete every
                                    // auto backup found.
                                    DeleteBackupFolder(di.Name);
                                    break;
                            }
                        }
                    }
                }
                // Reached only when no auto backup from the current period was found. Any
                // exception above is swallowed, and then no backup is made.
                MakeBackup("auto_");
            }
            catch
            {
            }
        }
        #endregion

        #region MakeBackup
        /// <summary>
        /// Prefix is inserted after "backup_". "auto_" marks automatic backups, which
        /// MakeAutoBackup and GetRestoreInfo recognise. Returns false on the first failure and
        /// leaves any partly filled folder in place.
        /// </summary>
        private bool MakeBackup(string Prefix)
        {
            string path = "";
            DirectoryInfo di = null;
            try
            {
                // The date and time fields are not padded, so minute 5 is written as "5". Two
                // backups made in the same second get the same path, and the first copy then fails
                // because the file already exists.
                path = ExePath + "backup" + "\\" + "backup_" + Prefix + System.DateTime.Now.Year.ToString() +
                    "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Day.ToString() + "_" +
                    System.DateTime.Now.Hour.ToString() + "-" + System.DateTime.Now.Minute.ToString() + "-" +
                    System.DateTime.Now.Second.ToString();

                di = Directory.CreateDirectory(path);
                // Sets the attributes to plain Directory, which clears any other attribute flags
                // on the folder.
                di.Attributes = FileAttributes.Directory;
                if (di == null)
                    throw (new Exception());
                if (!di.Exists)
                    throw (new Exception());
                // The copies use fixed names, and a missing source file throws and makes the whole
                // backup return false.
                File.Copy(ExePath + "MobileEconomist.db", path + "\\" + "MobileEconomist.db");
                File.Copy(ExePath + "Options.xml", path + "\\" + "options.xml");
                string[] Languages = Directory.GetDirectories(ExePath + "languages");
                for (int i = 0; i < Languages.Length; i++)
                {
                    int idx = Languages[i].LastIndexOfAny(new char[] { '\\', '/' });
                    string LName = Languages[i].Substring(idx + 1, Languages[i].Length - idx - 1);
                    di = Directory.CreateDirectory(path + "\\" + "languages" + "\\" + LName);
                    if (di == null)
                        throw (new Exception());
                    if (!di.Exists)
                        throw (new Exception());
                    // Each language folder must hold all three XML files, or the backup fails.
                    File.Copy(ExePath + "languages" + "\\" + LName + "\\" + LName + "_accounts.xml", path + "\\" + "languages" + "\\" + LName + "\\" + LName + "_accounts.xml");

                    File.Copy(ExePath + "languages" + "\\" + LName + "\\" + LName + "_expense_articles.xml", path + "\\" + "languages" + "\\" + LName + "\\" + LName + "_expense_articles.xml");

                    File.Copy(ExePath + "languages" + "\\" + LName + "\\" + LName + "_income_articles.xml", path + "\\" + "languages" + "\\" + LName + "\\" + LName + "_income_articles.xml");
                }
                return true;
            }
            catch
            {
                return false;
            }

        }
        #endregion
        #endregion
        #region Vibrate
        /// <summary>
        /// Turns notification LED 1 on, blocks the calling thread for Interval milliseconds, then
        /// turns it off.
        /// </summary>
        private void DoVibrateProc(int Interval)
        {
            OpenNETCF.WindowsCE.Notification.Led led = new Led();
            led.SetLedStatus(1, OpenNETCF.WindowsCE.Notification.Led.LedState.On);
            Thread.Sleep(Interval);
            led.SetLedStatus(1, OpenNETCF.WindowsCE.Notification.Led.LedState.Off);
        }
        #endregion


        #region events

        private void MenuForm_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// The profiler log is saved before the try, so a failure there is not caught. The rest
        /// restores the orientation and the font smoothing setting saved at startup, and closes the
        /// database if it is open. Errors in those steps are ignored.
        /// </summary>
        private void MenuForm_Closed(object sender, EventArgs e)
        {
            profiler.Save(ExePath + "log.txt");
            try
            {
                // Set before Refresh, so the repaint happens with the flag already on.
                DoUnloadLoad = true;
                this.Refresh();
                SystemSettings.ScreenOrientation = OriginalOrientation;
                int vParam = 0;
                // Writes the saved FontSmoothing value back through SystemParametersInfo.
                SystemParametersInfo(SPI_SETFONTSMOOTHING, (uint)FontSmoothing, ref vParam, 0);
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                    Connection.Dispose();
                }
            }
            catch
            {
            }

        }

        #region overiding system keys
        /// <summary>
        /// F4 acts as a back-to-menu key. From any screen except the main menu or the first
        /// password screen, it clears the screen path and opens the main menu. Otherwise it closes
        /// the form.
        /// </summary>
        private void MenuForm_KeyUp(object sender, KeyEventArgs e)
        {
            string key = e.KeyCode.ToString();
            if (key == "F4")
            {
                // If ActiveScreen is null, the condition is false and the form closes.
                if ((ActiveScreen != null && ActiveScreen.Name != "MainMenuScreen")
                    && ActiveScreen.Name != "FirstPasswordScreen")
                {
                    ScreenPath.Clear();
                    NextScreen = this.LoadScreen("MainMenuScreen");
                    NextBitmap = NextScreen.GetScreen();
                    this.MakeContentScreen(NextBitmap, NextScreen);
                    this.OpenScreen(-1);
                }
                else
                    this.Close();
            }
        }
        #endregion
        #endregion
        #region CheckRegister
        /// <summary>
        /// Folds any int into a byte by taking its absolute value modulo 256, so 300 gives 44 and
        /// -5 gives 5. Math.Abs throws OverflowException for int.MinValue.
        /// </summary>
        private static byte MakeByte(int value)
        {
            value = Math.Abs(value);
            byte returnValue;
            if (value <= 255)
            {
               returnValue= Convert.ToByte(value);
            }
            else
            {
             returnValue=Convert.ToByte(value % 256);
            }
            return returnValue;
        }

        /// <summary>
        /// Changes the array in place and needs at least 13 bytes. For each of the four pairs,
        /// bytes 5 to 8 and 9 to 12 are swapped. The new lower byte is the old upper byte with its
        /// low four bits set, so 0x20 becomes 0x2F. The new upper byte is the old lower byte minus
        /// one, wrapping, since (x + 255) mod 256 turns 0 into 255.
        /// </summary>
        private static byte[] MixHardwareID2(byte[] HardwareID)
        {
            for (int i = 0; i < 4; i++)
            {
                byte tmp = MakeByte(HardwareID[i + 5] + 255);
                HardwareID[i + 5] = MakeByte(HardwareID[i + 9] | 15);
                HardwareID[i + 9] = tmp;
            }
            return HardwareID;
        }
        /// <summary>
        /// Builds the expected key from MakeSecretCode's string. It hashes the string's ASCII bytes
        /// with MyCrypto2, mixes them in the order 3, 1, 4, 2, and hashes them with MyCrypto1. The
        /// result is compared with Serial with its dashes removed. A mismatch or a blocked key
        /// clears Serial and returns false.
        /// </summary>
        internal static bool CheckSerial()
        {
            string sCode = MakeSecretCode();
            byte[] buff = MyCrypto2.Make(System.Text.ASCIIEncoding.ASCII.GetBytes(sCode));
            buff = MixHardwareID3(buff);
            buff = MixHardwareID1(buff);
            buff = MixHardwareID4(buff);
            buff = MixHardwareID2(buff);
            byte[] HardwareID = MyCrypto1.Make(buff);
            string key = "";
            for (int i = 0; i < HardwareID.Length; i++)
            {
                // The low four bits modulo 10 give a value from 0 to 9, which formats to one
                // digit. A byte of 0x3E has low bits 14 and yields "4".
                byte b = MakeByte((HardwareID[i] & 15) % 10);
                key += String.Format("{0:X}", b);
            }
            buff = null;
            if (key == MobileEconomist.MainForm.Serial.Replace("-", ""))
            {
                // BlockedSerials is searched as text for "_" followed by the key, so each blocked
                // key is expected to be preceded by an underscore.
                if (BlockedSerials.IndexOf("_" + key) == -1)
                    return true;
                else
                {
                    Serial = "";
                    return false;
                }
            }
            else
            {
                Serial = "";
                return false;
            }
        }
        /// <summary>
        /// The program counts as registered if the serial matches, or if the trial period has not
        /// yet expired.
        /// </summary>
        internal static bool CheckRegister()
        {
            return ((CheckSerial() || !IsTrialPeriodExpired()));
        }
        #endregion

        #region Startup operations
        private void MenuForm_Load(object sender, EventArgs e)
        {
            profiler.AddItem("MainForm load");
        }

        /// <summary>
        /// Runs on every activation, so the form is maximised again each time it returns to the
        /// foreground.
        /// </summary>
        private void MenuForm_Activated(object sender, EventArgs e)
        {
            profiler.AddItem("MainForm Activated - Start");
            this.WindowState = FormWindowState.Maximized;
            this.Refresh();
            profiler.AddItem("MainForm Activated - End");
            return;
        }
        #endregion

        #region MakeSecretCode
        /// <summary>
        /// Turns the device ID into a digit string. It hashes the ID with MyCrypto2, fits the
        /// result into 16 bytes by truncating or zero-padding, mixes it in the order 1, 2, 3, 4,
        /// and hashes it with MyCrypto1. The 16-byte buffer is required because MixHardwareID3
        /// writes index 15.
        /// </summary>
        private static string MakeSecretCode()
        {
            byte[] DevId = RestorePoint.GetDeviceID();
            DevId = MyCrypto2.Make(DevId);
            byte[] _DevId = new byte[16];
            for (int i = 0; i <= DevId.Length - 1 && i < _DevId.Length; i++)
            {
                _DevId[i] = (byte)DevId[i];
            }
            for (int i = DevId.Length; i < _DevId.Length; i++)
            {
                _DevId[i] = 0;
            }
            _DevId = MixHardwareID1(_DevId);
            _DevId = MixHardwareID2(_DevId);
            _DevId = MixHardwareID3(_DevId);
            _DevId = MixHardwareID4(_DevId);
            DevId = MyCrypto1.Make(_DevId);
            string key = "";
            for (int i = 0; i < DevId.Length; i++)
            {
                // Same digit mapping as in CheckSerial: the low four bits modulo 10 give one
                // character from 0 to 9.
                byte b = MakeByte((DevId[i]&15) % 10);
                key = key + String.Format("{0:X}", b);
            }
            _DevId = null;
            DevId = null;
            return key;
        }
        #endregion

        #region Hide the main form


        private void Minimize()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;/// Prevent resizing the form.
            #region Hide the main form.

            this.WindowState = FormWindowState.Normal;

            // When using ShowWindow(handle2, 0) to hide the app, the IP menu does not appear.
            // The form must be displayed and minimized for the IP menu to appear.

            ShowWindow(this.Handle, /* SW_MINIMIZE */ SW_MINIMIZED);

            #endregion


        }
        /// <summary>
        /// Stores the screen type and text in fields before MiscScreen is loaded, then clears the
        /// screen path and opens it. If LoadScreen returns null, nothing is shown.
        /// </summary>
        private void MakeMiscScreen(MiscScreenType screen_type, string text)
        {
            // clear the ScreenPathStack
            miscScreenType = screen_type;
            MiscScreenText = text;
            ScreenPath.Clear();
            ScreenClass sc = LoadScreen("MiscScreen");

            /* Trap the null errors from LoadScreen */

            if (sc != null)
            {
                DeleteScreenFromPath(this.ActiveScreen, sc);
                NextScreen = sc;
                NextBitmap = NextScreen.GetScreen();
                this.MakeContentScreen(NextBitmap, NextScreen);
                OpenScreen(1);
            }
        }
        #endregion
        #region Income articles
        /// <summary>
        /// A null item starts the search at IncomeRootArticles. index is a dash-separated path and
        /// is passed by ref so its first segment can be consumed. For "2-5-1", firstPart is "2" and
        /// index becomes "5-1". With no dash, or a dash at position 0, the whole string is
        /// firstPart and index is left as it is.
        /// </summary>
        private Item GetIncomeArticlesItem(Item item, ref string index)
        {
            Item retItem = null;
            if (item == null)
                item = IncomeRootArticles;
            if (item.Items.Count != 0)
            {
                int dashIndex = index.IndexOf("-");
                string firstPart = "";
                if (dashIndex <= 0)
                {
                    firstPart = index;
                }
                else
                {
                    firstPart = index.Substring(0, dashIndex);
                    index = index.Substring(dashIndex + 1);
                }
            }
            return retItem;
        }
        #endregion
    }
}
