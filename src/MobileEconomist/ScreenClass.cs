/*
 * Renders one application screen from its list of ScreenButton entries and answers lookups against
 * that layout. GetScreen paints a 240x320 canvas with a 26-pixel header band and draws each
 * button's images according to its pixel size. When MainForm.ScreenWidth is not 240, it stretches
 * the result to MainForm.ScreenWidth by MainForm.ScreenHeight. It then draws button text at the
 * final size through DrawTextButton. Button rectangles are stored without the header, so drawing,
 * hit testing and GetValueRectangles add 26 to their Y. Buttons must be filled before GetScreen,
 * which also updates the Locked flag of the buttons that lead to the listed screens.
 */
using System;
using System.Drawing;
using System.Collections;
using System.IO;
using OpenNETCF.Drawing.Imaging;


namespace MobileEconomist
{
	internal class ScreenClass
	{
		/// <summary>
		/// Joined directly to relative image paths, so it is expected to end with a directory
		/// separator; GetScreen drops its last character to reach the parent folder.
		/// </summary>
		internal string ExePath;
        /// <summary>
        /// Compared with "CalcScreen" in GetScreen to pick the special drawing of the c and x
        /// buttons.
        /// </summary>
        internal string Name;
		internal string ScreenValue = "";

		/// <summary>
		/// Holds ScreenButton objects; every member casts items back to ScreenButton, so anything
		/// else added here throws InvalidCastException on the next draw or lookup.
		/// </summary>
		internal ArrayList Buttons = new ArrayList();

		internal ScreenClass(string exePath)
		{
			ExePath = exePath;
		}

		/// <summary>
		/// Draws text as a shadowed label onto a copy of the button's image, then copies that image
		/// onto ScreenGraphics below the header, scaled by ScaleKoeff; with ScaleKoeff 2, bounds
		/// (10, 20, 70, 41) become destination (20, 92, 140, 82). Any exception is swallowed, so a
		/// missing image file simply draws nothing.
		/// </summary>
		internal void RedrawCalcXButton(Graphics ScreenGraphics,ScreenButton btn,string text,double ScaleKoeff)
		{
			try
			{
				// Backslashes in the stored path become the platform separator before loading.
				Bitmap bmp = new Bitmap((ExePath+btn.Image).Replace('\\', Path.DirectorySeparatorChar));
				Graphics buttonGraphics = Graphics.FromImage(bmp);
				SolidBrush shadowBrush = new SolidBrush(Color.DimGray);
				StringFormat format = new StringFormat();
				format.LineAlignment = StringAlignment.Center;
				format.Alignment = StringAlignment.Center;

				// Font size is 18 divided by MainForm.ScaleKoeff and truncated; 1.5 gives 12.
				Font font = new Font(MainForm.FontName,(int)(18/MainForm.ScaleKoeff),FontStyle.Regular);
				// A dim gray copy one pixel right and down, then white on top, forms the shadow;
				// the text box leaves 4 pixels free at the bottom of the image.
				buttonGraphics.DrawString(text.ToUpper(),font,shadowBrush,new Rectangle(1,1,btn.BoundsRect.Width,btn.BoundsRect.Height-4),format);
				buttonGraphics.DrawString(text.ToUpper(),font,MainForm.WhiteBrush,new Rectangle(0,0,btn.BoundsRect.Width,btn.BoundsRect.Height-4),format);
				font.Dispose();
				ScreenGraphics.DrawImage(bmp,new Rectangle((int)(btn.BoundsRect.X*ScaleKoeff),(int)((btn.BoundsRect.Y+26)*ScaleKoeff),(int)(btn.BoundsRect.Width*ScaleKoeff),(int)(btn.BoundsRect.Height*ScaleKoeff)),new Rectangle(0,0,btn.BoundsRect.Width,btn.BoundsRect.Height),GraphicsUnit.Pixel);
				format.Dispose();
				buttonGraphics.Dispose();
				shadowBrush.Dispose();
				bmp.Dispose();
			}
			catch{}
		}

        internal Bitmap GetScreen()
        {
            // Computed once per draw; it sets Locked both ways, so these buttons unlock again once
            // registration passes.
            bool IsUnRegistr = !MainForm.CheckRegister();

            // The layout is always built at 240x320 and only stretched afterwards.
            Bitmap screen = new Bitmap(240, 320);

            Graphics canvas = Graphics.FromImage(screen);
            canvas.Clear(System.Drawing.Color.White);

            SolidBrush headerBrush = new SolidBrush(Color.FromArgb(78, 142, 223));
            // The header band is 26 pixels high, which is the offset added to every button Y
            // below.
            canvas.FillRectangle(headerBrush, 0, 0, 240, 26);

            headerBrush.Dispose();

            // Native image drawing needs the device context, so it is held through the loop and
            // released only around GDI+ drawing in the final branch.
            IntPtr DC = canvas.GetHdc();

            for (int i = 0; i < Buttons.Count; i++)
            {
                ScreenButton btn = (ScreenButton)Buttons[i];
                // Buttons leading to these screens are locked whenever registration fails.
                if
                (
                    (
                        btn.NextScreen == "Report1IncomeScreen"
                        || btn.NextScreen == "Report2IncomeScreen"
                        || btn.NextScreen == "Report1ExpenseScreen"
                        || btn.NextScreen == "Report2ExpenseScreen"
                        || btn.NextScreen == "CompositeReportScreen"
                        || btn.NextScreen == "CompositeReportScreen"
                        || btn.NextScreen == "AccountsManagmentScreen"
                        || btn.NextScreen == "SelectCategoryTypeScreen"
                        || btn.NextScreen == "DataScreen"
                    )
                )
                {
                    btn.Locked = IsUnRegistr;
                }
                if
                (
                    btn.NextScreen == "TransferScreen"
                    || btn.NextScreen == "DepositeArticlesRootScreen"
                )
                {
                    btn.Locked = IsUnRegistr;
                }
                // Branches are chosen by exact pixel size and tried in this order, so a 70x37
                // button takes the height-37 branch; any unmatched size falls to the bitmap
                // branch.
                if (btn.BoundsRect.Width == 72 && btn.BoundsRect.Height == 90)
                {
                    OpenNETCF.Drawing.Imaging.RECT rect;
                    rect = new OpenNETCF.Drawing.Imaging.RECT(
                        btn.BoundsRect.X,
                        26 + btn.BoundsRect.Y,
                        btn.BoundsRect.X + 70,
                        26 + btn.BoundsRect.Y + 70);
                    // The shared 70x70 background is drawn first, then a 48x48 icon inset by 9
                    // pixels on top of it.
                    MainForm.MainButtonImage.Draw(DC, rect, null);
                    string newPath = ExePath;
                    // Images from the pack are resolved against the parent of ExePath: for
                    // "\A\B\", dropping the last character and cutting after the last separator
                    // gives "\A\".
                    if (btn.Image.StartsWith("MobileEconomistImagesPack"))
                    {
                        newPath = newPath.Substring(0, ExePath.Length - 1);
                        newPath = newPath.Substring(0, newPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                    }
                    try
                    {
                        // When the icon file is missing, the generic category icon from ExePath is
                        // drawn instead; load failures are swallowed and leave only the
                        // background.
                        if (!File.Exists(newPath + btn.Image))
                        {
                            MainForm.PNGImageFactory.CreateImageFromFile(ExePath + "Images\\System\\Category.png", out OpenNETCF.Drawing.Imaging.IImage MainButtonImageBig);
                            rect = new OpenNETCF.Drawing.Imaging.RECT(
                                btn.BoundsRect.X + 9,
                                26 + btn.BoundsRect.Y + 9,
                                btn.BoundsRect.X + 57,
                                26 + btn.BoundsRect.Y + 57);
                            MainButtonImageBig.Draw(DC, rect, null);
                            MainButtonImageBig = null;
                        }
                        else
                        {
                            MainForm.PNGImageFactory.CreateImageFromFile(newPath + btn.Image, out OpenNETCF.Drawing.Imaging.IImage MainButtonImageBig);
                            rect = new OpenNETCF.Drawing.Imaging.RECT(
                                btn.BoundsRect.X + 9,
                                26 + btn.BoundsRect.Y + 9,
                                btn.BoundsRect.X + 57,
                                26 + btn.BoundsRect.Y + 57);
                            MainButtonImageBig.Draw(DC, rect, null);
                            MainButtonImageBig = null;
                        }
                    }
                    catch { }
                    // The lock badge is 16x16, placed 7 pixels in from the right edge and 2 down
                    // from the top.
                    if (btn.Locked)
                    {
                        try
                        {
                            MainForm.PNGImageFactory.CreateImageFromFile(ExePath + "Images\\System\\locked.png", out OpenNETCF.Drawing.Imaging.IImage LockedImage);
                            rect = new OpenNETCF.Drawing.Imaging.RECT(
                                btn.BoundsRect.X + btn.BoundsRect.Width - 23,
                                26 + btn.BoundsRect.Y + 2,
                                btn.BoundsRect.X + btn.BoundsRect.Width - 7,
                                26 + btn.BoundsRect.Y + 18);
                            LockedImage.Draw(DC, rect, null);
                            LockedImage = null;
                        }
                        catch { }
                    }
                }
                else if (btn.BoundsRect.Height == 37)
                {
                    // An image path that is only the folder prefix means no image, so nothing is
                    // drawn for this button.
                    if (btn.Image == "Images\\")
                    {
                        continue;
                    }
                    try
                    {
                        MainForm.PNGImageFactory.CreateImageFromFile(ExePath + btn.Image, out OpenNETCF.Drawing.Imaging.IImage MainButtonImage);
                        OpenNETCF.Drawing.Imaging.RECT r = new OpenNETCF.Drawing.Imaging.RECT(
                            btn.BoundsRect.X,
                            26 + btn.BoundsRect.Y,
                            btn.BoundsRect.X + btn.BoundsRect.Width,
                            26 + btn.BoundsRect.Y + btn.BoundsRect.Height);
                        MainButtonImage.Draw(DC, r, null);
                    }
                    catch { }
                }
                else if (btn.BoundsRect.Width == 70 && btn.BoundsRect.Height == 41)
                {

                    OpenNETCF.Drawing.Imaging.RECT r = new OpenNETCF.Drawing.Imaging.RECT(
                        btn.BoundsRect.X,
                        26 + btn.BoundsRect.Y,
                        btn.BoundsRect.X + 70,
                        26 + btn.BoundsRect.Y + 41);
                    // The shared long-button background is drawn even when the overlay image is
                    // absent or fails to load.
                    MainForm.LongDigitButtonImage.Draw(DC, r, null);
                    if (btn.Image != "Images\\")
                    {
                        try
                        {
                            MainForm.PNGImageFactory.CreateImageFromFile(ExePath + btn.Image, out OpenNETCF.Drawing.Imaging.IImage LongMainButtonImage);
                            r = new OpenNETCF.Drawing.Imaging.RECT(
                                btn.BoundsRect.X,
                                26 + btn.BoundsRect.Y,
                                btn.BoundsRect.X + 70,
                                26 + btn.BoundsRect.Y + 41);
                            LongMainButtonImage.Draw(DC, r, null);
                        }
                        catch { }
                    }
                }
                else if (btn.BoundsRect.Width == 108 && btn.BoundsRect.Height == 41)
                {
                    // Wide buttons have no shared background, so a failed image load leaves this
                    // area blank.
                    OpenNETCF.Drawing.Imaging.RECT r = new OpenNETCF.Drawing.Imaging.RECT(
                        btn.BoundsRect.X,
                        26 + btn.BoundsRect.Y,
                        btn.BoundsRect.X + 108,
                        26 + btn.BoundsRect.Y + 41);
                    try
                    {
                        MainForm.PNGImageFactory.CreateImageFromFile(ExePath + btn.Image, out OpenNETCF.Drawing.Imaging.IImage WideMainButtonImage);
                        WideMainButtonImage.Draw(DC, r, null);
                    }
                    catch { }
                }
                else
                {
                    // GDI+ draws nothing on a Graphics while its device context is out.
                    canvas.ReleaseHdc(DC);
                    // On the calculator screen, digit buttons named c and x get their label drawn
                    // over the image at scale 1, because the whole canvas is stretched afterwards.
                    if (Name == "CalcScreen" && btn.ActionType == ActionTypes.Digit && (btn.Name == "c" || btn.Name == "x"))
                    {
                        RedrawCalcXButton(canvas, btn, btn.Name, 1);
                    }
                    else
                    {
                        // Drawn at its own pixel size, not stretched to BoundsRect.
                        Bitmap buttonBitmap = new Bitmap((ExePath + btn.Image).Replace('\\', Path.DirectorySeparatorChar));
                        canvas.DrawImage(buttonBitmap, btn.BoundsRect.X, 26 + btn.BoundsRect.Y);
                        buttonBitmap.Dispose();
                    }
                    // The context is taken back so the next button's native drawing works, and so
                    // the ReleaseHdc after the loop has a context to release.
                    DC = canvas.GetHdc();
                }
            }
            canvas.ReleaseHdc(DC);
            canvas.Dispose();

            // Stretching happens before any text is drawn, so labels are rendered at the final
            // resolution rather than scaled; if building the scaled bitmap fails, the 240x320
            // image is returned.
            if (MainForm.ScreenWidth != 240)
            {
                try
                {
                    Bitmap scaled = new Bitmap(MainForm.ScreenWidth, MainForm.ScreenHeight);
                    Graphics scaledGraphics = Graphics.FromImage(scaled);
                    scaledGraphics.DrawImage(screen, new Rectangle(0, 0, MainForm.ScreenWidth, MainForm.ScreenHeight), new Rectangle(0, 0, 240, 320), GraphicsUnit.Pixel);
                    scaledGraphics.Dispose();
                    screen.Dispose();
                    screen = scaled;
                }
                catch { }
            }

            Graphics gr = Graphics.FromImage(screen);

            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Center;

            SolidBrush DimGrayBrush = new SolidBrush(Color.DimGray);

            // The text pass covers every button with non-empty Text, including locked ones, and
            // shares one StringFormat whose settings DrawTextButton changes from call to call.
            for (int i = 0; i < Buttons.Count; i++)
            {
                ScreenButton btn = (ScreenButton)Buttons[i];
                if (btn.Text != "") DrawTextButton(gr, btn, sf, DimGrayBrush);
            }

            DimGrayBrush.Dispose();
            sf.Dispose();
            gr.Dispose();

            return screen;
        }

        /// <summary>
        /// Draws a button's text in one of four styles, checked in order: DigitDraw, MonthDraw,
        /// KeyDraw, then caption. The first three draw a dim gray copy one pixel down and right
        /// before the white text. Positions are layout coordinates times MainForm.ScaleKoeff, and
        /// any exception, such as indexing an empty word, is swallowed and stops further drawing.
        /// </summary>
        internal void DrawTextButton(Graphics gr, ScreenButton btn, StringFormat sf, SolidBrush DimGrayBrush)
        {
            try
            {
                // The shadow rectangle sits one pixel right and down of r2; both are 3 pixels
                // smaller than the button.
                Rectangle r = new Rectangle(
                (int)((1 + btn.BoundsRect.X) * MainForm.ScaleKoeff),
                (int)((27 + btn.BoundsRect.Y) * MainForm.ScaleKoeff),
                (int)((btn.BoundsRect.Width - 3) * MainForm.ScaleKoeff),
                (int)((btn.BoundsRect.Height - 3) * MainForm.ScaleKoeff)
                );
                Rectangle r2 = new Rectangle(
                (int)((btn.BoundsRect.X) * MainForm.ScaleKoeff),
                (int)((26 + btn.BoundsRect.Y) * MainForm.ScaleKoeff),
                (int)((btn.BoundsRect.Width - 3) * MainForm.ScaleKoeff),
                (int)((btn.BoundsRect.Height - 3) * MainForm.ScaleKoeff)
                );
                if (btn.DigitDraw)
                {
                    sf.Alignment = StringAlignment.Center;
                    gr.DrawString(MainForm.GetWord(btn.Text), MainForm.Font16, DimGrayBrush, r, sf);
                    gr.DrawString(MainForm.GetWord(btn.Text), MainForm.Font16, MainForm.WhiteBrush, r2, sf);
                    return;
                }
                // Alignment is not set here, so it keeps whatever the last call left in sf, which
                // is Near after a KeyDraw button.
                if (btn.MonthDraw)
                {
                    string s = MainForm.GetWord("_Month" + btn.Text);
                    // The first letter is upper-cased and the rest kept, so "may" becomes "May".
                    s = s[0].ToString().ToUpper() + s.Substring(1, s.Length - 1);
                    gr.DrawString(s, MainForm.Font10, DimGrayBrush, r, sf);
                    gr.DrawString(s, MainForm.Font10, MainForm.WhiteBrush, r2, sf);
                    return;
                }
                // The first character is drawn large at 5 pixels in, the rest small at 19 across
                // and 9 down; for Text "2abc" this draws "2" and "abc", or "ABC" while
                // MainForm.ShiftState is set.
                if (btn.KeyDraw)
                {
                    string s = btn.Text;
                    sf.Alignment = StringAlignment.Near;
                    gr.DrawString(s[0].ToString(), MainForm.Font16, DimGrayBrush, (btn.BoundsRect.X + 5 + 1) * MainForm.ScaleKoeff, (26 + btn.BoundsRect.Y + 5 + 1) * MainForm.ScaleKoeff);
                    gr.DrawString(s[0].ToString(), MainForm.Font16, MainForm.WhiteBrush, (btn.BoundsRect.X + 5) * MainForm.ScaleKoeff, (26 + btn.BoundsRect.Y + 5) * MainForm.ScaleKoeff);
                    s = s.Substring(1);
                    // Upper-cases one character per step, which gives the same result as
                    // upper-casing the whole remainder.
                    if (MainForm.ShiftState) for (int i = 0; i < s.Length; i++) s = s.Substring(0, i) + s[i].ToString().ToUpper() + s.Substring(i + 1, s.Length - i - 1);
                    gr.DrawString(s, MainForm.Font10, DimGrayBrush, (btn.BoundsRect.X + 19 + 1) * MainForm.ScaleKoeff, (26 + btn.BoundsRect.Y + 9 + 1) * MainForm.ScaleKoeff);
                    gr.DrawString(s, MainForm.Font10, MainForm.WhiteBrush, (btn.BoundsRect.X + 19) * MainForm.ScaleKoeff, (26 + btn.BoundsRect.Y + 9) * MainForm.ScaleKoeff);
                    return;
                }
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                // NoClip set here stays on sf for later buttons in the same pass.
                sf.FormatFlags = StringFormatFlags.NoClip;
                Rectangle captionRect = btn.BoundsRect;
                // The caption sits in a 15-pixel strip 6 pixels below the button, 2 pixels
                // narrower than it, and is passed through MainForm.ScaleRect.
                captionRect = MainForm.ScaleRect(new Rectangle(captionRect.X, captionRect.Y + captionRect.Height + 6, captionRect.Width - 2, 15));

                // Disabled wins over selected, so a button that is both is drawn gray.
                SolidBrush textBrush = MainForm.BlackBrush;
                if (btn.Selected) textBrush = MainForm.BlueBrush;
                if (!btn.Enabled) textBrush = MainForm.GrayBrush;
                gr.DrawString(btn.Text, MainForm.Font10, textBrush, captionRect, sf);
            }
            catch { }

        }

		internal void MakeScreenContent()
		{
			
		}

		/// <summary>
		/// Collects the rectangles of value and table areas, matched by exact button name, in
		/// Buttons order and moved down 26 into screen coordinates; returns an empty list when none
		/// match.
		/// </summary>
		internal ArrayList GetValueRectangles()
		{
			ArrayList resalt = new ArrayList();
			for(int i=0;i<Buttons.Count;i++)
			{
				ScreenButton btn = (ScreenButton)Buttons[i];
				if(btn.Name=="Value" || btn.Name=="IncomeHistoryTable" || btn.Name=="ExpenseHistoryTable" || btn.Name=="DepositeHistoryTable" || btn.Name=="DebtsHistoryTable" || btn.Name=="IncomeReportTable" || btn.Name=="TransfersHistoryTable" || btn.Name=="ExpenseReportTable" || btn.Name=="DataRestoreTable" || btn.Name=="CompositeReportTable" || btn.Name=="AllHistoryTable" || btn.Name=="FindHistoryTable")
				{
					// Rectangle is a struct, so moving this copy leaves the button's BoundsRect
					// unchanged.
					Rectangle rect = btn.BoundsRect;
					rect.Y = rect.Y + 26;
					resalt.Add(rect);

				}
			}
			return resalt;
		}

		/// <summary>
		/// Returns the first button whose Name matches exactly, or null.
		/// </summary>
		internal MobileEconomist.ScreenButton GetButtonByName(string buttonName)
		{
			ScreenButton resalt=null;
			for(int i=0;i<Buttons.Count;i++)
			{
				ScreenButton btn = (ScreenButton)Buttons[i];
				if(btn.Name==buttonName)
				{
					resalt = btn;
					break;
				}
			}
			return resalt;
		}

		/// <summary>
		/// Hit test in unscaled 240x320 coordinates that include the header. The loop does not stop
		/// at a match, so where buttons overlap, the last one in Buttons is returned, which is also
		/// the one GetScreen draws last. Returns null when no button contains the point.
		/// </summary>
		internal ScreenButton GetButtonAt (int X, int Y)
		{
			ScreenButton resalt=null;
			for(int i=0;i<Buttons.Count;i++)
			{
				ScreenButton btn = (ScreenButton)Buttons[i];
				Rectangle r = btn.BoundsRect;
				r.Y = r.Y + 26;
				if(r.Contains(X,Y))
				{
					resalt = btn;
				}
			}
			return resalt;
		}
		
		
	}
}
