/*
 * Builds the paged picker screens for category images, currencies and languages, and handles drag
 * scrolling on the report screen. Each picker takes its page number from the digits after its
 * screen-name prefix. It fills the page with one button per entry in that page's slice, then adds
 * a Back button. A More button pointing at the next page's name is added only while entries
 * remain. Any exception while building makes the builder return null instead of a screen. The file
 * also holds the report item comparer, a byte-shuffling helper for the hardware ID, Dispose and
 * the designer's form setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Text;
using System.Drawing;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.IO;
using OpenNETCF.Threading;
using System.Collections;
using Microsoft.WindowsCE.Forms;


namespace MobileEconomist
{
    partial class MainForm : Form
    {
        /// <summary>
        /// Page n shows MainImagesDir entries 6n to 6n+5, so "ImagesScreen2" covers indexes 12 to
        /// 17. Each image button keeps the full file path as Name and a path relative to ExePath as
        /// Image, and carries SetCategoryImage and NextScreen for the caller's next step.
        /// </summary>
        private ScreenClass MakeImageSelectScreen(String ScreenName, String NextScreen)
        {
            try
            {
                ScreenClass scr = new ScreenClass(ExePath);
                scr.Name = ScreenName;
                // A name whose remainder is not a number throws here, and the catch turns that
                // into a null screen.
                Int32 RealScreenNumber = Convert.ToInt32(ScreenName.Replace("ImagesScreen", ""));
                for (Int32 i = 0; i < MainImagesDir.Length; i++)
                {
                    // Files that no longer exist are skipped, so a page can hold fewer than six
                    // images while the More check below still counts them.
                    if ((i >= RealScreenNumber * 6) && (i <= RealScreenNumber * 6 + 6 - 1))
                        if (File.Exists(MainImagesDir[i]))
                        {
                            ScreenButton sb = new ScreenButton(scr);
                            sb.Name = MainImagesDir[i];
                            sb.ActionType = ActionTypes.SetCategoryImage;
                            sb.NextScreen = NextScreen;
                            sb.AutoPosButton = true;
                            sb.Text = "";
                            String RelativePath = "";
                            if (MainImagesDir[i].IndexOf("MobileEconomistImagesPack") != -1)
                                RelativePath = "MobileEconomistImagesPack\\";
                            else
                                RelativePath = "Images\\user\\";
                            sb.Image = RelativePath + MainImagesDir[i].Substring(MainImagesDir[i].LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                            sb.BoundsRect.Width = 72;
                            sb.BoundsRect.Height = 90;
                            scr.Buttons.Add(sb);
                        }
                }
                // Back is added after the image buttons, so it follows them in Buttons when
                // ArrangeButtons lays the page out.
                ScreenButton sb1 = new ScreenButton(scr);
                sb1.ActionType = ActionTypes.PreviousScreen;
                sb1.Image = "Images\\System\\Back.png";
                sb1.Text = GetWord("_Back");
                sb1.BoundsRect.Width = 72;
                sb1.BoundsRect.Height = 90;
                scr.Buttons.Add(sb1);
                // With 14 images, page 1 (indexes 6 to 11) gets More pointing at "ImagesScreen2",
                // because 12 < 14. Page 2 gets none, because 18 >= 14.
                if (RealScreenNumber * 6 + 6 < MainImagesDir.Length)
                {
                    sb1 = new ScreenButton(scr);
                    sb1.ActionType = ActionTypes.MakeScreen;
                    sb1.Image = "Images\\System\\More.png";
                    sb1.Text = GetWord("_More");
                    sb1.BoundsRect.Width = 72;
                    sb1.BoundsRect.Height = 90;
                    sb1.NextScreen = "ImagesScreen" + (RealScreenNumber + 1).ToString();
                    scr.Buttons.Add(sb1);
                }
                // These buttons are given sizes but no X or Y, so their placement is left to
                // ArrangeButtons.
                ArrangeButtons(scr);
                return scr;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Shows four CurrencyTable lines per page as fixed-position digit-style buttons. This
        /// builder never calls ArrangeButtons, so every X and Y is set here.
        /// </summary>
        private ScreenClass MakeCurrencyScreen(String ScreenName, String NextScreen)
        {
            try
            {
                ScreenClass scr = new ScreenClass(ExePath);
                scr.Name = ScreenName;
                Int32 RealScreenNumber = Convert.ToInt32(ScreenName.Replace("CurrencyScreen", ""));
                Int32 ButtonNumber = 0;
                for (Int32 i = 0; i < CurrencyTable.Count; i++)
                {
                    if ((i >= RealScreenNumber * 4) && (i <= RealScreenNumber * 4 + 4 - 1))
                    {
                        ScreenButton currencyButton = new ScreenButton(scr);
                        // Each line is split at its first '='. For example "_USD = Dollar" gives
                        // Name "USD" (spaces trimmed, underscores removed) and Text "Dollar". A
                        // line without '=' makes Substring throw, and the whole screen comes back
                        // null.
                        currencyButton.Name = CurrencyTable[i].Substring(0, CurrencyTable[i].IndexOf("=")).Trim(new char[] { ' ' }).Replace("_", "");
                        currencyButton.ActionType = ActionTypes.SetCurrency;
                        currencyButton.AutoPosButton = false;
                        currencyButton.Text = CurrencyTable[i].Substring(CurrencyTable[i].IndexOf("=") + 1).Trim(new char[] { ' ' });
                        currencyButton.Image = "Images\\System\\Digit.png";
                        currencyButton.DigitDraw = true;
                        currencyButton.BoundsRect.X = 158;
                        currencyButton.NextScreen = NextScreen;
                        // The buttons stack in a column at X 158 with a 46-pixel pitch (40 high
                        // plus a 6 gap), at Y 10, 56, 102 and 148.
                        currencyButton.BoundsRect.Y = 10 + ButtonNumber * (40 + 6);
                        currencyButton.BoundsRect.Width = 70;
                        currencyButton.BoundsRect.Height = 40;
                        scr.Buttons.Add(currencyButton);
                        ButtonNumber++;
                    }
                }
                ScreenButton backButton = new ScreenButton(scr);
                backButton.ActionType = ActionTypes.PreviousScreen;
                backButton.Image = "Images\\System\\Back.png";
                backButton.Text = GetWord("_Back");
                backButton.BoundsRect.X = 88;
                backButton.BoundsRect.Y = 200 + 3;
                backButton.BoundsRect.Width = 72;
                backButton.BoundsRect.Height = 90;
                scr.Buttons.Add(backButton);
                // When More is added, Back moves from X 88 to 32 and More goes to 136, so the two
                // buttons sit side by side. Without More, Back stays alone at 88.
                if (RealScreenNumber * 4 + 4 < CurrencyTable.Count)
                {
                    ScreenButton moreButton = new ScreenButton(scr);
                    moreButton.ActionType = ActionTypes.MakeScreen;
                    moreButton.Image = "Images\\System\\More.png";
                    moreButton.Text = GetWord("_More");
                    backButton.BoundsRect.X -= 56;
                    moreButton.BoundsRect.X = backButton.BoundsRect.X + 104;
                    moreButton.BoundsRect.Y = 200 + 3;
                    moreButton.BoundsRect.Width = 72;
                    moreButton.BoundsRect.Height = 90;
                    moreButton.NextScreen = "CurrencyScreen" + (RealScreenNumber + 1).ToString();
                    scr.Buttons.Add(moreButton);
                }
                return scr;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A subdirectory of "languages" counts only when it contains "&lt;dir&gt;_data.ini".
        /// ButtonNumber counts only those qualifying folders, so paging (six per page) and the More
        /// check ignore folders without the file.
        /// </summary>
        private ScreenClass MakeLanguagesScreen(String ScreenName)
        {
            try
            {
                ScreenClass scr = new ScreenClass(ExePath);
                scr.Name = ScreenName;
                String[] Dirs = Directory.GetDirectories(ExePath + "languages");
                Int32 RealScreenNumber = Convert.ToInt32(ScreenName.Replace("LanguagesScreen", ""));
                Int32 ButtonNumber = 0;
                for (Int32 i = 0; i < Dirs.Length; i++)
                {
                    DirectoryInfo DI = new DirectoryInfo(Dirs[i]);
                    if (File.Exists(Dirs[i] + "\\" + DI.Name + "_data.ini"))
                    {
                        if ((ButtonNumber >= RealScreenNumber * 6) && (ButtonNumber <= RealScreenNumber * 6 + 6 - 1))
                        {
                            #region Создаем кнопку для языка
                            ScreenButton sb = new ScreenButton(scr);
                            sb.Name = DI.Name;
                            sb.ActionType = ActionTypes.ChangeLanguage;
                            sb.AutoPosButton = true;

                            #region Читаем мета-данные для имени этого языка
                            // Only the first 128 bytes are read. The text is decoded from offset
                            // 2, skipping the first two bytes. The first line with its brackets
                            // removed becomes the button label, so "[English]" shows as "English".
                            FileStream FS = new FileStream(Dirs[i] + "\\" + DI.Name + "_data.ini", FileMode.Open);
                            Byte[] ArrByte = new byte[128];
                            FS.Read(ArrByte, 0, 128);
                            FS.Close();
                            String headText = (Encoding.UTF8.GetString(ArrByte, 2, 125)).Replace("\r", "");
                            String[] headLines = headText.Split(new char[] { '\n' });
                            #endregion

                            sb.Text = headLines[0].Replace("[", "").Replace("]", "");

                            // смотрим нет ли у нас для этого языка картинки
                            if (File.Exists(Dirs[i] + "\\" + DI.Name + "_image.png"))
                            {
                                // The 72x90 size is set only when "<dir>_image.png" exists. A
                                // language without an image gets a text-only button with whatever
                                // default bounds the Rectangle has.
                                sb.Image = "languages\\" + sb.Name + "\\" + DI.Name + "_image.png";
                                sb.BoundsRect.Width = 72;
                                sb.BoundsRect.Height = 90;
                            }
                            scr.Buttons.Add(sb);
                            #endregion
                        }
                        ButtonNumber++;
                    }
                }
                ScreenButton sb1 = new ScreenButton(scr);
                sb1.ActionType = ActionTypes.PreviousScreen;
                sb1.Image = "Images\\System\\Back.png";
                sb1.Text = GetWord("_Back");
                sb1.BoundsRect.Width = 72;
                sb1.BoundsRect.Height = 90;
                scr.Buttons.Add(sb1);
                // With seven qualifying languages, page 0 covers counts 0 to 5, and 6 < 7 adds
                // More to "LanguagesScreen1".
                if (RealScreenNumber * 6 + 6 < ButtonNumber)
                {
                    sb1 = new ScreenButton(scr);
                    sb1.ActionType = ActionTypes.MakeScreen;
                    sb1.Image = "Images\\System\\More.png";
                    sb1.Text = GetWord("_More");
                    sb1.BoundsRect.Width = 72;
                    sb1.BoundsRect.Height = 90;
                    sb1.NextScreen = "LanguagesScreen" + (RealScreenNumber + 1).ToString();
                    scr.Buttons.Add(sb1);
                }
                ArrangeButtons(scr);
                return scr;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only the vertical position is tracked. It is scaled to a 320-line logical height by
        /// integer division, so on a 640-pixel screen the factor is 2 and a raw Y of 400 becomes
        /// 200.
        /// </summary>
        private void MenuForm_MouseMove(object sender, MouseEventArgs e)
        {
            MouseMovePos.Y = e.Y / (ScreenHeight / 320);
            if (ActiveScreen != null)
            {
                if (ActiveScreen.Name == "CompositeReportScreen") // перетаскивание есть только на экране отчета
                {
                    // Dragging starts only if the press began inside the screen's first value
                    // rectangle and the finger has then moved more than 12 logical pixels
                    // vertically. This handler never clears StartDrag.
                    Rectangle r = (Rectangle)(ActiveScreen.GetValueRectangles()[0]);
                    if (r.Contains(MouseDownPos.X, MouseDownPos.Y))
                    {
                        if (Math.Abs(MouseDownPos.Y - MouseMovePos.Y) > 12)
                        {
                            StartDrag = true;
                        }
                    }

                    if (StartDrag)
                    {
                        // The last three Y positions and their tick counts go into slots that
                        // cycle through indexes 0, 1 and 2, overwriting the oldest.
                        MousePosList[MouseMoveCursorPos] = MouseMovePos.Y;
                        MouseMoveCursorPos++;
                        if (MouseMoveCursorPos > 2)
                            MouseMoveCursorPos = 0;
                        MouseMoveTicksList[MouseMoveTicksPos] = Environment.TickCount;
                        MouseMoveTicksPos++;
                        if (MouseMoveTicksPos > 2)
                            MouseMoveTicksPos = 0;
                        // Moving the finger up increases ScrollOffset. Resetting MouseDownPos.Y
                        // afterwards makes the next move add only its own delta.
                        ScrollOffset += MouseDownPos.Y - MouseMovePos.Y;
                        MouseDownPos.Y = MouseMovePos.Y;
                        InvalidateScreen();
                    }
                }
            }
        }

        /// <summary>
        /// Orders only by value, largest first. The category name plays no part, and List.Sort is
        /// not stable, so items with equal values keep no guaranteed relative order.
        /// </summary>
        class ReportItemComparer : IComparer<ReportItem>
        {
            #region IComparer<ReportItem> Members

            /// <summary>
            /// Sorts by value in descending order; equal values compare equal.
            /// </summary>
            public int Compare(ReportItem x, ReportItem y)
            {
                if (x.value == y.value)
                    return 0;
                if (x.value > y.value)
                    return -1;
                else
                    return 1;
            }

            #endregion
        }

        /// <summary>
        /// One report row: a category's display name and its numeric total, which
        /// ReportItemComparer uses to order rows.
        /// </summary>
        class ReportItem
        {
            public String category_name;
            public Double value;
        }

        /// <summary>
        /// Shuffles the array in place and returns the same array, so it needs at least five bytes.
        /// Byte 1 takes MakeByte of (byte 4 + 1) OR 170, and byte 4 takes the old byte 1. Byte 3
        /// takes MakeByte of (byte 3 + 5) AND 170, and byte 2 takes the old byte 3, so the old byte
        /// 2 is lost. For byte 4 = 1, the value passed to MakeByte is 2 | 170 = 172.
        /// </summary>
        static Byte[] MixHardwareID1(Byte[] HardwareID)
        {
            Byte temp = MakeByte((HardwareID[4] + 1) | 170);
            HardwareID[4] = HardwareID[1];
            HardwareID[1] = temp;

            temp = MakeByte((HardwareID[3] + 5) & 170);
            HardwareID[2] = HardwareID[3];
            HardwareID[3] = temp;
            return HardwareID;
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer's components container only on an explicit dispose, then lets
            // the base form release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.SuspendLayout();
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "MobileEconomist";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.MenuForm_Load);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MenuForm_MouseUp);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MenuForm_Paint);
            this.Closed += new System.EventHandler(this.MenuForm_Closed);
            this.Activated += new System.EventHandler(this.MenuForm_Activated);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MenuForm_MouseDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MenuForm_KeyUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MenuForm_MouseMove);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MenuForm_KeyDown);
            this.ResumeLayout(false);
        }
        #endregion

        #endregion
    }
}
