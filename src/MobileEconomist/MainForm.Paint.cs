/*
 * Paints the form: each screen is a prepared bitmap in ActiveBitmap, and this handler adds the
 * text, lists, charts and masks that depend on the current data. A paint first handles a pending
 * PartUpdateRect strip, the closing screen or the one-time startup. While HideTimer runs it draws
 * a slide between ActiveBitmap and NextBitmap instead. Otherwise it copies ActiveBitmap, draws the
 * section matching ActiveScreen.Name onto the copy, and places the copy according to
 * wideScreenType, with an account panel below the screen in balance mode. The end of the first
 * full paint loads user data, and form fields such as ScrollOffset, DoLoad and
 * NeedBotomPanelUpdate are updated along the way.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace MobileEconomist
{
	internal partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Runs for each paint of the form, whether it comes from Invalidate or from the system.
		/// The branches are tried in a fixed order, and several of them return early: a pending
		/// PartUpdateRect strip, the closing screen and a running slide each end the paint before
		/// the full frame is built. The startup block does not return, so the first paint goes on
		/// to draw the screen if ActiveBitmap is already set. Layout numbers throughout are base
		/// units multiplied by ScaleKoeff, so with ScaleKoeff 2 a width of 240 becomes 480 pixels.
		/// </summary>
		private void MenuForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
      // Folder prefix for item images. It is set just before each image load whose path depends on
      // whether the image name belongs to the images pack.
      string imageFolder = "";
			// Marks the start of the paint in the profiler; the Start and End label pairs below
			// bracket the startup steps.
			profiler.AddItem("MainForm Paint - Start");
			int yPos;

			// A non-zero PartUpdateRect width asks for just that strip to be refreshed. The
			// rectangle is copied from ActiveBitmap as it stands, with none of the overlays drawn
			// further down, and the paint ends. Because this path never rebuilds ActiveBitmap, the
			// change to be shown must already be drawn into it.
			if(PartUpdateRect.Width != 0)
			{
			  	// The vertical offset that centres a ScreenHeight-tall image in the form. For a
			  	// 400-pixel form and a 320-pixel screen it is (400 - 320) / 2 = 40, and when the
			  	// two heights match it is 0. Integer division drops an odd pixel, so a 401-pixel
			  	// form also gives 40.
			  	yPos = (this.Height - ScreenHeight) / 2;

        // In balance mode the screen is drawn from the top and the panel fills the space below it.
        // The PIN screen stays centred because it is drawn split around the gap (see the end of
        // this method). In white mode every screen is drawn from the top.
        if(wideScreenType == WideScreenType.wstBalance)
        {
          if(ActiveScreen.Name != "FirstPasswordScreen")
          {
            yPos = 0;
          }
        }
        if(wideScreenType == WideScreenType.wstWhite)
        {
          yPos = 0;
        }

			  // The source rectangle is in bitmap coordinates, and the destination point adds yPos
			  // to its top. A strip at bitmap row 100 therefore lands on form row 140 when yPos is
			  // 40 and the screen is centred.
			  e.Graphics.DrawImage(ActiveBitmap, PartUpdateRect.Left, yPos + PartUpdateRect.Top, PartUpdateRect, GraphicsUnit.Pixel);
				// Zeroing the width consumes the request, so the next paint builds the full frame
				// unless the width is set again.
				PartUpdateRect.Width = 0;
				// Blocks the UI thread for 60 ms after the strip is shown; any input or timer
				// message waits until it returns.
				System.Threading.Thread.Sleep(60);
				return;
			}
			Bitmap destBitmap;
			string connectionString;
      Graphics gMain;
			// One StringFormat is shared by every section. Each section sets Alignment and
			// LineAlignment before drawing, so values left by an earlier section do not decide the
			// layout. FormatFlags, once a section sets it to NoClip, is not reset later in the
			// same paint.
			StringFormat sf = new StringFormat();
			OpenNETCF.Drawing.Imaging.IImage image;
			OpenNETCF.Drawing.Imaging.RECT destRect;
			IntPtr hdc;
			string fileName;

			// Closing screen, selected by DoUnloadLoad: a black form, the logo in the bottom-right
			// corner and the localized closing text. Nothing else is drawn and the method returns.
			if(DoUnloadLoad)
			{
				e.Graphics.Clear(Color.Black);
				PNGImageFactory.CreateImageFromFile(ExePath + "Images\\System\\logo.png", out image);
				// The OpenNETCF RECT takes left, top, right and bottom, not a width and height.
				// The logo box is 48 base units square and sits in the form's bottom-right corner:
				// with ScaleKoeff 1 on a 240 by 320 form it spans (192, 272) to (240, 320).
				destRect = new OpenNETCF.Drawing.Imaging.RECT(this.Width - (int)(48 * ScaleKoeff), this.Height - (int)(48 * ScaleKoeff), this.Width, this.Height);
				// While a device context is taken from a Graphics object, that object cannot be
				// drawn on through its own methods, so the HDC is released before the DrawString
				// below.
				hdc = e.Graphics.GetHdc();
				image.Draw(hdc, destRect, null);
				e.Graphics.ReleaseHdc(hdc);
				hdc = IntPtr.Zero;
				image = null;
        
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
				// The text is centred in a 240 by 320 base-unit box at the origin, which ignores
				// both the form's real size and yPos.
				e.Graphics.DrawString(GetWord("_Closing") + "...", Font8, WhiteBrush, new Rectangle(0, 0, (int)(240 * ScaleKoeff), (int)(320 * ScaleKoeff)), sf);

				sf.Dispose();
				return;
			}

			// First paint. DoLoad is set before anything else, so the Invalidate at the end of
			// this block, and every later paint, skips the startup work. The block draws a splash
			// on a black form and loads the language table, the main configuration and the
			// database. It then falls through to the normal drawing below.
			if(!DoLoad)
			{
				profiler.AddItem("MainForm Paint - DoLoad - Start");
				DoLoad = true;
        e.Graphics.Clear(Color.Black);
        
        // A per-language splash is preferred, found under ExePath as
        // languages\<code>\<code>_about.png; for Language "en" that is languages\en\en_about.png.
        // If that file is missing, the shared about.png from Images\System is used.
        fileName = ExePath + "languages\\" + Language + "\\" + Language + "_about.png";
        if(!File.Exists(fileName))
        {
          fileName = ExePath + "Images\\System\\about.png";  
        }
        PNGImageFactory.CreateImageFromFile(fileName, out image);
				int aboutLeft = (int)(16 * ScaleKoeff);
				int aboutTop = (int)(91 * ScaleKoeff);
				// The splash box is 208 by 138 base units with its corner at (16, 91); with
				// ScaleKoeff 1 the RECT is (16, 91, 224, 229).
				destRect = new OpenNETCF.Drawing.Imaging.RECT(aboutLeft, aboutTop, aboutLeft + (int)(208 * ScaleKoeff), aboutTop + (int)(138 * ScaleKoeff));
				hdc = e.Graphics.GetHdc();
				image.Draw(hdc, destRect, null);
				e.Graphics.ReleaseHdc(hdc);
				hdc = IntPtr.Zero;
				image = null;
        
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
				profiler.AddItem("MainForm Paint - LoadLanguageTable - Start");
				// The language table must be loaded before the GetWord call just below, so that
				// the loading text is already translated.
				LoadLanguageTable();
				profiler.AddItem("MainForm Paint - LoadLanguageTable - End");
				
				// The loading text is centred in the lower band of the 240 by 320 base layout,
				// from base row 180 down to 320.
				e.Graphics.DrawString(GetWord("_Loading") + "...", Font8, WhiteBrush, new Rectangle(0, (int)(180 * ScaleKoeff), (int)(240 * ScaleKoeff), (int)(140 * ScaleKoeff)), sf);
        
				profiler.AddItem("MainForm Paint - DoLoad - End");
				profiler.AddItem("MainForm Paint - LoadMainConfig - Start");
				LoadMainConfig();
				profiler.AddItem("MainForm Paint - LoadMainConfig - End");
        
				connectionString = "Data Source = " + ExePath + "MobileEconomist.db";
				// MakeAutoBackup is called before ConnectToDatabase, so it runs before this method
				// opens the database named in the connection string.
				MakeAutoBackup();
				ConnectToDatabase(connectionString);
				
				// NeedBotomPanelUpdate is raised here and cleared only when the balance-mode panel
				// is drawn with account data. Invalidate then queues a second paint, which finds
				// DoLoad already set.
				NeedBotomPanelUpdate = true;
				this.Invalidate();
			}

			profiler.AddItem("MainForm Paint - MainDrawing");

			// During a slide transition both the outgoing and the incoming bitmap are drawn, side
			// by side. SlideOffset is the current offset, and the sign of ScreenChangeMode
			// sets which side the new screen comes in from.
			if(HideTimer.Enabled)
			{
				// Example: with ScreenWidth 240, ScreenChangeMode 1 and SlideOffset -100, the old
				// screen is drawn at x = -100 and the new one at 240 - 100 = 140. With
				// ScreenChangeMode -1 the new one is drawn at -240 - 100 = -340, to the left of
				// the old one.
				if(wideScreenType == WideScreenType.wstNone)
				{
					e.Graphics.DrawImage(ActiveBitmap, SlideOffset, (this.Height - ScreenHeight) / 2);
					e.Graphics.DrawImage(NextBitmap, ScreenChangeMode * ScreenWidth + SlideOffset, (this.Height - ScreenHeight) / 2);
				}
				// In the white and balance modes both bitmaps are drawn from the top of the form
				// instead of at the centring offset; the two branches draw the same thing.
				if(wideScreenType == WideScreenType.wstWhite)
				{
					e.Graphics.DrawImage(ActiveBitmap, SlideOffset, 0);
					e.Graphics.DrawImage(NextBitmap, ScreenChangeMode * ScreenWidth + SlideOffset, 0);
				}
				if(wideScreenType == WideScreenType.wstBalance)
				{
					e.Graphics.DrawImage(ActiveBitmap, SlideOffset, 0);
					e.Graphics.DrawImage(NextBitmap, ScreenChangeMode * ScreenWidth + SlideOffset, 0);
				}
				// A slide draws only the two prepared bitmaps, so none of the live overlays below
				// appear while the screens move.
				return;
			}

			// Nothing at all is painted when no screen bitmap exists yet, so the form keeps
			// whatever was already on it.
			if(ActiveBitmap == null)
			{
				return;
			}

			// The overlays go onto a copy. ActiveBitmap therefore stays the bare screen image that
			// the strip path above and slide transitions copy from.
			destBitmap = new Bitmap(ActiveBitmap);
			gMain = Graphics.FromImage(destBitmap);
			// Recomputed as the plain centring offset. The overrides to 0 in the strip path do not
			// carry over, and each mode below decides whether to use this value.
			yPos = (this.Height - ScreenHeight) / 2;

      if(wideScreenType == WideScreenType.wstNone)
      {
			  if(yPos != 0)
			  {
				  // In the default mode the screen is letterboxed: with yPos 40 on a 400-pixel
				  // form, black bars cover rows 0 to 39 and 360 to 399.
				  e.Graphics.FillRectangle(BlackBrush, 0, 0, this.Width, yPos);
				  e.Graphics.FillRectangle(BlackBrush, 0, this.Height - yPos, this.Width, yPos);
			  }
      }
      
      if(wideScreenType == WideScreenType.wstWhite)
      {
			  if(yPos != 0)
			  {
				  // White mode draws the screen at the top, so all the spare height goes below it
				  // as one white band 2 * yPos high. With yPos 40 on a 400-pixel form the band
				  // starts at row 320.
				  e.Graphics.FillRectangle(WhiteBrush, 0, this.Height - yPos * 2, this.Width, yPos * 2);
			  }
      }

			string tempString = "";
			int i;
			SolidBrush valueBrush;
			int j;
			ScreenButton button;
			Font textFont;
			Rectangle tempRect;
			Rectangle tempRect2;
			ArrayList valueRectangles;

			// PIN entry. The first value rectangle of the screen holds either a prompt or the
			// masked digits, and three short bars at its left show how many attempts are used.
			if(ActiveScreen.Name == "FirstPasswordScreen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);

					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;

					if(ActiveScreen.ScreenValue == "")
					{
						textFont = Font10;
						tempString = GetWord("_EnterPIN");
						Rectangle pinRect = new Rectangle(tempRect.Left + (int)(16 * ScaleKoeff), tempRect.Top, tempRect.Width - (int)(19 * ScaleKoeff), tempRect.Height);
						// The prompt is drawn in Font10 unless its measured width exceeds the box,
						// which is inset 16 base units on the left and narrowed by 19. In that
						// case Font8 is used, with no further check.
						if(gMain.MeasureString(tempString, Font10).Width > pinRect.Width)
						{
							textFont = Font8;
						}
						gMain.DrawString(tempString, textFont, GrayBrush, pinRect, sf);
					}
					else
					{
						tempString = "";
						// Builds a mask of four slots: one "* " per entered digit, then "_ " pairs
						// until the string is four pairs long, since Length / 2 counts pairs. Two
						// digits give "* * " (4 characters, 2 pairs), the padding adds two more
						// pairs, and TrimEnd yields "* * _ _". Five or more digits give only
						// stars.
						for(j = 0; j < ActiveScreen.ScreenValue.Length; j++)
						{
							tempString = tempString + "* ";
						}
						for(j = tempString.Length / 2; j < 4; j++)
						{
							tempString = tempString + "_ ";
						}
						gMain.DrawString(tempString.TrimEnd(' '), Font14, BlackBrush, new Rectangle(tempRect.Left, tempRect.Top, tempRect.Width - (int)(3 * ScaleKoeff), tempRect.Height), sf);
					}

					// Attempt bars: the first PasswordAttempCount bars are green, and the rest, up
					// to three, are red. With a count of 1, bar 0 is green and bars 1 and 2 are
					// red. With a count of 3 all three are green, and a larger count draws more
					// green bars.
					Pen attemptPen = new Pen(Color.Green, 1);
					for(j = 0; j < PasswordAttempCount; j++)
					{
						// Each bar is two one-pixel lines, one directly under the other, 8 base
						// units long and starting 6 units inside the left edge. Bar j starts at
						// Top + (11 + 5 * j) base units, so with ScaleKoeff 1 the bars sit at 11,
						// 16 and 21.
						gMain.DrawLine(attemptPen, tempRect.Left + (int)(6 * ScaleKoeff), tempRect.Top + (int)(11 * ScaleKoeff + j * 5 * ScaleKoeff), tempRect.Left + (int)(6 * ScaleKoeff + 8 * ScaleKoeff), tempRect.Top + (int)(11 * ScaleKoeff + j * 5 * ScaleKoeff));
						gMain.DrawLine(attemptPen, tempRect.Left + (int)(6 * ScaleKoeff), tempRect.Top + 1 + (int)(11 * ScaleKoeff + j * 5 * ScaleKoeff), tempRect.Left + (int)(6 * ScaleKoeff + 8 * ScaleKoeff), tempRect.Top + 1 + (int)(11 * ScaleKoeff + j * 5 * ScaleKoeff));
					}
					// The same pen is reused for the red bars by changing its colour, and it is
					// disposed once after both loops.
					attemptPen.Color = Color.Red;
					for(j = PasswordAttempCount; j < 3; j++)
					{
						gMain.DrawLine(attemptPen, tempRect.Left + (int)(6 * ScaleKoeff), tempRect.Top + (int)(11 * ScaleKoeff + j * 5 * ScaleKoeff), tempRect.Left + (int)(6 * ScaleKoeff + 8 * ScaleKoeff), tempRect.Top + (int)(11 * ScaleKoeff + j * 5 * ScaleKoeff));
						gMain.DrawLine(attemptPen, tempRect.Left + (int)(6 * ScaleKoeff), tempRect.Top + 1 + (int)(11 * ScaleKoeff + j * 5 * ScaleKoeff), tempRect.Left + (int)(6 * ScaleKoeff + 8 * ScaleKoeff), tempRect.Top + 1 + (int)(11 * ScaleKoeff + j * 5 * ScaleKoeff));
					}
					attemptPen.Dispose();
				}
			}

			// The info screen shows a red notice only when CheckSerial returns false. If
			// IsTrialPeriodExpired is true, the notice is a two-line trial text joined by a
			// newline; otherwise it is a single line placed 20 base units lower. NoClip lets the
			// text run past its 136 by 90 box.
			if(ActiveScreen.Name == "InfoScreen")
			{
        if(!CheckSerial())
        {
          sf.Alignment = StringAlignment.Center;
          sf.LineAlignment = StringAlignment.Near;
          sf.FormatFlags = StringFormatFlags.NoClip;
          
          if(IsTrialPeriodExpired())
          {
			  		gMain.DrawString(GetWord("_TrialString1") + "\n" + GetWord("_TrialString2"), Font8, RedBrush, ScaleRect(new Rectangle(92, 230, 136, 90)), sf);
          }
          else
          {
				  gMain.DrawString(GetWord("_Unregistred_copy"), Font8, RedBrush, ScaleRect(new Rectangle(92, 250, 136, 90)), sf);
          }
        }
			}

			// Shows the code produced by MakeSecretCode and the current serial. The title and the
			// code share one 32-unit box starting at base row 32. The title is top-aligned and the
			// code bottom-aligned, so they fall on two lines.
			if(ActiveScreen.Name == "EnterExpenseScreen")
			{
				tempRect = ScaleRect(new Rectangle(0, 40 - 8, 240, 32));
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Near;
				gMain.DrawString(GetWord("_Authorization_code"), Font10, BlackBrush, tempRect, sf);
				sf.LineAlignment = StringAlignment.Far;
				
				tempString = MakeSecretCode();
				string outString = "";
				
				// Inserts a hyphen after every fourth character except the last one, so "ABCDEFGH"
				// becomes "ABCD-EFGH" and "ABCDEF" becomes "ABCD-EF". The same loop is used for
				// the serial below.
				for(j = 0; j < tempString.Length; j++)
				{
					outString = outString + tempString[j];
					if(j > 0 && (j + 1) % 4 == 0 && j < tempString.Length - 1)
					{
						outString = outString + '-';
					}
				}
				gMain.DrawString(outString, Font10, BlackBrush, tempRect, sf);

				tempRect = ScaleRect(new Rectangle(0, 100, 240, 16));
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
				tempString = CurrentSerial;
				// An empty CurrentSerial is replaced by a fixed pattern. Hyphens are then removed
				// and reinserted every four characters, so a stored serial is shown in groups of
				// four whatever its own grouping: "AB-CDEFG" becomes "ABCD-EFG".
				if(tempString == "")
				{
					tempString = "XXXX-XXXX-XXXX-XXXX-XXXX";
				}
				tempString = tempString.Replace("-", "");
				outString = "";
				for(j = 0; j < tempString.Length; j++)
				{
					outString = outString + tempString[j];
					if(j > 0 && (j + 1) % 4 == 0 && j < tempString.Length - 1)
					{
						outString = outString + '-';
					}
				}
				gMain.DrawString(outString, Font12, BlackBrush, tempRect, sf);
			}

			// New income or expense category. The pending NewItemText is shown, and if
			// NewItemImage is set, that image is drawn in a 48 by 48 base-unit box at (110, 147);
			// otherwise the localized not-defined text appears. The section draws only while
			// CurrentItem is non-null.
			if(ActiveScreen.Name == "NewExpenseArticleScreen" || ActiveScreen.Name == "NewIncomeArticleScreen")
			{
				if(CurrentItem != null)
				{
					sf.Alignment = StringAlignment.Near;
					sf.LineAlignment = StringAlignment.Center;
					tempRect = ScaleRect(new Rectangle(110, 43, 118, 64));
					gMain.DrawString(NewItemText, Font10, BlackBrush, tempRect, sf);
					if(NewItemImage == "")
					{
						tempRect = ScaleRect(new Rectangle(110, 136, 108, 64));
						gMain.DrawString(GetWord("_Not_defined"), Font10, BlackBrush, tempRect, sf);
					}
					else
					{
						// The HDC is taken before the try, so the finally can always release it.
						// The empty catch means a missing or unreadable image leaves the box blank
						// instead of ending the paint.
						hdc = gMain.GetHdc();
						try
						{
              imageFolder = ExePath;
              // Names starting with the images-pack prefix are looked up in the parent of ExePath,
              // and all others under ExePath\Images\. For ExePath "\Apps\ME\", the first Substring
              // drops the trailing separator to give "\Apps\ME". The second keeps everything
              // through the last separator, "\Apps\", and the image name is appended to that.
              // ExePath must end with a separator for this to reach the parent.
              if(NewItemImage.StartsWith("MobileEconomistImagesPack"))
              {
                imageFolder = imageFolder.Substring(0, ExePath.Length - 1);
                imageFolder = imageFolder.Substring(0, imageFolder.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
              }
              else
              {
                imageFolder = ExePath + "Images\\";
              }
							
							PNGImageFactory.CreateImageFromFile(imageFolder + NewItemImage, out image);
							destRect = new OpenNETCF.Drawing.Imaging.RECT((int)(110 * ScaleKoeff), (int)(147 * ScaleKoeff), (int)(158 * ScaleKoeff), (int)(195 * ScaleKoeff));
							image.Draw(hdc, destRect, null);
						}
						catch{}
						finally
						{
							gMain.ReleaseHdc(hdc);
						}
					}
				}
			}

			// Currency list screens, meaning any name starting with CurrencyScreen. Each
			// SetCurrency button gets its Name as a label at base x 12, 143 units wide, placed 26
			// units below the button's own top. The button bounds are in base units, since the sum
			// goes through ScaleRect.
			if(ActiveScreen.Name.StartsWith("CurrencyScreen"))
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				for(i = 0; i < ActiveScreen.Buttons.Count; i++)
				{
					button = (ScreenButton)ActiveScreen.Buttons[i];
					if(button.ActionType == ActionTypes.SetCurrency)
					{
						tempRect = ScaleRect(new Rectangle(12, 26 + button.BoundsRect.Y, 143, button.BoundsRect.Height));
						gMain.DrawString(button.Name, Font10, BlackBrush, tempRect, sf);
					}
				}
			}

			// Message screen. MiscScreenText is split on backslashes into lines that share a
			// 60-unit band starting at base row 112. Three lines get 60 / 3 = 20 units each, at
			// rows 112, 132 and 152, and seven or more lines get 8 units or fewer. Split always
			// returns at least one element, so the division never sees zero.
			if(ActiveScreen.Name == "MiscScreen")
			{
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
				string[] lines = MiscScreenText.Split('\\');
				int lineHeight = 60 / lines.Length;
        
				for(j = 0; j < lines.Length; j++)
				{
					tempRect = ScaleRect(new Rectangle(12, 112 + j * lineHeight, 216, lineHeight));
					gMain.DrawString(lines[j], Font10, BlackBrush, tempRect, sf);
				}

				// The icon is chosen by miscScreenType: the 48-pixel source image is drawn into a
				// 48-unit square at base (96, 64). A type other than the three tested gets no
				// icon.
				ImageAttributes imgAttributes = new ImageAttributes();
				if(miscScreenType == MiscScreenType.mstError)
				{
					gMain.DrawImage(MobileEconomist.Properties.Resources.error, new Rectangle((int)(96 * ScaleKoeff), (int)(64 * ScaleKoeff), (int)(48 * ScaleKoeff), (int)(48 * ScaleKoeff)),
										0, 0, 48, 48,	GraphicsUnit.Pixel, imgAttributes);
				}

				if(miscScreenType == MiscScreenType.mstInfo)
				{
					gMain.DrawImage(MobileEconomist.Properties.Resources.information, new Rectangle((int)(96 * ScaleKoeff), (int)(64 * ScaleKoeff), (int)(48 * ScaleKoeff), (int)(48 * ScaleKoeff)),
						0, 0, 48, 48, GraphicsUnit.Pixel, imgAttributes);
				}

				if(miscScreenType == MiscScreenType.mstWarning)
				{
					gMain.DrawImage(MobileEconomist.Properties.Resources.warning, new Rectangle((int)(96 * ScaleKoeff), (int)(64 * ScaleKoeff), (int)(48 * ScaleKoeff), (int)(48 * ScaleKoeff)),
						0, 0, 48, 48, GraphicsUnit.Pixel, imgAttributes);
				}
			}

			// Warning screen for an empty account: a red heading and two message lines. The lines
			// are placed by moving the same 88-unit-tall box down 28 and then 18 scaled units.
			// With centred line alignment, each line sits at the middle of its shifted box.
			if(ActiveScreen.Name == "EmptyAccountScreen")
			{
				tempRect = ScaleRect(new Rectangle(12, 58, 216, 88));
				sf.FormatFlags = StringFormatFlags.NoClip;
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;

				gMain.DrawString(GetWord("_Attention") + "!", Font12, RedBrush, tempRect, sf);
				tempRect.Y = tempRect.Y + (int)(28 * ScaleKoeff);
				gMain.DrawString(GetWord("_Message1"), Font10, BlackBrush, tempRect, sf);
				tempRect.Y = tempRect.Y + (int)(18 * ScaleKoeff);
				gMain.DrawString(GetWord("_Message2"), Font10, BlackBrush, tempRect, sf);
				tempRect.Y = tempRect.Y + (int)(18 * ScaleKoeff);
			}

			// Shows which accounts a report covers. When the selection differs in size from the
			// full account list, up to six names (indexes 0 to 5) are joined with '|' for
			// DrawListFromString to split, and an empty selection shows the not-defined text. When
			// the counts match, the localized word for all is shown.
			if(ActiveScreen.Name == "ReportsMainScreen")
			{
				tempRect = ScaleRect(new Rectangle(88, 43, 72, 72));
				tempString = "";
				if(Accounts.Count != AccountsRootItem.Items.Count)
				{
					for(i = 0; i < Accounts.Count; i++)
					{
						if(i > 5)
						{
							break;
						}
						tempString = tempString + GetAccountName(Accounts[i]) + "|";
					}
					if(tempString == "")
					{
						tempString = GetWord("_Not_defined");
					}
				}
				else
				{
					tempString = GetWord("_All");
				}
				DrawListFromString(gMain, tempString, tempRect, BlackBrush, Font10, '|', StringAlignment.Near);
			}

			// Calculator display: the formatted ScreenValue right-aligned in Font19, Operation in
			// red at the bottom left, and, when Memory is non-zero, "M=" with its value at the top
			// left. All three share the value rectangle and differ only in alignment.
			if(ActiveScreen.Name == "CalcScreen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(tempRect.Width != 0)
					{

						sf.Alignment = StringAlignment.Far;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(Support.SupportUtilities.GetMoneyString(ActiveScreen.ScreenValue, true, NumberFormat), Font19, BlackBrush, new Rectangle(tempRect.Left + (int)(3 * ScaleKoeff), tempRect.Top + (int)(3 * ScaleKoeff), tempRect.Width - (int)(4 * ScaleKoeff), tempRect.Height - (int)(3 * ScaleKoeff)), sf);
						
						sf.Alignment = StringAlignment.Near;
						sf.LineAlignment = StringAlignment.Far;
						gMain.DrawString(Operation, Font8, RedBrush, new Rectangle(tempRect.Left + (int)(4 * ScaleKoeff), tempRect.Top + (int)(3 * ScaleKoeff), tempRect.Width - (int)(4 * ScaleKoeff), tempRect.Height - (int)(3 * ScaleKoeff)), sf);
						
						if(Memory != 0)
						{
							sf.Alignment = StringAlignment.Near;
							sf.LineAlignment = StringAlignment.Near;
							gMain.DrawString("M=" + Support.SupportUtilities.GetMoneyString(Memory.ToString(), true, NumberFormat), Font8, RedBrush, new Rectangle(tempRect.Left + (int)(4 * ScaleKoeff), tempRect.Top + (int)(2 * ScaleKoeff), tempRect.Width - (int)(4 * ScaleKoeff), tempRect.Height - (int)(4 * ScaleKoeff)), sf);
						}
					}
				}
			}


			// Input screens with one value rectangle, in three kinds. Free-text screens (names,
			// comments and the search string) draw the typed text. The two SetPassword screens
			// draw the four-slot PIN mask. The rest draw numbers formatted by the Support
			// utilities. A zero-width value rectangle draws nothing.
			if(ActiveScreen.Name == "ExpenseDigitsScreen" || ActiveScreen.Name == "IncomeDigitsScreen" || 
				ActiveScreen.Name == "EmptyDigitsScreen" || ActiveScreen.Name == "DepositeDigitsScreen" || 
				ActiveScreen.Name == "DebtsDigitsScreen" || ActiveScreen.Name == "ExpenseHistoryDigitsScreen" || 
				ActiveScreen.Name == "IncomeHistoryDigitsScreen" || ActiveScreen.Name == "DepositeHistoryDigitsScreen" || 
				ActiveScreen.Name == "DebtsHistoryDigitsScreen" || ActiveScreen.Name == "TransfersHistoryChangeRateScreen" || 
				ActiveScreen.Name == "TransfersHistoryDigitsScreen" || ActiveScreen.Name == "TransferRateScreen" || 
				ActiveScreen.Name == "TransferDigitsScreen" || ActiveScreen.Name == "RateDigitsScreen" || 
				ActiveScreen.Name == "EnterExpenseDigitsScreen" || ActiveScreen.Name == "EnterAccountNameScreen" || 
				ActiveScreen.Name == "EnterNewAccountNameScreen" || ActiveScreen.Name == "EnterFindStirngScreen" || 
				ActiveScreen.Name == "EnterIncomeArticleNameScreen" || ActiveScreen.Name == "EnterExpenseArticleNameScreen" || 
				ActiveScreen.Name == "EnterNewExpenseArticleNameScreen" || ActiveScreen.Name == "EnterNewIncomeArticleNameScreen" || 
				ActiveScreen.Name == "EnterIncomeCommentScreen" || ActiveScreen.Name == "EnterExpenseCommentScreen" ||
				ActiveScreen.Name == "EnterDepositeCommentScreen" || ActiveScreen.Name == "EnterDebtsCommentScreen" ||
				ActiveScreen.Name == "EnterTransfersCommentScreen" || ActiveScreen.Name == "EnterNewIncomeCommentScreen" || 
				ActiveScreen.Name == "EnterNewExpenseCommentScreen" ||
				ActiveScreen.Name == "EnterNewTransferCommentScreen" || ActiveScreen.Name == "EnterNewDepositeCommentScreen" ||
				ActiveScreen.Name == "EnterNewDebtsCommentScreen" ||
				ActiveScreen.Name == "SetPassword1Screen" || ActiveScreen.Name == "SetPassword2Screen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(tempRect.Width != 0)
					{
						sf.Alignment = StringAlignment.Far;
						sf.LineAlignment = StringAlignment.Center;
						tempString = "";
						if(	ActiveScreen.Name == "EnterAccountNameScreen" || ActiveScreen.Name == "EnterNewAccountNameScreen" ||
              ActiveScreen.Name == "EnterIncomeArticleNameScreen" || ActiveScreen.Name == "EnterExpenseArticleNameScreen" || 
              ActiveScreen.Name == "EnterNewExpenseArticleNameScreen" || ActiveScreen.Name == "EnterNewIncomeArticleNameScreen" || 
							ActiveScreen.Name == "EnterIncomeCommentScreen" || ActiveScreen.Name == "EnterExpenseCommentScreen" ||
							ActiveScreen.Name == "EnterDepositeCommentScreen" || ActiveScreen.Name == "EnterDebtsCommentScreen" ||
							ActiveScreen.Name == "EnterTransfersCommentScreen" || ActiveScreen.Name == "EnterNewIncomeCommentScreen" || 
							ActiveScreen.Name == "EnterNewExpenseCommentScreen" ||
							ActiveScreen.Name == "EnterNewTransferCommentScreen" || ActiveScreen.Name == "EnterNewDepositeCommentScreen" ||
							ActiveScreen.Name == "EnterNewDebtsCommentScreen" ||
              ActiveScreen.Name == "EnterFindStirngScreen")
						{ 
							// An empty value draws nothing, which also keeps the Substring below
							// from getting a negative length.
							if(ActiveScreen.ScreenValue != "")
							{
								tempString = ActiveScreen.ScreenValue;

								valueBrush = BlackBrush;
								// On the name screens, text whose Font10 width reaches 70 scaled
								// units is drawn in OrangeBrush. The test always measures in
								// Font10, whatever font the text is finally drawn in.
								if(ActiveScreen.Name == "EnterAccountNameScreen" || ActiveScreen.Name == "EnterNewAccountNameScreen" ||
                  ActiveScreen.Name == "EnterIncomeArticleNameScreen" || ActiveScreen.Name == "EnterExpenseArticleNameScreen" || 
                  ActiveScreen.Name == "EnterNewExpenseArticleNameScreen" || ActiveScreen.Name == "EnterNewIncomeArticleNameScreen")
								{
									if(gMain.MeasureString(tempString, Font10).Width >= 70 * ScaleKoeff)
									{
										valueBrush = OrangeBrush;
									}
								}

								// Right-to-left "he" layout: one right-aligned line in Font19.
								// While MouseUpTimer runs, the full text is drawn in red, then all
								// but its last character is drawn on top in valueBrush, so only
								// the last character keeps the red. The insets here are plain
								// pixels, not scaled.
								if(Language == "he")
								{
									sf.Alignment = StringAlignment.Far;
									if(MouseUpTimer.Enabled)
									{
										gMain.DrawString(tempString, Font19, RedBrush, new Rectangle(tempRect.Left + 3, tempRect.Top + 3, tempRect.Width - 4, tempRect.Height - 3), sf);
										gMain.DrawString(tempString.Substring(0, tempString.Length - 1), Font19, valueBrush, new Rectangle(tempRect.Left + 3, tempRect.Top + 3, tempRect.Width - 4, tempRect.Height - 3), sf);
									}
									else
									{
										gMain.DrawString(tempString, Font19, valueBrush, new Rectangle(tempRect.Left + 3, tempRect.Top + 3, tempRect.Width - 4, tempRect.Height - 3), sf);
									}
								}
								else
								{
									// Other languages: left-aligned in a box inset 5 pixels on
									// each side and 1 pixel at top and bottom. The font steps down
									// from Font19 through Font16 and Font14 to Font12 until the
									// text's measured width fits. Font12 is used even if the text
									// still does not fit.
									sf.Alignment = StringAlignment.Near;
									
									textFont = Font19;
									tempRect = new Rectangle(tempRect.Left + 5, tempRect.Top + 1, tempRect.Width - 10, tempRect.Height - 2);
									if(gMain.MeasureString(tempString, Font19).Width > tempRect.Width)
									{
										textFont = Font16;
										if(gMain.MeasureString(tempString, Font16).Width > tempRect.Width)
										{
											textFont = Font14;
											if(gMain.MeasureString(tempString, Font14).Width > tempRect.Width)
											{
												textFont = Font12;
											}
										}
									}
									
									// While MouseUpTimer runs there are two passes: red first,
									// then valueBrush with the last argument false. What that flag
									// changes is handled inside DrawMultiLineString. Otherwise
									// there is a single pass with the flag true.
									if(MouseUpTimer.Enabled)
									{
										DrawMultiLineString(gMain, tempString, tempRect, RedBrush, textFont, ' ', StringAlignment.Near, true);
										DrawMultiLineString(gMain, tempString, tempRect, valueBrush, textFont, ' ', StringAlignment.Near, false);
									}
									else
									{
										DrawMultiLineString(gMain, tempString, tempRect, valueBrush, textFont, ' ', StringAlignment.Near, true);
									}
								}
							}
						}
						else
						{
							// Password setup uses the same four-slot mask as the PIN screen, drawn
							// centred in Font16.
							if(ActiveScreen.Name == "SetPassword1Screen" || ActiveScreen.Name == "SetPassword2Screen")
							{
								sf.Alignment = StringAlignment.Center;
								tempString = "";
								for(j = 0; j < ActiveScreen.ScreenValue.Length; j++)
								{
									tempString = tempString + "* ";
								}
								for(j = tempString.Length / 2; j < 4; j++)
								{
									tempString = tempString + "_ ";
								}
								gMain.DrawString(tempString.TrimEnd(' '), Font16, BlackBrush, new Rectangle(tempRect.Left + 3, tempRect.Top + 3, tempRect.Width - 4, tempRect.Height - 3), sf);
							}
							else
							{
                // The expense authorization digits are shown centred in Font12 through
                // GetRegisterString. The other numeric screens keep the right alignment set above
                // and use Font19. Of those, the two rate screens format with GetMoneyString2 and
                // the rest with GetMoneyString.
                if(ActiveScreen.Name == "EnterExpenseDigitsScreen")
                {
								  sf.Alignment = StringAlignment.Center;
								  tempString = Support.SupportUtilities.GetRegisterString(ActiveScreen.ScreenValue);
								  gMain.DrawString(tempString, Font12, BlackBrush, new Rectangle(tempRect.Left + 3, tempRect.Top + 3, tempRect.Width - 4, tempRect.Height - 3), sf);
                }
                else
                {
                  if(ActiveScreen.Name == "TransferRateScreen" || ActiveScreen.Name == "TransfersHistoryChangeRateScreen")
                  {
                    tempString = Support.SupportUtilities.GetMoneyString2(ActiveScreen.ScreenValue, true, false, NumberFormat);
                  }
                  else
                  {
                    tempString = Support.SupportUtilities.GetMoneyString(ActiveScreen.ScreenValue, true, NumberFormat);
                  }
								  gMain.DrawString(tempString, Font19, BlackBrush, new Rectangle(tempRect.Left + 3, tempRect.Top + 3, tempRect.Width - 4, tempRect.Height - 3), sf);
                }
							}
						}
					}
				}
			}

			// Scrollable composite report. ReportTable rows are drawn one per ItemSize *
			// ScaleKoeff pixels, with an extra header row (the account name and an underline) each
			// time ACCOUNT differs from the previous row. Drawing is clipped to the first value
			// rectangle, and ScrollOffset is clamped to the scroll range. A scrollbar is added
			// when the content is taller than the viewport.
			if(ActiveScreen.Name == "CompositeReportScreen")
			{
				tempRect = ScaleRect(new Rectangle(24, 30, 192, 200));
				
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;
				if(ReportTable.Rows.Count == 0)
				{
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;
					gMain.DrawString(GetWord("_No_data"), Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					valueRectangles = ActiveScreen.GetValueRectangles();
					if(valueRectangles.Count > 0)
					{
						Rectangle clipRect = ScaleRect((Rectangle)valueRectangles[0]);
						Region clipRegion = new Region(clipRect);
						gMain.Clip = clipRegion;
						// By default, nine pixels on the right are kept free for the scrollbar;
						// this is set to 0 below when everything fits.
						ScrollBarWidth = 9;
            
						// At or above the top, the offset is pinned to 0 and SlowTimer is stopped;
						// the same happens at the bottom end below.
						if(ScrollOffset <= 0)
						{
							SlowTimer.Enabled = false;
							ScrollOffset = 0;
						}

						// Counts display rows: one per data row, plus one header whenever ACCOUNT
						// changes between consecutive rows. ACCOUNT values A, A, B give 3 + 2 = 5
						// rows. Values A, B, A give 3 + 3 = 6, since a group that reappears gets a
						// second header.
						int maxTableItems = 0;
						string currentTableAccount = "";
						for(j = 0; j < ReportTable.Rows.Count; j++)
						{
							sf.LineAlignment = StringAlignment.Center;
							if(currentTableAccount != ReportTable.Rows[j]["ACCOUNT"].ToString())
							{
								maxTableItems++;
								currentTableAccount = ReportTable.Rows[j]["ACCOUNT"].ToString();
							}
							maxTableItems++;
						}

						// The scroll range is the content height minus the viewport height. With 5
						// display rows, ItemSize 20, ScaleKoeff 1 and an 80-pixel viewport, the
						// content is 100 and the range is 20, so an offset of 20 or more is set to
						// 19. If the content is 80 pixels or less, the range is not positive. This
						// branch then always runs and sets both the offset and the scrollbar width
						// to 0.
						if((float)ScrollOffset >= (float)maxTableItems * ItemSize * ScaleKoeff - clipRect.Height)
						{
							SlowTimer.Enabled = false;
							ScrollOffset = (int)((float)maxTableItems * ItemSize * ScaleKoeff - clipRect.Height - 1);
							if((float)maxTableItems * ItemSize * ScaleKoeff <= clipRect.Height)
							{
								ScrollOffset = 0;
								ScrollBarWidth = 0;
							}
						}
						Pen tablePen = new Pen(Color.FromArgb(70, 174, 252));

						// The viewport expressed in content coordinates, that is, the clip
						// rectangle moved down by ScrollOffset. Each row's rectangle is first
						// built in content coordinates and tested against it, so rows outside the
						// view are skipped without drawing.
						Rectangle totalRect = new Rectangle(clipRect.Left, clipRect.Top + ScrollOffset, clipRect.Width, clipRect.Height);
						int currentTablePos = 0;
						currentTableAccount = "";
						int realTableItems = 0;
						SolidBrush headerBrush = new SolidBrush(Color.FromArgb(70, 174, 252));
						for(j = 0; j < ReportTable.Rows.Count; j++)
						{
							// A row's position in content coordinates is (data rows so far +
							// headers so far) times the row height. ScrollOffset is subtracted only
							// for rows that are drawn.
							tempRect2 = new Rectangle(clipRect.Left,
								clipRect.Top + (int)(((float)(currentTablePos + realTableItems) * ItemSize * ScaleKoeff)), clipRect.Width, (int)((float)ItemSize * ScaleKoeff));
							// Worked example with ItemSize 20 and ACCOUNT values A, A, B: A's
							// header is at 0, its rows at 20 and 40, B's header at 60 and its row
							// at 80. realTableItems is increased even for headers that are off
							// screen, so positions stay correct while scrolling.
							if(currentTableAccount != ReportTable.Rows[j]["ACCOUNT"].ToString())
							{
							currentTableAccount = ReportTable.Rows[j]["ACCOUNT"].ToString();
							if(totalRect.IntersectsWith(tempRect2))
							{
								// For drawing, the offset is subtracted to map the content
								// position onto the bitmap. The width loses ScrollBarWidth so the
								// text stays clear of the bar.
								tempRect2 = new Rectangle(clipRect.Left,
								clipRect.Top + (int)(((float)(currentTablePos + realTableItems) * ItemSize * ScaleKoeff) - (float)ScrollOffset), clipRect.Width - ScrollBarWidth, (int)((float)ItemSize * ScaleKoeff));
                
                sf.LineAlignment = StringAlignment.Center;
								// Headers go to the right edge in left-to-right languages and to
								// the left edge for "he".
								if(Language == "he")
								{
									sf.Alignment = StringAlignment.Near;
								}
								else
								{
									sf.Alignment = StringAlignment.Far;
								}
								gMain.DrawString(ReportTable.Rows[j]["ACCOUNT_NAME"].ToString(), Font8, headerBrush, 
									new Rectangle((int)(tempRect2.Left + 4 * ScaleKoeff), tempRect2.Top, (int)(tempRect2.Width - 12 * ScaleKoeff), tempRect2.Height), sf);
								Pen linePen = new Pen(Color.FromArgb(70, 174, 252));
								gMain.DrawLine(linePen, (int)(tempRect2.Left + 4 * ScaleKoeff), tempRect2.Bottom, (int)(tempRect2.Right - 8 * ScaleKoeff), tempRect2.Bottom);
								linePen.Dispose();
							}
							realTableItems++;
							}
							// The data row's position is recomputed after the possible header
							// increment, so it lands one row below its header.
							tempRect2 = new Rectangle(clipRect.Left, 
								clipRect.Top + (int)(((float)(currentTablePos + realTableItems) * ItemSize * ScaleKoeff)), clipRect.Width, (int)((float)ItemSize * ScaleKoeff));
							if(totalRect.IntersectsWith(tempRect2))
							{
								tempRect2 = new Rectangle(clipRect.Left,
									clipRect.Top + (int)(((float)(currentTablePos + realTableItems) * ItemSize * ScaleKoeff) - (float)ScrollOffset), clipRect.Width - ScrollBarWidth, (int)((float)ItemSize * ScaleKoeff));
								
								sf.LineAlignment = StringAlignment.Center;
								// Each data row shows KIND and the amount with its currency on one
								// side and TYPE on the other. For "he", the currency comes before
								// the amount, the amount text sits at the left and TYPE at the
								// right. Otherwise the amount is followed by the currency at the
								// right, and TYPE is at the left.
								if(Language == "he")
								{
									tempString = ReportTable.Rows[j]["KIND"].ToString() + 
										GetAccountCurrency(ReportTable.Rows[j]["ACCOUNT"].ToString()) + " " + Support.SupportUtilities.GetMoneyString(ReportTable.Rows[j]["VALUE"].ToString(), false, NumberFormat);
									sf.Alignment = StringAlignment.Near;
									gMain.DrawString(tempString, Font8, BlackBrush,
										new Rectangle((int)(tempRect2.Left + 4 * ScaleKoeff), tempRect2.Top, (int)(tempRect2.Width - 12 * ScaleKoeff), tempRect2.Height), sf);
									sf.Alignment = StringAlignment.Far;
									gMain.DrawString(ReportTable.Rows[j]["TYPE"].ToString(), Font8, BlackBrush,
										new Rectangle((int)(tempRect2.Left + 4 * ScaleKoeff), tempRect2.Top, (int)(tempRect2.Width - 12 * ScaleKoeff), tempRect2.Height), sf);
								}
								else
								{
									tempString = ReportTable.Rows[j]["KIND"].ToString() + 
										Support.SupportUtilities.GetMoneyString(ReportTable.Rows[j]["VALUE"].ToString(), false, NumberFormat) + " " + GetAccountCurrency(ReportTable.Rows[j]["ACCOUNT"].ToString());
									sf.Alignment = StringAlignment.Far;
									gMain.DrawString(tempString, Font8, BlackBrush,
										new Rectangle((int)(tempRect2.Left + 4 * ScaleKoeff), tempRect2.Top, (int)(tempRect2.Width - 12 * ScaleKoeff), tempRect2.Height), sf);
									sf.Alignment = StringAlignment.Near;
									gMain.DrawString(ReportTable.Rows[j]["TYPE"].ToString(), Font8, BlackBrush,
										new Rectangle((int)(tempRect2.Left + 4 * ScaleKoeff), tempRect2.Top, (int)(tempRect2.Width - 12 * ScaleKoeff), tempRect2.Height), sf);
								}
							}

							currentTablePos++;
						}
						headerBrush.Dispose();
						if(ScrollBarWidth > 0)
						{
							// The scrollbar is drawn in the right margin kept free by ScrollBarWidth. The
							// thumb travels across the viewport height minus 4. Its offset is
							// ScrollOffset divided by the maximum scroll, and that maximum is above 0
							// whenever ScrollBarWidth is non-zero.
							clipRect.X = (int)(clipRect.Left - 4 * ScaleKoeff);
							tablePen.Color = Color.FromArgb(70, 174, 252);
							gMain.DrawLine(tablePen, clipRect.Left + clipRect.Width - 4, clipRect.Top, clipRect.Left + clipRect.Width - 4, clipRect.Top + clipRect.Height);
							
							// Example: with an 80-pixel viewport, an offset of 10 and a scroll
							// range of 20, startY = 76 * 10 / 20 = 38. The thumb is then drawn as
							// seven short vertical lines, longest in the middle and 8 pixels tall,
							// with a small white mark near its centre.
							int startY = (int)(((float)clipRect.Height-4) * (float)ScrollOffset / ((float)maxTableItems * ItemSize * ScaleKoeff - (float)clipRect.Height));
							tablePen.Color = Color.FromArgb(246, 204, 38);
							gMain.DrawLine(tablePen, clipRect.Left + clipRect.Width - 1, clipRect.Top + startY + 2, clipRect.Left + clipRect.Width - 1, clipRect.Top + startY + 5);
							gMain.DrawLine(tablePen, clipRect.Left + clipRect.Width - 2, clipRect.Top + startY + 1, clipRect.Left + clipRect.Width - 2, clipRect.Top + startY + 6);
							gMain.DrawLine(tablePen, clipRect.Left + clipRect.Width - 3, clipRect.Top + startY, clipRect.Left + clipRect.Width - 3, clipRect.Top + startY + 7);
							gMain.DrawLine(tablePen, clipRect.Left + clipRect.Width - 4, clipRect.Top + startY, clipRect.Left + clipRect.Width - 4, clipRect.Top + startY + 7);
							gMain.DrawLine(tablePen, clipRect.Left + clipRect.Width - 5, clipRect.Top + startY, clipRect.Left + clipRect.Width - 5, clipRect.Top + startY + 7);
							gMain.DrawLine(tablePen, clipRect.Left + clipRect.Width - 6, clipRect.Top + startY + 1, clipRect.Left + clipRect.Width - 6, clipRect.Top + startY + 6);
							gMain.DrawLine(tablePen, clipRect.Left + clipRect.Width - 7, clipRect.Top + startY + 2, clipRect.Left + clipRect.Width - 7, clipRect.Top + startY + 5);
							tablePen.Color = Color.White;

							gMain.DrawLine(tablePen, clipRect.Left + clipRect.Width - 5, clipRect.Top + startY + 3, clipRect.Left + clipRect.Width - 5, clipRect.Top + startY + 4);

							tablePen.Color = Color.FromArgb(246, 204, 38);
							gMain.DrawLine(tablePen, clipRect.Left + clipRect.Width - 5, clipRect.Top + startY + 4, clipRect.Left + clipRect.Width - 5, clipRect.Top + startY + 5);
						}
            tablePen.Dispose();
						// The clip is cleared and its region disposed before anything else is
						// drawn into gMain, so later drawing is not limited to the table viewport.
						gMain.ResetClip();
						clipRegion.Dispose();
					}
				}
			}

			// Summary report in three groups: income and expense for the current month, four
			// balances, and a total taken from ActiveScreen.ScreenValue. Labels and amounts share
			// the same rectangles with opposite alignments, so each pair forms one line with the
			// label at one end and the amount at the other. The currency comes from the first
			// selected account, or is empty when there is none.
			if(ActiveScreen.Name == "ReportSumaryScreen")
			{
				sf.LineAlignment = StringAlignment.Center;
				string currency = "";
				if(Accounts.Count > 0)
				{
					currency = GetAccountCurrency(Accounts[0]);
				}
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Near;
				}
				else
				{
					sf.Alignment = StringAlignment.Far;
				}
				// Group headings are drawn in the accent colour at base rows 26, 78 and 164, on
				// the amount side of the line.
				SolidBrush headingBrush = new SolidBrush(Color.FromArgb(70, 174, 252));
				tempRect = ScaleRect(new Rectangle(24, 26, 192, 28));
				gMain.DrawString(GetWord("_Current_month"), Font8, headingBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(24, 78, 192, 28));
				gMain.DrawString(GetWord("_Balance2"), Font8, headingBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(24, 164, 192, 28));
				gMain.DrawString(GetWord("_Total"), Font8, headingBrush, tempRect, sf);
				headingBrush.Dispose();
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Near;
					tempString = currency + " " + Support.SupportUtilities.GetMoneyString(IncomeSum, false, NumberFormat);
				}
				else
				{
					sf.Alignment = StringAlignment.Far;
					tempString = Support.SupportUtilities.GetMoneyString(IncomeSum, false, NumberFormat) + " " + currency;
				}
				tempRect = ScaleRect(new Rectangle(24, 46, 192, 28));
				gMain.DrawString(tempString, Font8, GreenBrush, tempRect, sf);
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Near;
					tempString = currency + " " + Support.SupportUtilities.GetMoneyString(ExpenseSum, false, NumberFormat);
				}
				else
				{
					sf.Alignment = StringAlignment.Far;
					tempString = Support.SupportUtilities.GetMoneyString(ExpenseSum, false, NumberFormat) + " " + currency;
				}
				tempRect = ScaleRect(new Rectangle(24, 62, 192, 28));
				gMain.DrawString(tempString, Font8, RedBrush, tempRect, sf);
				if(Convert.ToDouble(CurrentMonthBalance, NumberFormat) < 0)
				{
					valueBrush = RedBrush;
				}
				else
				{
					valueBrush = GreenBrush;
				}
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Near;
					tempString = currency + " " + Support.SupportUtilities.GetMoneyString(CurrentMonthBalance, false, NumberFormat);
				}
				else
				{
					sf.Alignment = StringAlignment.Far;
					tempString = Support.SupportUtilities.GetMoneyString(CurrentMonthBalance, false, NumberFormat) + " " + currency;
				}
				tempRect = ScaleRect(new Rectangle(24, 98, 192, 28));
				gMain.DrawString(tempString, Font8, valueBrush, tempRect, sf);
				if(Convert.ToDouble(LastMonthBalance, NumberFormat) < 0)
				{
					valueBrush = RedBrush;
				}
				else
				{
					valueBrush = GreenBrush;
				}
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Near;
					tempString = currency + " " + Support.SupportUtilities.GetMoneyString(LastMonthBalance, false, NumberFormat);
				}
				else
				{
					sf.Alignment = StringAlignment.Far;
					tempString = Support.SupportUtilities.GetMoneyString(LastMonthBalance, false, NumberFormat) + " " + currency;
				}
				tempRect = ScaleRect(new Rectangle(24, 114, 192, 28));
				gMain.DrawString(tempString, Font8, valueBrush, tempRect, sf);
				if(Convert.ToDouble(CurrentYearBalance, NumberFormat) < 0)
				{
					valueBrush = RedBrush;
				}
				else
				{
					valueBrush = GreenBrush;
				}
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Near;
					tempString = currency + " " + Support.SupportUtilities.GetMoneyString(CurrentYearBalance, false, NumberFormat);
				}
				else
				{
					sf.Alignment = StringAlignment.Far;
					tempString = Support.SupportUtilities.GetMoneyString(CurrentYearBalance, false, NumberFormat) + " " + currency;
				}
				tempRect = ScaleRect(new Rectangle(24, 130, 192, 28));
				gMain.DrawString(tempString, Font8, valueBrush, tempRect, sf);
				if(Convert.ToDouble(LastYearBalance, NumberFormat) < 0)
				{
					valueBrush = RedBrush;
				}
				else
				{
					valueBrush = GreenBrush;
				}
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Near;
					tempString = currency + " " + Support.SupportUtilities.GetMoneyString(LastYearBalance, false, NumberFormat);
				}
				else
				{
					sf.Alignment = StringAlignment.Far;
					tempString = Support.SupportUtilities.GetMoneyString(LastYearBalance, false, NumberFormat) + " " + currency;
				}
				tempRect = ScaleRect(new Rectangle(24, 146, 192, 28));
				gMain.DrawString(tempString, Font8, valueBrush, tempRect, sf);
				// The total uses ActiveScreen.ScreenValue and is drawn in black, whatever its
				// sign.
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Near;
					tempString = currency + " " + Support.SupportUtilities.GetMoneyString(ActiveScreen.ScreenValue, false, NumberFormat);
				}
				else
				{
					sf.Alignment = StringAlignment.Far;
					tempString = Support.SupportUtilities.GetMoneyString(ActiveScreen.ScreenValue, false, NumberFormat) + " " + currency;
				}
				tempRect = ScaleRect(new Rectangle(24, 184, 192, 28));
				gMain.DrawString(tempString, Font8, BlackBrush, tempRect, sf);
				// Labels take the alignment opposite to the amounts, so in left-to-right languages
				// they sit at the left.
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Far;
				}
				else
				{
					sf.Alignment = StringAlignment.Near;
				}
				tempRect = ScaleRect(new Rectangle(24, 46, 192, 28));
				gMain.DrawString(GetWord("_Income"), Font8, BlackBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(24, 62, 192, 28));
				gMain.DrawString(GetWord("_Expense"), Font8, BlackBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(24, 98, 192, 28));
				gMain.DrawString(GetWord("_Current_month"), Font8, BlackBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(24, 114, 192, 28));
				gMain.DrawString(GetWord("_Last_month"), Font8, BlackBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(24, 130, 192, 28));
				gMain.DrawString(GetWord("_Current_year"), Font8, BlackBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(24, 146, 192, 28));
				gMain.DrawString(GetWord("_Last_year"), Font8, BlackBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(24, 184, 192, 28));
				gMain.DrawString(GetWord("_Sum"), Font8, BlackBrush, tempRect, sf);
				// Separator lines run under the three headings, at base rows 50, 102 and 188, from
				// x 24 to 216.
				Pen reportPen = new Pen(Color.FromArgb(70, 174, 252));
				gMain.DrawLine(reportPen, (int)(24 * ScaleKoeff), (int)(50 * ScaleKoeff), (int)(216 * ScaleKoeff), (int)(50 * ScaleKoeff));
				gMain.DrawLine(reportPen, (int)(24 * ScaleKoeff), (int)(102 * ScaleKoeff), (int)(216 * ScaleKoeff), (int)(102 * ScaleKoeff));
				gMain.DrawLine(reportPen, (int)(24 * ScaleKoeff), (int)(188 * ScaleKoeff), (int)(216 * ScaleKoeff), (int)(188 * ScaleKoeff));
        reportPen.Dispose();
			}

			// The four setup screens each fill two value slots, at base (110, 43) and (110, 136).
			// Each slot holds a localized yes or no, or a word chosen from a setting.
			if(ActiveScreen.Name == "SetupScreen1")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				tempRect = ScaleRect(new Rectangle(110, 43, 118, 64));
				if(DoPlaySound)
				{
					gMain.DrawString(GetWord("_Yes"), Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					gMain.DrawString(GetWord("_No"), Font10, BlackBrush, tempRect, sf);
				}
				tempRect = ScaleRect(new Rectangle(110, 136, 108, 64));
				if(DoVibrate)
				{
					gMain.DrawString(GetWord("_Yes"), Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					gMain.DrawString(GetWord("_No"), Font10, BlackBrush, tempRect, sf);
				}
			}

			if(ActiveScreen.Name == "SetupScreen2")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				tempRect = ScaleRect(new Rectangle(110, 43, 118, 64));
				if(DoAnimate)
				{
					gMain.DrawString(GetWord("_Yes"), Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					gMain.DrawString(GetWord("_No"), Font10, BlackBrush, tempRect, sf);
				}
				tempRect = ScaleRect(new Rectangle(110, 136, 108, 64));
				if(DoBacklight)
				{
					gMain.DrawString(GetWord("_Yes"), Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					gMain.DrawString(GetWord("_No"), Font10, BlackBrush, tempRect, sf);
				}
			}

			if(ActiveScreen.Name == "SetupScreen3")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				tempRect = ScaleRect(new Rectangle(110, 43, 118, 64));
				if(wideScreenType == WideScreenType.wstNone)
        {
          tempString = "QVGA, VGA";
        }
        if(wideScreenType == WideScreenType.wstBalance)
        {
				  tempString = "wQVGA, wVGA";
        }
				// The screen-type text is black when the form is taller than ScreenHeight and gray
				// otherwise.
				if(this.Height > ScreenHeight)
				{
					valueBrush = BlackBrush;
				}
				else
				{
					valueBrush = GrayBrush;
				}
				gMain.DrawString(tempString, Font10, valueBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(110, 136, 108, 64));
				if(Password != "")
				{
					gMain.DrawString(GetWord("_Yes"), Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					gMain.DrawString(GetWord("_No"), Font10, BlackBrush, tempRect, sf);
				}
			}

			if(ActiveScreen.Name == "SetupScreen4")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				tempRect = ScaleRect(new Rectangle(110, 43, 118, 64));
				// backupType and returnType are each turned into a localized word for the two
				// slots.
				if(backupType == BackupType.btDay)
				{
					tempString = GetWord("_Day");
				}
				if(backupType == BackupType.btWeek)
				{
					tempString = GetWord("_Week");
				}
				if(backupType == BackupType.btMonth)
				{
					tempString = GetWord("_Month");
				}
				gMain.DrawString(tempString, Font10, BlackBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(110, 136, 108, 64));
				if(returnType == ReturnType.rtCategory)
				{
					tempString = GetWord("_Categories");
				}
				if(returnType == ReturnType.rtMenu)
				{
					tempString = GetWord("_Menu");
				}
				if(returnType == ReturnType.rtAccount)
				{
					tempString = GetWord("_Accounts");
				}
				gMain.DrawString(tempString, Font10, BlackBrush, tempRect, sf);
			}

			// Category edit screen: the name, the category's 1-based position (GetItemPos plus 1)
			// in Font14 at base (164, 100), and its image. The image folder follows the same pack
			// rule as on the new-category screen.
			if(ActiveScreen.Name == "ExpenseArticleEditScreen" || ActiveScreen.Name == "IncomeArticleEditScreen")
			{
				if(CurrentItem != null)
				{
					sf.Alignment = StringAlignment.Near;
					sf.LineAlignment = StringAlignment.Center;
					tempRect = ScaleRect(new Rectangle(100, 43, 128, 64));
					gMain.DrawString(CurrentItemText, Font10, BlackBrush, tempRect, sf);
					int pos = 0;
					if(ActiveScreen.Name == "ExpenseArticleEditScreen")
					{
						pos = GetItemPos(CurrentItem, "Expense") + 1;
					}
					if(ActiveScreen.Name == "IncomeArticleEditScreen")
					{
						pos = GetItemPos(CurrentItem, "Income") + 1;
					}
					sf.Alignment = StringAlignment.Center;
					tempRect = ScaleRect(new Rectangle(164, 100, 70, 70));
					gMain.DrawString(pos.ToString(), Font14, BlackBrush, tempRect, sf);
					hdc = gMain.GetHdc();
					try
					{
						imageFolder = ExePath;
						if(CurrentItemImage.StartsWith("MobileEconomistImagesPack"))
						{
							imageFolder = imageFolder.Substring(0, ExePath.Length - 1);
							imageFolder = imageFolder.Substring(0, imageFolder.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
						}
						else
						{
							imageFolder = ExePath + "Images\\";
						}
            
						// If the category image cannot be loaded, the generic Category.png is
						// drawn instead. The outer empty catch covers a failure of that fallback
						// or of the draw.
						try
						{
							PNGImageFactory.CreateImageFromFile(imageFolder + CurrentItemImage, out image);
						}
						catch
						{
							PNGImageFactory.CreateImageFromFile(ExePath + "Images\\System\\Category.png", out image);
						}
						
						destRect = new OpenNETCF.Drawing.Imaging.RECT((int)(100 * ScaleKoeff), (int)(147 * ScaleKoeff), (int)(148 * ScaleKoeff), (int)(195 * ScaleKoeff));
						image.Draw(hdc, destRect, null);
					}
					catch{}
					finally
					{
						gMain.ReleaseHdc(hdc);
					}
				}
			}

			// Account edit screen: the name, the 1-based position, the image from ExePath\Images\
			// with no pack lookup, and CurrentCurrency.
			if(ActiveScreen.Name == "AccountEditScreen")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				if(CurrentItem != null)
				{
					tempRect = ScaleRect(new Rectangle(110, 43, 118, 64));
					gMain.DrawString(CurrentItemText, Font10, BlackBrush, tempRect, sf);
					int pos = GetItemPos(CurrentItem, "Account") + 1;
					sf.Alignment = StringAlignment.Center;
					tempRect = ScaleRect(new Rectangle(164, 100, 70, 70));
					gMain.DrawString(pos.ToString(), Font14, BlackBrush, tempRect, sf);
					hdc = gMain.GetHdc();
					try
					{
						PNGImageFactory.CreateImageFromFile(ExePath + "Images\\" + CurrentItemImage, out image);
						destRect = new OpenNETCF.Drawing.Imaging.RECT((int)(110 * ScaleKoeff), (int)(147 * ScaleKoeff), (int)(158 * ScaleKoeff), (int)(195 * ScaleKoeff));
						image.Draw(hdc, destRect, null);
					}
					catch{}
					finally
					{
						gMain.ReleaseHdc(hdc);
					}
					// The currency is drawn after the image, whether or not the image loaded.
					tempRect = ScaleRect(new Rectangle(164, 136, 228, 64));
					sf.Alignment = StringAlignment.Near;
					gMain.DrawString(CurrentCurrency, Font10, BlackBrush, tempRect, sf);
				}
			}

			// New account screen: the pending name, then either the not-defined text or the chosen
			// image. NewCurrency is drawn only in the branch with an image.
			if(ActiveScreen.Name == "NewAccountScreen")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				if(CurrentItem != null)
				{
					tempRect = ScaleRect(new Rectangle(110, 43, 118, 64));
					gMain.DrawString(NewItemText, Font10, BlackBrush, tempRect, sf);
					if(NewItemImage == "")
					{
						tempRect = ScaleRect(new Rectangle(110, 136, 108, 64));
						gMain.DrawString(GetWord("_Not_defined"), Font10, BlackBrush, tempRect, sf);
					}
					else
					{
						hdc = gMain.GetHdc();
						try
						{
							PNGImageFactory.CreateImageFromFile(ExePath + "Images\\" + NewItemImage, out image);
							destRect = new OpenNETCF.Drawing.Imaging.RECT((int)(110 * ScaleKoeff), (int)(147 * ScaleKoeff), (int)(158 * ScaleKoeff), (int)(195 * ScaleKoeff));
							image.Draw(hdc, destRect, null);
						}
						catch{}
						finally
						{
							gMain.ReleaseHdc(hdc);
						}
						tempRect = ScaleRect(new Rectangle(164, 136, 228, 64));
						gMain.DrawString(NewCurrency, Font10, BlackBrush, tempRect, sf);
					}
				}
			}

			// Report and history filters. Equal ReportDate1 and ReportDate2 are treated as no date
			// range and show the localized word for all. Otherwise the start and end labels and
			// timestamps fill four 16-unit lines at base rows 43, 59, 80 and 96. The category name
			// appears in the second slot.
			if(ActiveScreen.Name == "Report1ExpenseSetupScreen" || ActiveScreen.Name == "Report1IncomeSetupScreen" ||
				ActiveScreen.Name == "ExpenseHistorySetupScreen" || ActiveScreen.Name == "IncomeHistorySetupScreen")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				tempRect = ScaleRect(new Rectangle(110, 43, 118, 64));
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Far;
				}
				else
				{
					sf.Alignment = StringAlignment.Near;
				}

				if(ReportDate1 == ReportDate2)
				{
					tempRect = ScaleRect(new Rectangle(110, 43, 88, 64));
					gMain.DrawString(GetWord("_All"), Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					tempRect = ScaleRect(new Rectangle(110, 43, 88, 16));
					gMain.DrawString(GetWord("_StartDate").Trim(' ') + ":", Font10, BlackBrush, tempRect, sf);
					tempRect = ScaleRect(new Rectangle(110, 43+16, 88, 16));
					// Timestamps are built as year-month-day hour:minute, with each part except
					// the year passed through NormaliseDateTimeItem.
					tempString = ReportDate1.Year + "-" + NormaliseDateTimeItem(ReportDate1.Month.ToString()) + "-" + NormaliseDateTimeItem(ReportDate1.Day.ToString()) + " " + 
						NormaliseDateTimeItem(ReportDate1.Hour.ToString()) + ":" + NormaliseDateTimeItem(ReportDate1.Minute.ToString());
					gMain.DrawString(tempString, Font8, GrayBrush, tempRect, sf);
					tempRect = ScaleRect(new Rectangle(110, 43+32+5, 88, 16));
					gMain.DrawString(GetWord("_EndDate").Trim(' ') + ":", Font10, BlackBrush, tempRect, sf);
					tempRect = ScaleRect(new Rectangle(110, 43+48+5, 88, 16));
					tempString = ReportDate2.Year + "-" + NormaliseDateTimeItem(ReportDate2.Month.ToString()) + "-" + NormaliseDateTimeItem(ReportDate2.Day.ToString()) + " " + 
						NormaliseDateTimeItem(ReportDate2.Hour.ToString()) + ":" + NormaliseDateTimeItem(ReportDate2.Minute.ToString());
					gMain.DrawString(tempString, Font8, GrayBrush, tempRect, sf);
				}
				
				tempRect = ScaleRect(new Rectangle(110, 136, 108, 64));
				if(ActiveScreen.Name == "Report1ExpenseSetupScreen" || ActiveScreen.Name == "ExpenseHistorySetupScreen")
				{
					gMain.DrawString(ExpenseReportCategory, Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					gMain.DrawString(IncomeReportCategory, Font10, BlackBrush, tempRect, sf);
				}
			}

			// Transfer screen: the target account name, then the rate with any '-' removed,
			// followed by CurrentAccountCurrency. The rate is shown unformatted when it equals the
			// localized not-defined text, which is the value tested for.
			if(ActiveScreen.Name == "TransferScreen")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				tempRect = ScaleRect(new Rectangle(110, 43, 118, 64));
				gMain.DrawString(GetAccountName(TransferAccountID), Font10, BlackBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(110, 136, 108, 64));
				if(TransferRate != GetWord("_Not_defined"))
				{
					gMain.DrawString(Support.SupportUtilities.GetMoneyString2(TransferRate.Replace("-", ""), false, true, NumberFormat) + " " + CurrentAccountCurrency, Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					gMain.DrawString(TransferRate, Font10, BlackBrush, tempRect, sf);
				}
			}

			// Second report type setup, which shows only the category, at base row 90.
			if(ActiveScreen.Name == "Report2ExpenseSetupScreen" || 
			   ActiveScreen.Name == "Report2IncomeSetupScreen")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				tempRect = ScaleRect(new Rectangle(110, 90, 108, 64));
				if(ActiveScreen.Name == "Report2ExpenseSetupScreen")
				{
					gMain.DrawString(ExpenseReportCategory, Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					gMain.DrawString(IncomeReportCategory, Font10, BlackBrush, tempRect, sf);
				}
			}

			// Year pickers: ReportYear in Font19 inside the value rectangle, and the select-year
			// caption in a box of the same size shifted up 33 scaled units. The top inset of the
			// year is 3 plain pixels.
			if(ActiveScreen.Name == "ReportExpenseYearSelectScreen" || ActiveScreen.Name == "ReportIncomeYearSelectScreen" ||
				ActiveScreen.Name == "Report1ExpenseDate1YearSelectScreen" || ActiveScreen.Name == "Report1ExpenseDate2YearSelectScreen" || 
				ActiveScreen.Name == "Report1IncomeDate1YearSelectScreen" || ActiveScreen.Name == "Report1IncomeDate2YearSelectScreen" || 
				ActiveScreen.Name == "HistoryExpenseYearSelectScreen" || ActiveScreen.Name == "HistoryIncomeYearSelectScreen" ||
				ActiveScreen.Name == "HistoryExpenseDate1YearSelectScreen" || ActiveScreen.Name == "HistoryExpenseDate2YearSelectScreen" || 
				ActiveScreen.Name == "HistoryIncomeDate1YearSelectScreen" || ActiveScreen.Name == "HistoryIncomeDate2YearSelectScreen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(tempRect.Width != 0)
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(ReportYear.ToString(), Font19, BlackBrush, new Rectangle(tempRect.Left + (int)(3 * ScaleKoeff), tempRect.Top + 3, tempRect.Width - (int)(4 * ScaleKoeff), tempRect.Height - (int)(3 * ScaleKoeff)), sf);
						
						sf.Alignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_Select_year") + ":", Font10, BlackBrush, new Rectangle(tempRect.Left + (int)(3 * ScaleKoeff), tempRect.Top - (int)(33 * ScaleKoeff), tempRect.Width, tempRect.Height), sf);
					}
				}
			}

			// Export year picker, laid out like the report year pickers but showing ExportYear.
			if(ActiveScreen.Name == "ExportDate1YearSelectScreen" || ActiveScreen.Name == "ExportDate2YearSelectScreen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(tempRect.Width != 0)
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(ExportYear.ToString(), Font19, BlackBrush, new Rectangle((int)(tempRect.Left + 3 * ScaleKoeff), tempRect.Top + 3, (int)(tempRect.Width - 4 * ScaleKoeff), tempRect.Height - (int)(3 * ScaleKoeff)), sf);
						
						sf.Alignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_Select_year") + ":", Font10, BlackBrush, new Rectangle((int)(tempRect.Left + 3 * ScaleKoeff), (int)(tempRect.Top - 33 * ScaleKoeff), tempRect.Width, tempRect.Height), sf);
					}
				}
			}

			// Day pickers for report and history ranges, laid out like the year pickers but
			// showing ReportDay.
			if(ActiveScreen.Name == "Report1ExpenseDate1DaySelectScreen" || ActiveScreen.Name == "Report1ExpenseDate2DaySelectScreen" || 
				ActiveScreen.Name == "Report1IncomeDate1DaySelectScreen" || ActiveScreen.Name == "Report1IncomeDate2DaySelectScreen" || 
				ActiveScreen.Name == "HistoryExpenseDate1DaySelectScreen" || ActiveScreen.Name == "HistoryExpenseDate2DaySelectScreen" || 
				ActiveScreen.Name == "HistoryIncomeDate1DaySelectScreen" || ActiveScreen.Name == "HistoryIncomeDate2DaySelectScreen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(tempRect.Width != 0)
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(ReportDay.ToString(), Font19, BlackBrush, new Rectangle((int)(tempRect.Left + 3 * ScaleKoeff), tempRect.Top + 3, (int)(tempRect.Width - 4 * ScaleKoeff), (int)(tempRect.Height - 3 * ScaleKoeff)), sf);
						
						sf.Alignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_Select_day") + ":", Font10, BlackBrush, new Rectangle((int)(tempRect.Left + 3 * ScaleKoeff), (int)(tempRect.Top - 33 * ScaleKoeff), tempRect.Width, tempRect.Height), sf);
					}
				}
			}

			// Export day pickers, showing ExportDay in the same layout.
			if(ActiveScreen.Name == "ExportDate1DaySelectScreen" || ActiveScreen.Name == "ExportDate2DaySelectScreen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(tempRect.Width != 0)
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(ExportDay.ToString(), Font19, BlackBrush, new Rectangle((int)(tempRect.Left + 3 * ScaleKoeff), tempRect.Top + 3, (int)(tempRect.Width - 4 * ScaleKoeff), (int)(tempRect.Height - 3 * ScaleKoeff)), sf);
						
						sf.Alignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_Select_day") + ":", Font10, BlackBrush, new Rectangle((int)(tempRect.Left + 3 * ScaleKoeff), (int)(tempRect.Top - 33 * ScaleKoeff), tempRect.Width, tempRect.Height), sf);
					}
				}
			}

			// Date change screens use two value rectangles: the first gets the year and month
			// name, the second the day. Only Count > 0 is checked before index 1 is read, so these
			// screens need both rectangles. The month name comes from GetWord with the month
			// number appended, as in "_Month3".
			if(ActiveScreen.Name == "ExpenseHistoryChangeDate" || ActiveScreen.Name == "IncomeHistoryChangeDate" ||
				ActiveScreen.Name == "DepositeHistoryChangeDate" || ActiveScreen.Name == "DebtsHistoryChangeDate" ||
				ActiveScreen.Name == "TransfersHistoryChangeDate")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					sf.Alignment = StringAlignment.Near;
					sf.LineAlignment = StringAlignment.Center;
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(tempRect.Width != 0)
					{
						gMain.DrawString(CurrentTransactionYear + " " + GetWord("_Month" + CurrentTransactionMonth.ToString()), Font14, BlackBrush, new Rectangle((int)(tempRect.Left + 3 * ScaleKoeff), tempRect.Top + 3, (int)(tempRect.Width - 4 * ScaleKoeff), (int)(tempRect.Height - 3 * ScaleKoeff)), sf);
					}
					tempRect = ScaleRect((Rectangle)valueRectangles[1]);
					if(tempRect.Width != 0)
					{
						sf.Alignment = StringAlignment.Center;
						gMain.DrawString(CurrentTransactionDay.ToString(), Font14, BlackBrush, new Rectangle((int)(tempRect.Left + 3 * ScaleKoeff), tempRect.Top + 3, (int)(tempRect.Width - 4 * ScaleKoeff), (int)(tempRect.Height - 3 * ScaleKoeff)), sf);
					}
				}
			}

			// Time change screens: the hour in the first rectangle and the minute in the second,
			// both centred and printed without padding, so 9:05 shows as 9 and 5.
			if(ActiveScreen.Name == "ExpenseHistoryChangeTime" || ActiveScreen.Name == "IncomeHistoryChangeTime" ||
				ActiveScreen.Name == "DepositeHistoryChangeTime" || ActiveScreen.Name == "DebtsHistoryChangeTime" ||
				ActiveScreen.Name == "TransfersHistoryChangeTime")
			{ 
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Center;
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(tempRect.Width != 0)
					{
						gMain.DrawString(CurrentTransactionHour.ToString(), Font14, BlackBrush, new Rectangle((int)(tempRect.Left + 3 * ScaleKoeff), tempRect.Top + 3, (int)(tempRect.Width - 4 * ScaleKoeff), (int)(tempRect.Height - 3 * ScaleKoeff)), sf);
					}
					tempRect = ScaleRect((Rectangle)valueRectangles[1]);
					if(tempRect.Width != 0)
					{
						gMain.DrawString(CurrentTransactionMinute.ToString(), Font14, BlackBrush, new Rectangle((int)(tempRect.Left + 3 * ScaleKoeff), tempRect.Top + 3, (int)(tempRect.Width - 4 * ScaleKoeff), (int)(tempRect.Height - 3 * ScaleKoeff)), sf);
					}
				}
			}
			
			// History entry view: the date and time, the category name and the amount are stacked
			// in one 168 by 70 box using top, centre and bottom line alignment. A non-empty
			// comment goes in gray on a 28-unit band below.
			if(ActiveScreen.Name == "ExpenseHistoryEditScreen" || ActiveScreen.Name == "IncomeHistoryEditScreen" ||
				ActiveScreen.Name == "DepositeHistoryEditScreen" || ActiveScreen.Name == "DebtsHistoryEditScreen")
			{
				tempRect = ScaleRect(new Rectangle(36, 36, 168, 70));

				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Near;
				sf.FormatFlags = StringFormatFlags.NoClip;
				gMain.DrawString(CurrentTransactionDT, Font8, BlueBrush, tempRect, sf);
				sf.LineAlignment = StringAlignment.Center;
				gMain.DrawString(CurrentTransactionArticleName, Font12, BlackBrush, tempRect, sf);
				sf.LineAlignment = StringAlignment.Far;
				gMain.DrawString(Support.SupportUtilities.GetMoneyString(CurrentTransactionValue, false, NumberFormat), Font14, BlackBrush, tempRect, sf);
				if(CurrentTransactionComment != "")
				{
					DrawMultiLineString(gMain, CurrentTransactionComment, ScaleRect(new Rectangle(12, 106, 216, 28)), GrayBrush, Font10, ' ', StringAlignment.Center, true);
				}
			}

			// Transfer entry view: the target name has " <-" removed and is shown after the
			// transfer word and "->". The amount line adds the rate and CurrentAccountCurrency in
			// parentheses.
			if(ActiveScreen.Name == "TransfersHistoryEditScreen")
			{
				tempRect = ScaleRect(new Rectangle(36, 36, 168, 70));

				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Near;
				sf.FormatFlags = StringFormatFlags.NoClip;
				gMain.DrawString(CurrentTransactionDT, Font8, BlueBrush, tempRect, sf);

				sf.LineAlignment = StringAlignment.Center;
				gMain.DrawString(GetWord("_Transfer") + " -> " + CurrentTransactionArticleName.Replace(" <-", ""), Font12, BlackBrush, tempRect, sf);
				sf.LineAlignment = StringAlignment.Far;
				gMain.DrawString(Support.SupportUtilities.GetMoneyString(CurrentTransactionValue, false, NumberFormat) + " (" + GetWord("_Rate").ToLower() + ": " + 
					Support.SupportUtilities.GetMoneyString2(CurrentTransactionRate, false, true, NumberFormat) + " " + CurrentAccountCurrency + ")", Font14, BlackBrush, tempRect, sf);
				if(CurrentTransactionComment != "")
				{
					DrawMultiLineString(gMain, CurrentTransactionComment, ScaleRect(new Rectangle(12, 106, 216, 28)), GrayBrush, Font10, ' ', StringAlignment.Center, true);
				}
			}

			// Restore point view: a title, the date and the time, stacked in one box by line
			// alignment.
			if(ActiveScreen.Name == "DataRestorePointEditScreen")
			{
				tempRect = ScaleRect(new Rectangle(36, 46, 168, 70));
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Near;
				gMain.DrawString(GetWord("_RestorePoint"), Font12, BlackBrush, tempRect, sf);
				sf.LineAlignment = StringAlignment.Center;
				gMain.DrawString(CurrentRestorePoint.DateText, Font14, BlackBrush, tempRect, sf);
				sf.LineAlignment = StringAlignment.Far;
				gMain.DrawString(CurrentRestorePoint.TimeText, Font12, BlackBrush, tempRect, sf);
			}

			// Restore point list: up to five rows (indexes 0 to 4) of RestorePoints, each 35.8
			// base units tall. Each row has the time at the top left in blue, the date in the
			// middle and the file size on the opposite side, and a page line follows the rows.
			if(ActiveScreen.Name == "DataRestoreScreen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(RestorePoints.Count == 0)
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_No_data"), Font10, BlackBrush, tempRect, sf);
					}
					else
					{
						sf.LineAlignment = StringAlignment.Center;
						double dy = 35.8;
						for(j = 0; j < RestorePoints.Count; j++)
						{
							if(j > 4)
							{
								break;
							}
							RestorePoint restorePoint = (RestorePoint)RestorePoints[j];
							// Row tops are rounded by Convert.ToInt32. With ScaleKoeff 1 and a
							// list top of 40, row 2 starts at 40 + 1 + 71.6 = 112.6, which becomes
							// 113, and every row is 36 pixels tall.
							tempRect2 = new Rectangle((int)(tempRect.Left + 1 * ScaleKoeff), Convert.ToInt32(tempRect.Top + 1 * ScaleKoeff + j * dy * ScaleKoeff), tempRect.Width - 1, Convert.ToInt32(dy * ScaleKoeff));
							// While DrawRow is set, the row overlapping RowUpdateRect is
							// highlighted, and the fill covers RowUpdateRect itself rather than
							// the row. Other odd rows get RowBrush, which gives alternating
							// stripes.
							if(DrawRow && RowUpdateRect.Width != 0 && tempRect2.IntersectsWith(RowUpdateRect))
							{
								SolidBrush rowBrush = new SolidBrush(Color.FromArgb(254, 202, 139));
								gMain.FillRectangle(rowBrush, RowUpdateRect);
								rowBrush.Dispose();
							}
							else
							{
								if(j % 2 != 0)
								{
									gMain.FillRectangle(RowBrush, tempRect2);
								}
							}
							sf.Alignment = StringAlignment.Near;
							sf.LineAlignment = StringAlignment.Near;
							
							// TimeText must have three ':'-separated parts. Each part is
							// left-padded to two digits, so "9:5:3" becomes "09:05:03".
							string[] timeItems = restorePoint.TimeText.Split(':');
							tempString = timeItems[0].PadLeft(2, '0') + ":" + timeItems[1].PadLeft(2, '0') + ":" + timeItems[2].PadLeft(2, '0');
							gMain.DrawString(tempString, Font8, BlueBrush, new Rectangle((int)(tempRect2.X + 3 * ScaleKoeff), tempRect2.Y, (int)(tempRect2.Width - 6 * ScaleKoeff), (int)(tempRect2.Height - 6 * ScaleKoeff)), sf);
							if(Language == "he")
							{
								sf.Alignment = StringAlignment.Far;
							}
							else
							{
								sf.Alignment = StringAlignment.Near;
							}
							sf.LineAlignment = StringAlignment.Center;
							
							string dateText = restorePoint.DateText;
							Brush dateBrush = BlackBrush;
							// Automatic restore points get an "(auto)" suffix and red text.
							if(restorePoint.Auto)
							{
								dateText = dateText + " (auto)";
								dateBrush = RedBrush;
							}
							
							gMain.DrawString(dateText, Font10, dateBrush, new Rectangle((int)(tempRect2.X + 3 * ScaleKoeff), tempRect2.Y, (int)(tempRect2.Width - 6 * ScaleKoeff), tempRect2.Height), sf);
							if(Language == "he")
							{
								sf.Alignment = StringAlignment.Near;
							}
							else
							{
								sf.Alignment = StringAlignment.Far;
							}
							sf.LineAlignment = StringAlignment.Center;
							gMain.DrawString(restorePoint.FileSize, Font10, BlackBrush, new Rectangle((int)(tempRect2.Left + 3 * ScaleKoeff), tempRect2.Top, (int)(tempRect2.Width - 6 * ScaleKoeff), tempRect2.Height), sf);
						}
						// Five rows per page, rounded up: 12 restore points give 12 / 5 = 2, plus
						// 1 for the remainder, so 3 pages. CurrentRestorePointIndex 7 is on page 7
						// / 5 + 1 = 2. For "he" the parts of the page line are joined in reverse
						// order.
						int maxPage = CurrentRestorePointsSize / 5;
						if(CurrentRestorePointsSize % 5 > 0)
						{
							maxPage++;
						}
						tempRect = ScaleRect(new Rectangle(88, 275, 141, 20));
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						if(Language == "he")
						{
							gMain.DrawString(maxPage.ToString() + " " + GetWord("_From") + " " + (CurrentRestorePointIndex / 5 + 1).ToString() + " " + GetWord("_Page"), Font10, BlueBrush, tempRect, sf);
						}
						else
						{
							gMain.DrawString(GetWord("_Page") + " " + (CurrentRestorePointIndex / 5 + 1).ToString() + " " + GetWord("_From") + " " + maxPage.ToString(), Font10, BlueBrush, tempRect, sf);
						}
					}
				}

				// Row highlight refresh: only RowUpdateRect of the finished bitmap goes to the
				// form, at the same vertical offset the full frame would use, and the method
				// returns. The full blit, the bottom panel and the waiting bar are skipped. The
				// three disposables are released here because the common cleanup at the end is not
				// reached.
				if(DrawRow)
				{
					if(RowUpdateRect.Width != 0)
					{
						int rowYPos = (this.Height - ScreenHeight) / 2;
            if(wideScreenType != WideScreenType.wstNone)
            {
              rowYPos = 0;
            }

						e.Graphics.DrawImage(destBitmap, RowUpdateRect.Left, rowYPos + RowUpdateRect.Top, RowUpdateRect, GraphicsUnit.Pixel);
						System.Threading.Thread.Sleep(60);
						sf.Dispose();
						gMain.Dispose();
						destBitmap.Dispose();
						return;
					}
				}
			}

			// History lists: up to five rows of HistoryTable, styled like the restore point list.
			// Each row shows the timestamp, the account name when all accounts are listed, a
			// comment, the category and the amount.
			if(ActiveScreen.Name == "ExpenseHistoryScreen" || ActiveScreen.Name == "IncomeHistoryScreen" ||
				ActiveScreen.Name == "DepositeHistoryScreen" || ActiveScreen.Name == "DebtsHistoryScreen" ||
				ActiveScreen.Name == "AllHistoryScreen" || ActiveScreen.Name == "TransfersHistoryScreen" ||
				ActiveScreen.Name == "FindHistoryScreen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(HistoryTable.Rows.Count == 0)
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_No_data"), Font10, BlackBrush, tempRect, sf);
						tempRect = ScaleRect(new Rectangle(88, 275, 141, 20));
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_No_pages"), Font10, BlueBrush, tempRect, sf);
					}
					else
					{
						sf.LineAlignment = StringAlignment.Center;
						double dy = 35.8;
						for(j = 0; j < HistoryTable.Rows.Count; j++)
						{
							if(j > 4)
							{
								break;
							}
							tempRect2 = new Rectangle((int)(tempRect.Left + 1 * ScaleKoeff), Convert.ToInt32(tempRect.Top + 1 * ScaleKoeff + j * dy * ScaleKoeff), tempRect.Width - 1, Convert.ToInt32(dy * ScaleKoeff));
							if(DrawRow && RowUpdateRect.Width != 0 && tempRect2.IntersectsWith(RowUpdateRect))
							{
								SolidBrush rowBrush = new SolidBrush(Color.FromArgb(254, 202, 139));
								gMain.FillRectangle(rowBrush, RowUpdateRect);
								rowBrush.Dispose();
							}
							else
							{
								if(j % 2 != 0)
								{
									gMain.FillRectangle(RowBrush, tempRect2);
								}
							}
							sf.LineAlignment = StringAlignment.Near;
							sf.Alignment = StringAlignment.Near;

							// DT must be "<date> <time>", with a ':' in the time. The date part is
							// kept as is, and the hour and minute are padded, so a time of
							// "9:5:00" is shown as "09:05".
							tempString = HistoryTable.Rows[j]["DT"].ToString();
							string[] dtItems = tempString.Split(' ');
							string[] tItems = dtItems[1].Split(':');
							gMain.DrawString(dtItems[0] + " " + tItems[0].PadLeft(2, '0') + ":" + tItems[1].PadLeft(2, '0'), Font8, BlueBrush, new Rectangle((int)(tempRect2.X + 3 * ScaleKoeff), tempRect2.Y, (int)(tempRect2.Width - 6 * ScaleKoeff), tempRect2.Height), sf);
							
							// When CurrentAccount is "0", each row also names its account at the
							// right, found with GetAccountName.
							if(CurrentAccount == "0")
							{
								sf.Alignment = StringAlignment.Far;
								gMain.DrawString(GetAccountName(HistoryTable.Rows[j]["ACCOUNT"].ToString()), Font8, BlueBrush, new Rectangle((int)(tempRect2.X + 3 * ScaleKoeff), tempRect2.Y, (int)(tempRect2.Width - 6 * ScaleKoeff), tempRect2.Height), sf);
							}
							
							if(HistoryTable.Rows[j]["COMMENT"].ToString() != "")
							{
								sf.LineAlignment = StringAlignment.Far;
								if(Language == "he")
								{
									sf.Alignment = StringAlignment.Far;
								}
								else
								{
									sf.Alignment = StringAlignment.Near;
								}
								gMain.DrawString(HistoryTable.Rows[j]["COMMENT"].ToString(), Font8, GrayBrush, new Rectangle((int)(tempRect2.X + 3 * ScaleKoeff), tempRect2.Y, (int)(tempRect2.Width - 6 * ScaleKoeff), tempRect2.Height), sf);
							}

							string articleText = HistoryTable.Rows[j]["ARTICLE_NAME"].ToString();
							string valueText = Support.SupportUtilities.GetMoneyString(HistoryTable.Rows[j]["VALUE"].ToString(), false, NumberFormat);
							Brush itemBrush = BlackBrush;
							if(ActiveScreen.Name == "DepositeHistoryScreen" || ActiveScreen.Name == "DebtsHistoryScreen" ||
								ActiveScreen.Name == "AllHistoryScreen" || ActiveScreen.Name == "FindHistoryScreen")
							{
								// On the deposit, debt, all and search lists, STATE "1" marks a
								// row as closed: the closed word is appended and the text turns
								// gray.
								if(HistoryTable.Rows[j]["STATE"].ToString() == "1")
								{
									articleText = articleText + "(" + GetWord("_Closed") + ")";
									itemBrush = GrayBrush;
								}
							}
							// A TR_TYPE 10 row with a non-negative amount is grayed. The formatted
							// amount must not be empty for valueText[0] to work.
							if(HistoryTable.Rows[j]["TR_TYPE"].ToString() == "10" && valueText[0] != '-')
							{
								itemBrush = GrayBrush;
							}
							
							sf.LineAlignment = StringAlignment.Center;
							if(Language == "he")
							{
								sf.Alignment = StringAlignment.Far;
							}
							else
							{
								sf.Alignment = StringAlignment.Near;
							}
							
							// On the all and search lists, a row whose STATE is not "-1" gets a
							// bold category name. The bold font is a new 10-point font in Font10's
							// family, created and disposed for each row, so its size does not
							// follow Font10's own size.
							if((ActiveScreen.Name == "AllHistoryScreen" || ActiveScreen.Name == "FindHistoryScreen") && HistoryTable.Rows[j]["STATE"].ToString() != "-1")
							{
								Font boldFont = new Font(Font10.Name, 10, FontStyle.Bold);
								gMain.DrawString(articleText, boldFont, itemBrush, new Rectangle((int)(tempRect2.X + 3 * ScaleKoeff), (int)(tempRect2.Y + 3 * ScaleKoeff), (int)(tempRect2.Width - 6 * ScaleKoeff), (int)(tempRect2.Height - 6 * ScaleKoeff)), sf);
								boldFont.Dispose();
							}
							else
							{
								gMain.DrawString(articleText, Font10, itemBrush, new Rectangle((int)(tempRect2.X + 3 * ScaleKoeff), (int)(tempRect2.Y + 3 * ScaleKoeff), (int)(tempRect2.Width - 6 * ScaleKoeff), (int)(tempRect2.Height - 6 * ScaleKoeff)), sf);
							}
							
							if(Language == "he")
							{
								sf.Alignment = StringAlignment.Near;
							}
							else
							{
								sf.Alignment = StringAlignment.Far;
							}
							sf.LineAlignment = StringAlignment.Center;
							// On the all, search and transfer lists, the amount colour follows its
							// sign: red when the formatted text starts with '-', green otherwise.
							// Other lists keep the row brush.
							if(ActiveScreen.Name == "AllHistoryScreen" || ActiveScreen.Name == "FindHistoryScreen" || ActiveScreen.Name == "TransfersHistoryScreen")
							{
								if(valueText[0] == '-')
								{
									itemBrush = RedBrush;
								}
								else
								{
									itemBrush = GreenBrush;
								}
							}
							gMain.DrawString(valueText, Font10, itemBrush, new Rectangle(tempRect2.Left + (int)(3 * ScaleKoeff), tempRect2.Top, tempRect2.Width - (int)(6 * ScaleKoeff), tempRect2.Height), sf);
						}
						// Pages of five, rounded up as in the restore list: 10 entries make 2
						// pages and 11 make 3.
						int maxPage = CurrentHistorySize / 5;
						if(CurrentHistorySize % 5 > 0)
						{
							maxPage++;
						}
						tempRect = ScaleRect(new Rectangle(88, 275, 141, 20));
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						if(Language == "he")
						{
							gMain.DrawString(GetWord("_Page") + " " + (CurrentHistoryIndex / 5 + 1).ToString() + " " + GetWord("_From") + " " + maxPage.ToString(), Font10, BlueBrush, tempRect, sf);
						}
						else
						{
							gMain.DrawString(GetWord("_Page") + " " + (CurrentHistoryIndex / 5 + 1).ToString() + " " + GetWord("_From") + " " + maxPage.ToString(), Font10, BlueBrush, tempRect, sf);
						}
					}
				}

				// The same strip-only refresh as for the restore list.
				if(DrawRow)
				{
					if(RowUpdateRect.Width != 0)
					{
						int rowYPos = (this.Height - ScreenHeight) / 2;
            if(wideScreenType != WideScreenType.wstNone)
            {
              rowYPos = 0;
            }
						
						e.Graphics.DrawImage(destBitmap, RowUpdateRect.Left, rowYPos + RowUpdateRect.Top, RowUpdateRect, GraphicsUnit.Pixel);
						System.Threading.Thread.Sleep(60);
						sf.Dispose();
						gMain.Dispose();
						destBitmap.Dispose();
						return;
					}
				}
			}

			// Category report. A total line is drawn at base (15, 208), with the first account's
			// currency after a comma. The list is then drawn as a bar chart, a pie or a paged
			// table, chosen by reportType, with a pager line at the bottom.
			if(ActiveScreen.Name == "Report1ExpenseScreen" || ActiveScreen.Name == "Report1IncomeScreen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					tempRect2 = ScaleRect(new Rectangle(15, 208, 212, 15));
					
					sf.LineAlignment = StringAlignment.Center;
					string currency = "";
					if(Accounts.Count > 0)
					{
						currency = ", " + GetAccountCurrency(Accounts[0]);
					}
					if(Language == "he")
					{
						sf.Alignment = StringAlignment.Far;
					}
					else
					{
						sf.Alignment = StringAlignment.Near;
					}
					gMain.DrawString(GetWord("_Total2") + currency, Font10, BlueBrush, tempRect2, sf);
					if(Language == "he")
					{
						sf.Alignment = StringAlignment.Near;
					}
					else
					{
						sf.Alignment = StringAlignment.Far;
					}
					gMain.DrawString(Support.SupportUtilities.GetMoneyString(CurrentReportSum.ToString(), false, NumberFormat), Font10, BlueBrush, tempRect2, sf);

					if(ReportList.Count == 0)
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_No_data"), Font10, BlackBrush, tempRect, sf);
						tempRect = ScaleRect(new Rectangle(88, 275, 141, 20));
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_No_pages"), Font10, BlueBrush, tempRect, sf);
					}
          else
          {
						if(reportType == ReportType.Hystogramm)
						{
							// The bars are drawn into an off-screen GraphicsX buffer the size of
							// the value box minus 2 scaled units, which is then copied into gMain.
							int cx = (int)(tempRect.Width - 2 * ScaleKoeff);
							int cy = tempRect.Height;
							XrossOne.Drawing.GraphicsX gx = new XrossOne.Drawing.GraphicsX(cx, cy);
							gx.Clear(Color.White);
							gx.ResetTransform();
							// Each item gets a slot of 2 * fx: a bar fx wide and a gap fx wide.
							// With a 200-pixel buffer, ScaleKoeff 1 and 4 items, fx = (200 - 8) /
							// 8 = 24.
							float fx = (cx - 8 * ScaleKoeff) / (2 * ReportList.Count);
							float fSize = cy - 40 * ScaleKoeff;
							// Heights are relative to ReportList[0], which gets the full height
							// fSize. With values 50 and 25, a sum of 100 and an fSize of 100:
							// fMaxValue = 50 and k = 2, so bar 0 is 100 high and bar 1 is 50. A
							// later value larger than the first would be taller than fSize. Any
							// bar under one pixel is drawn one pixel high.
							float fMaxValue = (float)((ReportList[0].value * fSize) / CurrentReportSum);
							float k = fSize / fMaxValue;
							for(i = 0; i < ReportList.Count; i++)
							{
								float fValue = k * (float)((ReportList[i].value * fSize) / CurrentReportSum);
								if(fValue < 1)
								{
									fValue = 1;
								}
								// Bar i starts at fx / 2 + 4 units + i * 2 * fx, and its bottom is
								// at fSize + 5 units.
								gx.FillRectangle(new XrossOne.Drawing.SolidBrushX(GetColorByNumber(i)), new Rectangle(Convert.ToInt32(fx / 2 + 4 * ScaleKoeff + i * 2 * fx), (int)(fSize - fValue + 5 * ScaleKoeff), Convert.ToInt32(fx), (int)fValue));
							}
							// The marker x is the bar's left edge plus fx / 2, which is the centre
							// of the selected bar. With fx 24, ScaleKoeff 1 and CurrentChartIndex
							// 1 it is 24 + 4 + 48 = 76, and bar 1 spans 64 to 88.
							int curX = Convert.ToInt32(fx + 4 * ScaleKoeff + CurrentChartIndex * 2 * fx);
							int curY = (int)fSize + (int)(7 * ScaleKoeff);
							// An accent-coloured baseline runs under the bars, and a short black
							// tick below it points at the selected bar.
							gx.DrawLine(new XrossOne.Drawing.PenX(Color.FromArgb(70, 174, 252)), 4 * ScaleKoeff, curY - (1 * ScaleKoeff), cx - (2 * ScaleKoeff), curY - (1 * ScaleKoeff));
							gx.DrawLine(new XrossOne.Drawing.PenX(Color.Black), curX, curY + (1 * ScaleKoeff), curX, curY + (8 * ScaleKoeff));
							
							gx.Flush(gMain, tempRect.Left + (int)(1 * ScaleKoeff), tempRect.Top + (int)(1 * ScaleKoeff));
							
							// The selected item's name and value share the bottom 30 units of the
							// box, at opposite ends.
							Rectangle labelRect = new Rectangle((int)(8 * ScaleKoeff) + tempRect.Left, tempRect.Bottom - (int)(30 * ScaleKoeff), tempRect.Width - (int)(16 * ScaleKoeff), (int)(30 * ScaleKoeff));
							
							sf.LineAlignment = StringAlignment.Center;
							if(Language == "he")
							{
								sf.Alignment = StringAlignment.Far;
							}
							else
							{
								sf.Alignment = StringAlignment.Near;
							}
							sf.LineAlignment = StringAlignment.Center;
							gMain.DrawString(ReportList[CurrentChartIndex].category_name, Font10, BlackBrush, labelRect, sf);
							if(Language == "he")
							{
								sf.Alignment = StringAlignment.Near;
							}
							else
							{
								sf.Alignment = StringAlignment.Far;
							}
							gMain.DrawString(Support.SupportUtilities.GetMoneyString(ReportList[CurrentChartIndex].value.ToString(), false, NumberFormat), Font10, BlackBrush, labelRect, sf);
						}
						if(reportType == ReportType.Pie)
						{
							int cx = (int)(tempRect.Width - 2 * ScaleKoeff);
							int cy = tempRect.Height;
							XrossOne.Drawing.GraphicsX gx = new XrossOne.Drawing.GraphicsX(cx, cy);
							gx.Clear(Color.White);
							gx.ResetTransform();
							// The pie is turned so the selected slice is centred at 90 degrees,
							// which is straight down in the GDI+ angle convention and where the
							// black tick is drawn. startAngle becomes 90, plus the slices before
							// the selection, plus half of the selection. Slices are then drawn
							// from last to first starting there. With slices of 90, 180 and 90
							// degrees and slice 1 selected, startAngle = 270; slice 2 covers 270
							// to 360 and slice 1 covers 360 to 540, centred at 450, which is 90.
							float startAngle = 90;
							float fValue = 0;
							float currentAngle = 0;
							// The pie fills the buffer except for a 30-unit strip at the bottom,
							// which is left for the label.
							Rectangle totalRect = new Rectangle(0, 0, cx, (int)(cy - 30 * ScaleKoeff));
							for(i = 0; i < ReportList.Count; i++)
							{
								fValue = (float)(ReportList[i].value * 360 / CurrentReportSum);
								if(i == CurrentChartIndex)
								{
									fValue = fValue / 2;
									startAngle = startAngle + fValue;
									break;
								}
								startAngle = startAngle + fValue;
							}
							
							for(i = ReportList.Count - 1; i >= 0; i--)
							{
								fValue = (float)(ReportList[i].value * 360 / CurrentReportSum);
								gx.FillPie(new XrossOne.Drawing.SolidBrushX(GetColorByNumber(i)), totalRect, startAngle + currentAngle, fValue);
								
								currentAngle += fValue;
							}
							
							// A wide white ring is drawn over the pie's edge, then a thin accent
							// ellipse 3 pixels inside the bounds.
							gx.DrawEllipse(new XrossOne.Drawing.PenX(Color.White, 11 * ScaleKoeff), totalRect);
							gx.DrawEllipse(new XrossOne.Drawing.PenX(Color.FromArgb(70, 174, 252), 1), totalRect.Left + 3, totalRect.Top + 3, totalRect.Width - 6, totalRect.Height - 6);
							
							gx.DrawLine(new XrossOne.Drawing.PenX(Color.Black), totalRect.Width / 2, totalRect.Bottom - (1 * ScaleKoeff), totalRect.Width / 2, totalRect.Bottom + (6 * ScaleKoeff));
							
							gx.Flush(gMain, tempRect.Left + (int)(1 * ScaleKoeff), tempRect.Top + (int)(1 * ScaleKoeff));
							
							Rectangle labelRect = new Rectangle((int)(8 * ScaleKoeff) + tempRect.Left, tempRect.Bottom - (int)(30 * ScaleKoeff), tempRect.Width - (int)(16 * ScaleKoeff), (int)(30 * ScaleKoeff));
							
							if(Language == "he")
							{
								sf.Alignment = StringAlignment.Far;
							}
							else
							{
								sf.Alignment = StringAlignment.Near;
							}
							sf.LineAlignment = StringAlignment.Center;
							gMain.DrawString(ReportList[CurrentChartIndex].category_name, Font10, BlackBrush, labelRect, sf);
							if(Language == "he")
							{
								sf.Alignment = StringAlignment.Near;
							}
							else
							{
								sf.Alignment = StringAlignment.Far;
							}
							gMain.DrawString(Support.SupportUtilities.GetMoneyString(ReportList[CurrentChartIndex].value.ToString(), false, NumberFormat), Font10, BlackBrush, labelRect, sf);
						}
						// Table views show eight rows per page starting at CurrentReportIndex,
						// each 20.375 base units tall. Stripes follow the absolute index i, so a
						// page starting at an odd index begins with a striped row. Names are on
						// one side, and either the amount or the share of CurrentReportSum is on
						// the other.
						if(reportType == ReportType.General || reportType == ReportType.ByPercent)
						{
							sf.LineAlignment = StringAlignment.Center;
							double dy = 20.375;
							for(i = CurrentReportIndex; i <= CurrentReportIndex + 7; i++)
							{
								if(i > ReportList.Count - 1)
								{
									break;
								}
								tempRect2 = new Rectangle((int)(1 * ScaleKoeff) + tempRect.Left, Convert.ToInt32(1 * ScaleKoeff + tempRect.Top + (i - CurrentReportIndex) * dy * ScaleKoeff), tempRect.Width - (int)(2 * ScaleKoeff), Convert.ToInt32(dy * ScaleKoeff));
								if(i % 2 != 0)
								{
									gMain.FillRectangle(RowBrush, tempRect2);
								}
								if(Language == "he")
								{
									sf.Alignment = StringAlignment.Far;
								}
								else
								{
									sf.Alignment = StringAlignment.Near;
								}
								gMain.DrawString(ReportList[i].category_name, Font10, BlackBrush, new Rectangle(tempRect2.Left + (int)(3 * ScaleKoeff), tempRect2.Top, tempRect2.Width - (int)(6 * ScaleKoeff), tempRect2.Height), sf);
								if(Language == "he")
								{
									sf.Alignment = StringAlignment.Near;
								}
								else
								{
									sf.Alignment = StringAlignment.Far;
								}
								sf.LineAlignment = StringAlignment.Center;
								if(reportType == ReportType.General)
								{
									gMain.DrawString(Support.SupportUtilities.GetMoneyString(ReportList[i].value.ToString(), false, NumberFormat), Font10, BlackBrush, new Rectangle(tempRect2.Left + (int)(3 * ScaleKoeff), tempRect2.Top, tempRect2.Width - (int)(6 * ScaleKoeff), tempRect2.Height), sf);
								}
								if(reportType == ReportType.ByPercent)
								{
									// The share is printed with one decimal and a '.' separator,
									// even where the culture uses ','. A value of 1 out of a total
									// of 3 gives 33.333..., shown as "33.3%".
									double percent = ((ReportList[i].value * 100) / CurrentReportSum);
									gMain.DrawString(percent.ToString("F1").Replace(',', '.') + "%", Font10, BlackBrush, new Rectangle(tempRect2.Left + (int)(3 * ScaleKoeff), tempRect2.Top, tempRect2.Width - (int)(6 * ScaleKoeff), tempRect2.Height), sf);
								}
							}
						}
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						// Charts show the selected item number (CurrentChartIndex + 1) out of
						// ReportList.Count, while tables count pages of eight.
						if(reportType == ReportType.Pie || reportType == ReportType.Hystogramm)
						{
							tempRect = ScaleRect(new Rectangle(88, 275, 141, 20));
							if(Language == "he")
							{
								gMain.DrawString(GetWord("_Item") + " " + (CurrentChartIndex + 1).ToString() + " " + GetWord("_From") + " " + ReportList.Count.ToString(), Font10, BlueBrush, tempRect, sf);
							}
							else
							{
								gMain.DrawString(GetWord("_Item") + " " + (CurrentChartIndex + 1).ToString() + " " + GetWord("_From") + " " + ReportList.Count.ToString(), Font10, BlueBrush, tempRect, sf);
								
							}
						}
						if(reportType == ReportType.General || reportType == ReportType.ByPercent)
						{
							// Pages of eight, rounded up: a CurrentReportSize of 17 gives 2 + 1 =
							// 3 pages, and CurrentReportIndex 8 is on page 2.
							int maxPage = CurrentReportSize / 8;
							if(CurrentReportSize % 8 > 0)
							{
								maxPage++;
							}
							tempRect = ScaleRect(new Rectangle(88, 275, 141, 20));
							if(Language == "he")
							{
								gMain.DrawString(GetWord("_Page") + " " + (CurrentReportIndex / 8 + 1).ToString() + " " + GetWord("_From") + " " + maxPage.ToString(), Font10, BlueBrush, tempRect, sf);
							}
							else
							{
								gMain.DrawString(GetWord("_Page") + " " + (CurrentReportIndex / 8 + 1).ToString() + " " + GetWord("_From") + " " + maxPage.ToString(), Font10, BlueBrush, tempRect, sf);
							}
						}
					}
				}
			}

			// Monthly report: up to eight rows of ReportTable, each 22.375 base units tall and
			// striped on odd rows. MONTH is on one side and the formatted VALUE on the other,
			// followed by a page line counting in eights.
			if(ActiveScreen.Name == "Report2ExpenseScreen" || ActiveScreen.Name == "Report2IncomeScreen")
			{
				valueRectangles = ActiveScreen.GetValueRectangles();
				if(valueRectangles.Count > 0)
				{
					tempRect = ScaleRect((Rectangle)valueRectangles[0]);
					if(ReportTable.Rows.Count == 0)
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_No_data"), Font10, BlackBrush, tempRect, sf);
						tempRect = ScaleRect(new Rectangle(88, 275, 141, 20));
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						gMain.DrawString(GetWord("_No_pages"), Font10, BlueBrush, tempRect, sf);
					}
					else
					{
						sf.LineAlignment = StringAlignment.Center;
						double dy = 22.375;
						for(j = 0; j < ReportTable.Rows.Count; j++)
						{
							if(j > 7)
							{
								break;
							}
							tempRect2 = new Rectangle((int)(tempRect.Left + 1 * ScaleKoeff), Convert.ToInt32(tempRect.Top + 1 * ScaleKoeff + j * dy * ScaleKoeff), (int)(tempRect.Width - 3 * ScaleKoeff), Convert.ToInt32(dy * ScaleKoeff));
							if(j % 2 != 0)
							{
								gMain.FillRectangle(RowBrush, tempRect2);
							}
							sf.LineAlignment = StringAlignment.Center;
							
							if(Language == "he")
							{
								sf.Alignment = StringAlignment.Far;
							}
							else
							{
								sf.Alignment = StringAlignment.Near;
							}
							gMain.DrawString(ReportTable.Rows[j]["MONTH"].ToString(), Font10, BlackBrush, new Rectangle((int)(tempRect2.Left + 3 * ScaleKoeff), tempRect2.Top, (int)(tempRect2.Width - 6 * ScaleKoeff), tempRect2.Height), sf);

							if(Language == "he")
							{
								sf.Alignment = StringAlignment.Near;
							}
							else
							{
								sf.Alignment = StringAlignment.Far;
							}
							gMain.DrawString(Support.SupportUtilities.GetMoneyString(ReportTable.Rows[j]["VALUE"].ToString(), false, NumberFormat), Font10, BlackBrush, new Rectangle((int)(tempRect2.Left + 3 * ScaleKoeff), tempRect2.Top, (int)(tempRect2.Width - 6 * ScaleKoeff), tempRect2.Height), sf);
						}
						int maxPage = CurrentReportSize / 8;
						if(CurrentReportSize % 8 > 0)
						{
							maxPage++;
						}
						tempRect = ScaleRect(new Rectangle(88, 275, 141, 20));
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;
						if(Language == "he")
						{
							gMain.DrawString(GetWord("_Page") + " " + (CurrentReportIndex / 8 + 1).ToString() + " " + GetWord("_From") + " " + maxPage.ToString(), Font10, BlueBrush, tempRect, sf);
						}
						else
						{
							gMain.DrawString(GetWord("_Page") + " " + (CurrentReportIndex / 8 + 1).ToString() + " " + GetWord("_From") + " " + maxPage.ToString(), Font10, BlueBrush, tempRect, sf);
						}
					}
				}
			}

			// Export settings: the account (ExportAccount "0" shows the word for all) and the date
			// range, shown as in the report filter but in the second slot.
			if(ActiveScreen.Name == "DataExportScreen")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				tempRect = ScaleRect(new Rectangle(110, 43, 118, 64));
				if(ExportAccount == "0")
				{
					gMain.DrawString(GetWord("_All"), Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					gMain.DrawString(GetAccountName(ExportAccount), Font10, BlackBrush, tempRect, sf);
				}
				if(Language == "he")
				{
					sf.Alignment = StringAlignment.Far;
				}
				else
				{
					sf.Alignment = StringAlignment.Near;
				}

				if(ExportDate1 == ExportDate2)
				{
					tempRect = ScaleRect(new Rectangle(110, 136, 88, 64));
					gMain.DrawString(GetWord("_All"), Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					tempRect = ScaleRect(new Rectangle(110, 136, 88, 16));
					gMain.DrawString(GetWord("_StartDate").Trim(' ') + ":", Font10, BlackBrush, tempRect, sf);
					tempRect = ScaleRect(new Rectangle(110, 136 + 16, 88, 16));
					tempString = ExportDate1.Year + "-" + NormaliseDateTimeItem(ExportDate1.Month.ToString()) + "-" + NormaliseDateTimeItem(ExportDate1.Day.ToString()) + " " + 
						NormaliseDateTimeItem(ExportDate1.Hour.ToString()) + ":" + NormaliseDateTimeItem(ExportDate1.Minute.ToString());
					gMain.DrawString(tempString, Font8, GrayBrush, tempRect, sf);
					tempRect = ScaleRect(new Rectangle(110, 136 + 32 + 5, 88, 16));
					gMain.DrawString(GetWord("_EndDate").Trim(' ') + ":", Font10, BlackBrush, tempRect, sf);
					tempRect = ScaleRect(new Rectangle(110, 136 + 48 + 5, 88, 16));
					tempString = ExportDate2.Year + "-" + NormaliseDateTimeItem(ExportDate2.Month.ToString()) + "-" + NormaliseDateTimeItem(ExportDate2.Day.ToString()) + " " + 
						NormaliseDateTimeItem(ExportDate2.Hour.ToString()) + ":" + NormaliseDateTimeItem(ExportDate2.Minute.ToString());
					gMain.DrawString(tempString, Font8, GrayBrush, tempRect, sf);
				}
			}

			// Export period: equal dates show the word for all in both slots; otherwise the start
			// and end timestamps are shown in Font8.
			if(ActiveScreen.Name == "DataExportPeriodScreen")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				if(ExportDate1 == ExportDate2)
				{
					tempRect = ScaleRect(new Rectangle(110, 43, 88, 64));
					gMain.DrawString(GetWord("_All"), Font10, BlackBrush, tempRect, sf);
					tempRect = ScaleRect(new Rectangle(110, 136, 88, 64));
					gMain.DrawString(GetWord("_All"), Font10, BlackBrush, tempRect, sf);
				}
				else
				{
					tempRect = ScaleRect(new Rectangle(110, 43, 88, 64));
					tempString = ExportDate1.Year + "-" + NormaliseDateTimeItem(ExportDate1.Month.ToString()) + "-" + NormaliseDateTimeItem(ExportDate1.Day.ToString()) + " " + 
						NormaliseDateTimeItem(ExportDate1.Hour.ToString()) + ":" + NormaliseDateTimeItem(ExportDate1.Minute.ToString());
					gMain.DrawString(tempString, Font8, BlackBrush, tempRect, sf);
					tempRect = ScaleRect(new Rectangle(110, 136, 88, 64));
					tempString = ExportDate2.Year + "-" + NormaliseDateTimeItem(ExportDate2.Month.ToString()) + "-" + NormaliseDateTimeItem(ExportDate2.Day.ToString()) + " " + 
						NormaliseDateTimeItem(ExportDate2.Hour.ToString()) + ":" + NormaliseDateTimeItem(ExportDate2.Minute.ToString());
					gMain.DrawString(tempString, Font8, BlackBrush, tempRect, sf);
				}
			}

			// Period screens for reports and history always show both timestamps, even when the
			// dates are equal.
			if(ActiveScreen.Name == "Report1ExpensePeriodScreen" || ActiveScreen.Name == "Report1IncomePeriodScreen" || 
				ActiveScreen.Name == "HistoryExpensePeriodScreen" || ActiveScreen.Name == "HistoryIncomePeriodScreen")
			{
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Center;
				tempRect = ScaleRect(new Rectangle(110, 43, 88, 64));
				tempString = ReportDate1.Year + "-" + NormaliseDateTimeItem(ReportDate1.Month.ToString()) + "-" + NormaliseDateTimeItem(ReportDate1.Day.ToString()) + " " + 
					NormaliseDateTimeItem(ReportDate1.Hour.ToString()) + ":" + NormaliseDateTimeItem(ReportDate1.Minute.ToString());
				gMain.DrawString(tempString, Font8, BlackBrush, tempRect, sf);
				tempRect = ScaleRect(new Rectangle(110, 136, 88, 64));
				tempString = ReportDate2.Year + "-" + NormaliseDateTimeItem(ReportDate2.Month.ToString()) + "-" + NormaliseDateTimeItem(ReportDate2.Day.ToString()) + " " + 
					NormaliseDateTimeItem(ReportDate2.Hour.ToString()) + ":" + NormaliseDateTimeItem(ReportDate2.Minute.ToString());
				gMain.DrawString(tempString, Font8, BlackBrush, tempRect, sf);
			}

			// The finished frame goes to the form: centred in the default mode, and at the top in
			// white mode, leaving the white band below it. Balance mode is handled below, because
			// it may add the panel and it splits the PIN screen.
			if(wideScreenType == WideScreenType.wstNone)
      {
			  e.Graphics.DrawImage(destBitmap, 0, yPos);
			}

			if(wideScreenType == WideScreenType.wstWhite)
			{
			  e.Graphics.DrawImage(destBitmap, 0, 0);
			}

			if(wideScreenType == WideScreenType.wstBalance)
			{
        // The bottom panel is rebuilt only on a paint of the whole client area, when there is a
        // gap below the screen and no row refresh is pending. A partial invalidation leaves the
        // panel already on the form as it is.
        if(yPos > 0 && e.ClipRectangle == this.ClientRectangle && RowUpdateRect.Width == 0)
				{
            // The panel is as wide as the form and 2 * yPos high, and it is drawn at row
            // ScreenHeight, so it reaches the bottom. A 400-pixel form with a 320-pixel screen has
            // a yPos of 40 and an 80-pixel panel starting at row 320.
            Bitmap bottomPanelBitmap = new Bitmap(this.Width, yPos * 2);
            Graphics panelGraphics = Graphics.FromImage(bottomPanelBitmap);

            // The top of the panel is a gradient strip 6 scaled units high, or 3 when yPos is
            // exactly 27. The same yPos test selects a layout in plain pixel coordinates for the
            // images and text further down.
            int gradientHeight = 6;
            if(yPos == 27)
            {
              gradientHeight = 3;
            }
					
            // The gradient is drawn in a GraphicsX buffer from (180, 180, 180) to (230, 230, 230)
            // at 90 degrees and flushed to the top of the panel. The rest is filled with the end
            // colour, so the strip blends into it.
            XrossOne.Drawing.GraphicsX topGraphicsBuffer = new XrossOne.Drawing.GraphicsX(this.Width, (int)(gradientHeight * ScaleKoeff));
            topGraphicsBuffer.ResetTransform();
            XrossOne.Drawing.LinearGradientBrushX backBrush = new XrossOne.Drawing.LinearGradientBrushX(new Rectangle(0, 0, this.Width, (int)(gradientHeight * ScaleKoeff)), Color.FromArgb(180, 180, 180), Color.FromArgb(230, 230, 230), 90);
            topGraphicsBuffer.FillRectangle(backBrush, new Rectangle(0, 0, this.Width, (int)(gradientHeight * ScaleKoeff)));
            topGraphicsBuffer.Flush(panelGraphics, 0, 0);
            topGraphicsBuffer = null;

            SolidBrush currentBackBrush = new SolidBrush(Color.FromArgb(230, 230, 230));
            panelGraphics.FillRectangle(currentBackBrush,0, (int)(gradientHeight * ScaleKoeff), this.Width, yPos * 2 - (int)(gradientHeight * ScaleKoeff));
            currentBackBrush.Dispose();

            SolidBrush textBrush = new SolidBrush(Color.FromArgb(50, 50, 50));

            // A null AccountsRootItem shows the loading text instead of account data.
            if(AccountsRootItem != null)
            {
              NeedBotomPanelUpdate = false;
              Item accountItem = null;
              // The panel describes the account whose ID equals CurrentScreenAccountID, or the
              // first account when none matches. With no accounts at all it shows the no-data
              // text.
              for(j = 0; j < AccountsRootItem.Items.Count; j++)
              {
                if(AccountsRootItem.Items[j].ID == CurrentScreenAccountID)
                {
                  accountItem = AccountsRootItem.Items[j];
                  break;
                }
              }
              if(accountItem == null)
              {
                if(AccountsRootItem.Items.Count > 0)
                {
                  accountItem = AccountsRootItem.Items[0];
                }
              }

              if(accountItem != null)
              {
                // GetAccountMonthSum fills BottomIncomeValue, BottomExpenseValue and
                // BottomSumValue through out parameters, which are formatted below.
                GetAccountMonthSum(accountItem.ID.ToString(), out BottomIncomeValue, out BottomExpenseValue, out BottomSumValue);

                hdc = panelGraphics.GetHdc();

                // With yPos 27, the background image is 304 by 37 pixels at (8, 10) and the
                // account icon is 29 pixels square at (10, 13), both unscaled. Otherwise the
                // background is 224 by 50 and the icon 42 square, in scaled units.
                if(yPos == 27)
                {
                  PNGImageFactory.CreateImageFromFile(ExePath + "Images\\System\\WideDownPanel.png", out image);
                  destRect = new OpenNETCF.Drawing.Imaging.RECT(8, 10, 8 + 304, 10 + 37);
                  image.Draw(hdc, destRect, null);

                  PNGImageFactory.CreateImageFromFile(ExePath + "Images\\" + accountItem.Image, out image);
                  destRect = new OpenNETCF.Drawing.Imaging.RECT(10, 13, 10 + 29, 13 + 29);
                  image.Draw(hdc, destRect, null);
                }
                else
                {
                  PNGImageFactory.CreateImageFromFile(ExePath + "Images\\System\\WideDownPanel.png", out image);
                  destRect = new OpenNETCF.Drawing.Imaging.RECT((int)(8 * ScaleKoeff), (int)(22 * ScaleKoeff), (int)((8 + 224) * ScaleKoeff), (int)((22 + 50) * ScaleKoeff));
                  image.Draw(hdc, destRect, null);

                  PNGImageFactory.CreateImageFromFile(ExePath + "Images\\" + accountItem.Image, out image);
                  destRect = new OpenNETCF.Drawing.Imaging.RECT((int)(10 * ScaleKoeff), (int)(25 * ScaleKoeff), (int)(10 * ScaleKoeff + 42 * ScaleKoeff), (int)(25 * ScaleKoeff + 42 * ScaleKoeff));
                  image.Draw(hdc, destRect, null);
                }
                // The HDC must be released before the DrawString calls on panelGraphics.
                panelGraphics.ReleaseHdc(hdc);
                hdc = IntPtr.Zero;
                image = null;

                sf.LineAlignment = StringAlignment.Center;
                if(Language == "he")
                {
                  sf.Alignment = StringAlignment.Far;
                }
                else
                {
                  sf.Alignment = StringAlignment.Near;
                }
                // The account name and the date share one line, with the name on the reading-start
                // side and the date on the other. The date is built from the day, the word for
                // "_Month" plus the month number, a comma and the year.
                if(yPos == 27)
                {
                  panelGraphics.DrawString(accountItem.Text, Font8, textBrush, new Rectangle(43, 10, this.Width - 12 - 48, 20), sf);
                }
                else
                {
                  panelGraphics.DrawString(accountItem.Text, Font8, textBrush, new Rectangle((int)(10 * ScaleKoeff), (int)(3 * ScaleKoeff), this.Width - (int)(20 * ScaleKoeff), (int)(20 * ScaleKoeff)), sf);
                }
                if(Language == "he")
                {
                  sf.Alignment = StringAlignment.Near;
                }
                else
                {
                  sf.Alignment = StringAlignment.Far;
                }
                tempString = DateTime.Now.Day + " " + GetWord("_Month" + DateTime.Now.Month.ToString()) + ", " + DateTime.Now.Year;
                if(yPos == 27)
                {
                  panelGraphics.DrawString(tempString, Font8, textBrush, new Rectangle(45, 10, this.Width - 48 - 12, 20), sf);
                }
                else
                {
                  panelGraphics.DrawString(tempString, Font8, textBrush, new Rectangle(Convert.ToInt32(10 * ScaleKoeff), Convert.ToInt32(3 * ScaleKoeff), Convert.ToInt32(this.Width - 20 * ScaleKoeff), Convert.ToInt32(20 * ScaleKoeff)), sf);
                }

                if(Language == "he")
                {
                  sf.Alignment = StringAlignment.Far;
                }
                else
                {
                  sf.Alignment = StringAlignment.Near;
                }
                // Labels go on the reading-start side and amounts on the other. The yPos 27 layout
                // has room only for the balance line, while the larger layout adds expense in red
                // and income in green above it. Each amount carries accountItem.Tag on the side
                // where other screens put the currency.
                Rectangle expenseRect;
                Rectangle incomeRect;
                expenseRect = new Rectangle((int)(55 * ScaleKoeff), (int)(22 * ScaleKoeff), (int)(this.Width - 70 * ScaleKoeff), (int)(20 * ScaleKoeff));
                incomeRect = new Rectangle((int)(55 * ScaleKoeff), (int)(37 * ScaleKoeff), (int)(this.Width - 70 * ScaleKoeff), (int)(20 * ScaleKoeff));

                Rectangle balanceRect;
                if(yPos == 27)
                {
                  balanceRect = new Rectangle(43, 26, this.Width - 12 - 48, 20);
                }
                else
                {
                  balanceRect = new Rectangle((int)(55 * ScaleKoeff), (int)(52 * ScaleKoeff), (int)(this.Width - 70 * ScaleKoeff), (int)(20 * ScaleKoeff));
                }
                panelGraphics.DrawString(GetWord("_Balance"), Font8, textBrush, balanceRect, sf);
                if(yPos != 27)
                {
                  panelGraphics.DrawString(GetWord("_Expense"), Font8, textBrush, expenseRect, sf);
                  panelGraphics.DrawString(GetWord("_Income"), Font8, textBrush, incomeRect, sf);
                  if(Language == "he")
                  {
                    sf.Alignment = StringAlignment.Near;
                  }
                  else
                  {
                    sf.Alignment = StringAlignment.Far;
                  }
                  if(Language == "he")
                  {
                    tempString = accountItem.Tag + " " + Support.SupportUtilities.GetMoneyString(BottomExpenseValue, false, NumberFormat);
                  }
                  else
                  {
                    tempString = Support.SupportUtilities.GetMoneyString(BottomExpenseValue, false, NumberFormat) + " " + accountItem.Tag;
                  }
                  panelGraphics.DrawString(tempString, Font8, RedBrush, expenseRect, sf);
                  if(Language == "he")
                  {
                    tempString = accountItem.Tag + " " + Support.SupportUtilities.GetMoneyString(BottomIncomeValue, false, NumberFormat);
                  }
                  else
                  {
                    tempString = Support.SupportUtilities.GetMoneyString(BottomIncomeValue, false, NumberFormat) + " " + accountItem.Tag;
                  }
                  panelGraphics.DrawString(tempString, Font8, GreenBrush, incomeRect, sf);
                }
                if(Language == "he")
                {
                  sf.Alignment = StringAlignment.Near;
                }
                else
                {
                  sf.Alignment = StringAlignment.Far;
                }
                if(Language == "he")
                {
                  tempString = accountItem.Tag + " " + Support.SupportUtilities.GetMoneyString(BottomSumValue, false, NumberFormat);
                }
                else
                {
                  tempString = Support.SupportUtilities.GetMoneyString(BottomSumValue, false, NumberFormat) + " " + accountItem.Tag;
                }
                panelGraphics.DrawString(tempString, Font8, textBrush, balanceRect, sf);
              }
              else
              {
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                panelGraphics.DrawString(GetWord("_No_data"), Font8, textBrush, new Rectangle(0, 0, this.Width, yPos * 2), sf);
              }
            }
            else
            {
              sf.Alignment = StringAlignment.Center;
              sf.LineAlignment = StringAlignment.Center;
              panelGraphics.DrawString(GetWord("_Loading") + "...", Font8, textBrush, new Rectangle(0, 0, this.Width, yPos * 2), sf);
            }
            // The panel is placed just below the screen image, at row ScreenHeight.
            e.Graphics.DrawImage(bottomPanelBitmap, 0, ScreenHeight);
					
            bottomPanelBitmap.Dispose();
            panelGraphics.Dispose();
            textBrush.Dispose();
        }

        // The PIN screen is split: its top 26 scaled units stay at the top of the form, and the
        // rest is drawn yPos lower so the PIN area sits centred. White fills the gap under the top
        // strip and the last yPos rows. The bottom fill is drawn after the panel and covers its
        // lower half.
        if(ActiveScreen.Name == "FirstPasswordScreen")
        {
          e.Graphics.DrawImage(destBitmap, new Rectangle(0, 0, this.Width, (int)(26 * ScaleKoeff)), new Rectangle(0, 0, this.Width, (int)(26 * ScaleKoeff)), GraphicsUnit.Pixel);
  				e.Graphics.DrawImage(destBitmap, new Rectangle(0, yPos + (int)(26 * ScaleKoeff), this.Width, this.Height - (int)(26 * ScaleKoeff)), new Rectangle(0, (int)(26 * ScaleKoeff), this.Width, this.Height - (int)(26 * ScaleKoeff)), GraphicsUnit.Pixel);
          e.Graphics.FillRectangle(WhiteBrush, new Rectangle(0, (int)(26 * ScaleKoeff), this.Width, yPos + 2));
          e.Graphics.FillRectangle(WhiteBrush, new Rectangle(0, this.Height - yPos, this.Width, yPos));
        }
        else
        {
          e.Graphics.DrawImage(destBitmap, 0, 0);
        }
      }

			// The waiting bar is drawn over the finished frame, offset by yPos like the screen, which
			// sits at the top in the balance and white modes.
			if(ShowWaitingBar)
			{
				// The bar image uses the centring offset only in the default mode, which matches
				// where the screen was drawn.
				int barYPos = wideScreenType == WideScreenType.wstNone ? yPos : 0;
				// Drawn straight onto the form after the frame, so it sits on top of the screen.
				// With ScaleKoeff 1 the RECT is (22, 128, 218, 205), plus the offset.
				PNGImageFactory.CreateImageFromFile(ExePath + "Images\\System\\WaitingBar.png", out image);
				destRect = new OpenNETCF.Drawing.Imaging.RECT((int)(22 * ScaleKoeff), barYPos + (int)(128 * ScaleKoeff), (int)(218 * ScaleKoeff), barYPos + (int)(205 * ScaleKoeff));
				hdc = e.Graphics.GetHdc();
				image.Draw(hdc, destRect, null);
				e.Graphics.ReleaseHdc(hdc);
				hdc = IntPtr.Zero;
				image = null;
			}

			// Releases the per-paint objects; the row-refresh returns above do the same on their
			// own path.
			sf.Dispose();
			gMain.Dispose();
			destBitmap.Dispose();
			profiler.AddItem("MainForm Paint - DrawWindow - End");

			// After the first complete frame, user data and the category tables are loaded once.
			// The flag is set before the calls, so a paint that runs during loading does not start
			// them again.
			if(!DoLoadUserData)
			{
				DoLoadUserData = true;
				profiler.AddItem("MainForm Paint - LoadUserData - Start");
				LoadUserData();
				profiler.AddItem("MainForm Paint - LoadLanguageTable - End");
				profiler.AddItem("LoadArticlesTable - Start");
				LoadArticlesTable();
				profiler.AddItem("LoadArticlesTable - End");
				if(wideScreenType == WideScreenType.wstBalance)
				{
					// Now that accounts exist, the panel is drawn again to replace the "Loading"
					// text. The whole form is invalidated, because the panel check above draws
					// it only on a full-window paint.
					if(yPos != 0)
					{
						this.Invalidate();
					}
				}
			}
		}
	}
}
