/*
 * Draws the pressed and released look of on-screen buttons into the off-screen ActiveBitmap, and
 * turns raw mouse events into button presses, row highlights, drag-scroll speed and clicks.
 * MenuForm_MouseDown maps the touch into layout coordinates, stores DownButton, draws it pressed
 * and starts MouseDownTimer. MenuForm_MouseUp redraws that button released, works out drag
 * direction and speed from the shared move buffers, and fires OnScreenClick only while
 * MouseDownTimer is still enabled. UpdateButtonOnScreen picks a drawing style by the button's
 * exact layout size, and the two string helpers build SQL account filters.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using OpenNETCF.Drawing.Imaging;
using Timer = System.Windows.Forms.Timer;

namespace MobileEconomist
{
	internal partial class MainForm : Form
	{
		private void UpdateButtonOnScreen(ScreenButton sb, bool IsPressed)
		{
			// Nothing is drawn unless DoBacklight is on and a bitmap exists, so without backlight
			// a press gives no visual change.
			if (!DoBacklight || ActiveBitmap == null) return;
			// The loop runs at most once and serves as a block that can be left with break;
			// buttons are recognised only by exact layout width and height.
			while (true)
			{
				Graphics graphics;
				IImage image;
				IntPtr hdc;
				RECT r;
				// Layout coordinates are shifted down 26 and scaled by ScaleKoeff. For X=10,
				// Y=100, ScaleKoeff=1.5 the RECT is left 15, top 189, right 120, bottom
				// (int)250.5=250, and the fill is 105 by 61.
				if (ActiveBitmap != null && sb.BoundsRect.Height == 41 && sb.BoundsRect.Width == 70)
				{
					sb.ActiveBitmap = ActiveBitmap;
					graphics = Graphics.FromImage(ActiveBitmap);
					graphics.FillRectangle(WhiteBrush, new Rectangle((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)(70*ScaleKoeff), (int)(41*ScaleKoeff)));
					hdc = graphics.GetHdc();
					r = new RECT((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)((sb.BoundsRect.X + 70) * ScaleKoeff), (int)((26 + sb.BoundsRect.Y + 41) * ScaleKoeff));
					// The a_ image is the pressed face; the plain one is the released face.
					if (IsPressed) a_LongDigitButtonImage.Draw(hdc, r, null);
					else LongDigitButtonImage.Draw(hdc, r, null);

					// An Image of just the folder prefix means the button has no icon, so its text
					// is drawn instead.
					if (sb.Image != "Images\\")
					{
						PNGImageFactory.CreateImageFromFile(ExePath + sb.Image, out image);
						r = new RECT((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)((sb.BoundsRect.X + 70) * ScaleKoeff), (int)((26 + sb.BoundsRect.Y + 41) * ScaleKoeff));
						// A failed icon draw is swallowed so the button face still shows.
						try
						{
							image.Draw(hdc, r, null);
						}
						catch { }
					}
					else
					{
						// GDI+ draws nothing on a Graphics while its device context is out.
						graphics.ReleaseHdc(hdc);
						SolidBrush brush = new SolidBrush(Color.DimGray);
						StringFormat sf = new StringFormat();
						sf.LineAlignment = StringAlignment.Center;
						sf.Alignment = StringAlignment.Center;
						ActiveScreen.DrawTextButton(graphics, sb, sf, brush);
						sf.Dispose();
						brush.Dispose();
						// The context is taken again so the shared ReleaseHdc below stays balanced
						// in both branches.
						hdc = graphics.GetHdc();
					}
					graphics.ReleaseHdc(hdc);
					graphics.Dispose();
					PartUpdateRect = new Rectangle((int)(DownButton.BoundsRect.X * ScaleKoeff), (int)((26 + DownButton.BoundsRect.Y) * ScaleKoeff), (int)(70 * ScaleKoeff), (int)(41 * ScaleKoeff));
					Refresh();
				}
				// Only 72-wide, 90-tall buttons go on to the large icon style; anything else
				// leaves the block here.
				if (sb.BoundsRect.Height != 90 || sb.BoundsRect.Width != 72) break;
				if (ActiveBitmap != null)
				{
					sb.ActiveBitmap = ActiveBitmap;
					graphics = Graphics.FromImage(ActiveBitmap);
					graphics.FillRectangle(WhiteBrush, new Rectangle((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)(72 * ScaleKoeff), (int)(72 * ScaleKoeff)));
					hdc = graphics.GetHdc();
					r = new RECT((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)((sb.BoundsRect.X + 70) * ScaleKoeff), (int)((26 + sb.BoundsRect.Y + 70) * ScaleKoeff));
					if (IsPressed) a_MainButtonImage.Draw(hdc, r, null);
					else MainButtonImage.Draw(hdc, r, null);

					String path = ExePath;
					// Pack images live beside the program folder, not inside it. With ExePath
					// "\Program Files\App\" the trailing separator is cut and the path becomes
					// "\Program Files\".
					if (sb.Image.StartsWith("MobileEconomistImagesPack"))
					{
						path = path.Substring(0, ExePath.Length - 1);
						path = path.Substring(0, path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
					}

					// A missing icon file falls back to the generic Category.png.
					if (!File.Exists(path + sb.Image)) PNGImageFactory.CreateImageFromFile(ExePath + @"Images\System\Category.png", out image);
					else PNGImageFactory.CreateImageFromFile(path + sb.Image, out image);
					// The icon is inset 9 units on each side, giving a 48 by 48 box inside the
					// button.
					r = new RECT((int)((sb.BoundsRect.X + 9) * ScaleKoeff), (int)((26 + sb.BoundsRect.Y + 9) * ScaleKoeff), (int)((sb.BoundsRect.X + 57) * ScaleKoeff), (int)((26 + sb.BoundsRect.Y + 57) * ScaleKoeff));
					
					try
					{
						image.Draw(hdc, r, null);
					}
					catch { }

					graphics.ReleaseHdc(hdc);
					graphics.Dispose();
					PartUpdateRect = new Rectangle((int)(DownButton.BoundsRect.X * ScaleKoeff), (int)((26 + DownButton.BoundsRect.Y) * ScaleKoeff), (int)(72 * ScaleKoeff), (int)(72 * ScaleKoeff));
					Refresh();
				}
				break;
			}
			// Also a run-once block; 41 by 37 buttons use a grey fill and the p1/p2 faces.
			while (sb.BoundsRect.Width == 41 && sb.BoundsRect.Height == 37)
			{
				if (ActiveBitmap != null)
				{
					sb.ActiveBitmap = ActiveBitmap;
					Graphics graphics = Graphics.FromImage(ActiveBitmap);
					var brush = new SolidBrush(Color.FromArgb(214, 214, 214));
					graphics.FillRectangle(brush, new Rectangle((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)(sb.BoundsRect.Width * ScaleKoeff), (int)(sb.BoundsRect.Height * ScaleKoeff)));
					brush.Dispose();
					IImage releasedImage, pressedImage;
					PNGImageFactory.CreateImageFromFile(ExePath + @"\Images\System\p1.png", out releasedImage);
					PNGImageFactory.CreateImageFromFile(ExePath + @"\Images\System\p2.png", out pressedImage);
					IntPtr hdc = graphics.GetHdc();
					if (IsPressed)
					{
						// The pressed face is drawn 3 units narrower and shorter than the released
						// one.
						RECT r = new RECT((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)((sb.BoundsRect.X + sb.BoundsRect.Width - 3) * ScaleKoeff), (int)((26 + sb.BoundsRect.Y + sb.BoundsRect.Height - 3) * ScaleKoeff));
						pressedImage.Draw(hdc, r, null);
					}
					else
					{
						RECT r = new RECT((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)((sb.BoundsRect.X + sb.BoundsRect.Width) * ScaleKoeff), (int)((26 + sb.BoundsRect.Y + sb.BoundsRect.Height) * ScaleKoeff));
						releasedImage.Draw(hdc, r, null);
					}

					// The context must be released before DrawTextButton uses the Graphics.
					graphics.ReleaseHdc(hdc);
					brush = new SolidBrush(Color.Gray);
					StringFormat sf = new StringFormat();
					sf.LineAlignment = StringAlignment.Center;
					sf.Alignment = StringAlignment.Center;
					ActiveScreen.DrawTextButton(graphics, sb, sf, brush);
					sf.Dispose();
					brush.Dispose();
					graphics.Dispose();

					PartUpdateRect = new Rectangle((int)(DownButton.BoundsRect.X * ScaleKoeff), (int)((26 + DownButton.BoundsRect.Y) * ScaleKoeff), (int)(sb.BoundsRect.Width * ScaleKoeff), (int)(sb.BoundsRect.Height * ScaleKoeff));
					Refresh();
				}
				break;
			}
			// 93 by 37 buttons fill and draw their released face 3 units wider than their bounds.
			while (sb.BoundsRect.Width == 93 && sb.BoundsRect.Height == 37)
			{
				if (ActiveBitmap != null)
				{
					sb.ActiveBitmap = ActiveBitmap;
					Graphics graphics = Graphics.FromImage(ActiveBitmap);
					var brush = new SolidBrush(Color.FromArgb(214, 214, 214));
					graphics.FillRectangle(brush, new Rectangle((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)((sb.BoundsRect.Width + 3) * ScaleKoeff), (int)(sb.BoundsRect.Height * ScaleKoeff)));
					brush.Dispose();
					IImage releasedImage, pressedImage;
					PNGImageFactory.CreateImageFromFile(ExePath + @"\Images\System\p3.png", out releasedImage);
					PNGImageFactory.CreateImageFromFile(ExePath + @"\Images\System\p4.png", out pressedImage);
					IntPtr hdc = graphics.GetHdc();
					if (IsPressed)
					{
						RECT r = new RECT((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)((sb.BoundsRect.X + sb.BoundsRect.Width) * ScaleKoeff), (int)((26 + sb.BoundsRect.Y + sb.BoundsRect.Height - 3) * ScaleKoeff));
						pressedImage.Draw(hdc, r, null);
					}
					else
					{
						RECT r = new RECT((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)((sb.BoundsRect.X + sb.BoundsRect.Width + 3) * ScaleKoeff), (int)((26 + sb.BoundsRect.Y + sb.BoundsRect.Height) * ScaleKoeff));
						releasedImage.Draw(hdc, r, null);
					}

					graphics.ReleaseHdc(hdc);
					brush = new SolidBrush(Color.Gray);
					StringFormat sf = new StringFormat();
					sf.LineAlignment = StringAlignment.Center;
					sf.Alignment = StringAlignment.Center;
					ActiveScreen.DrawTextButton(graphics, sb, sf, brush);
					sf.Dispose();
					brush.Dispose();
					graphics.Dispose();

					PartUpdateRect = new Rectangle((int)(DownButton.BoundsRect.X * ScaleKoeff), (int)((26 + DownButton.BoundsRect.Y) * ScaleKoeff), (int)((sb.BoundsRect.Width +3) * ScaleKoeff), (int)(sb.BoundsRect.Height * ScaleKoeff));
					Refresh();
				}
				break;
			}
			while (sb.BoundsRect.Width == 108 && sb.BoundsRect.Height == 41)
			{
				if (ActiveBitmap != null)
				{
					sb.ActiveBitmap = ActiveBitmap;
					Graphics graphics = Graphics.FromImage(ActiveBitmap);
					graphics.FillRectangle(WhiteBrush, new Rectangle((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)(108*ScaleKoeff), (int)(41*ScaleKoeff)));
					IImage pressedImage, releasedImage;
					// For 108 by 41 buttons the pressed face is a shared image, while the released
					// face comes from the button's own Image.
					PNGImageFactory.CreateImageFromFile(ExePath + @"\Images\System\ActiveAction.png", out pressedImage);
					PNGImageFactory.CreateImageFromFile(ExePath + sb.Image, out releasedImage);
					IntPtr hdc = graphics.GetHdc();

					RECT r = new RECT((int)(sb.BoundsRect.X * ScaleKoeff), (int)((26 + sb.BoundsRect.Y) * ScaleKoeff), (int)((sb.BoundsRect.X + 108) * ScaleKoeff), (int)((26 + sb.BoundsRect.Y + 41) * ScaleKoeff));
					if (IsPressed) pressedImage.Draw(hdc, r, null);
					else releasedImage.Draw(hdc, r, null);

					graphics.ReleaseHdc(hdc);
					var brush = new SolidBrush(Color.DimGray);
					StringFormat sf = new StringFormat();
					sf.LineAlignment = StringAlignment.Center;
					sf.Alignment = StringAlignment.Center;
					ActiveScreen.DrawTextButton(graphics, sb, sf, brush);
					sf.Dispose();
					brush.Dispose();
					graphics.Dispose();

					PartUpdateRect = new Rectangle((int)(DownButton.BoundsRect.X * ScaleKoeff), (int)((26 + DownButton.BoundsRect.Y) * ScaleKoeff), (int)(108 * ScaleKoeff), (int)(41 * ScaleKoeff));
					Refresh();
				}
				break;
			}
		}

		private void MenuForm_MouseDown(object sender, MouseEventArgs e)
		{
			// A new touch stops any coasting scroll started by the previous release.
			SlowTimer.Enabled = false;
			if (HideTimer.Enabled) return;
			int X = e.X, Y = e.Y;
			// Touch points are converted to layout coordinates. With wstNone half the letterbox is
			// removed first: Height 640, ScreenHeight 600, e.Y 120, ScaleKoeff 2 gives (120-20)/2
			// = 50.
			if (wideScreenType == WideScreenType.wstNone)
			{
				X = (int)(e.X / ScaleKoeff);
				Y = (int)((e.Y - (Height - ScreenHeight) / 2) / ScaleKoeff);
			}
			else if (wideScreenType == WideScreenType.wstBalance)
			{
				X = (int)(e.X / ScaleKoeff);
				Y = (int)(e.Y / ScaleKoeff);
				if (ActiveScreen.Name == "FirstPasswordScreen") Y = (int)((e.Y - (Height - ScreenHeight) / 2) / ScaleKoeff);
			}
			else if (wideScreenType == WideScreenType.wstWhite)
			{
				X = (int)(e.X / ScaleKoeff);
				Y = (int)(e.Y / ScaleKoeff);
			}
			// While MouseDownTimer runs, an earlier press is still pending and this one is
			// ignored.
			if (MouseDownTimer.Enabled) return;
			MouseDownPos.X = (int)(e.X / ScaleKoeff);
			if (wideScreenType == WideScreenType.wstNone) MouseDownPos.Y = (int)((e.Y - (Height - ScreenHeight) / 2) / ScaleKoeff);
			if (wideScreenType == WideScreenType.wstBalance) MouseDownPos.Y = (int)(e.Y / ScaleKoeff);
			if (wideScreenType == WideScreenType.wstWhite) MouseDownPos.Y = (int)(e.Y / ScaleKoeff);
			// DownButton is kept for MenuForm_MouseUp, which redraws it and clears it.
			DownButton = ActiveScreen.GetButtonAt(X, Y);
			if (DownButton != null && DownButton.Enabled)
			{
				// Expand buttons give no sound or vibration.
				if (DownButton.ActionType != ActionTypes.Expand && DoPlaySound) SoundOutput.Play();
				if (DownButton.ActionType != ActionTypes.Expand && DoVibrate) DoVibrateProc(30);
				UpdateButtonOnScreen(DownButton, true);
			}
			// Run-once block: for history tables the touched row is highlighted.
			while (DoBacklight && DownButton != null)
			{
				if (DownButton.Name == "DataRestoreTable" 
					||DownButton.Name == "IncomeHistoryTable" 
					||DownButton.Name == "ExpenseHistoryTable" 
					||DownButton.Name == "DepositeHistoryTable" 
					||DownButton.Name == "DebtsHistoryTable" 
					||DownButton.Name == "AllHistoryTable" 
					||DownButton.Name == "TransfersHistoryTable" 
					||DownButton.Name == "FindHistoryTable")
				{
					var RowHeight = 35.8f;
					for (int i = 0; i < HistoryTable.Rows.Count; i++)
					{
						// Row i spans 38+i*35.8 to 38+(i+1)*35.8 exclusive, so Y=100 selects row 1
						// (73.8 to 109.6) and a touch exactly on a boundary selects none.
						if (MouseDownPos.Y > 38f + i * RowHeight && MouseDownPos.Y < 38f + (i + 1) * RowHeight)
						{
							DrawRow = true;
							// One extra pixel is added to the height to cover the fractional row
							// height.
							RowUpdateRect = new Rectangle((int)(13 * ScaleKoeff), (int)((39 + i * RowHeight) * ScaleKoeff), (int)((DownButton.BoundsRect.Width - 1) * ScaleKoeff), (int)(RowHeight * ScaleKoeff) + 1);
							Refresh();
							break;
						}
					}
				}
				break;
			}
			// MenuForm_MouseUp turns the press into a click only while this timer is still
			// enabled.
			MouseDownTimer.Enabled = true;
		}

		/// <summary>
		/// Changes the array in place and returns it; indexes 5 to 15 must exist. A byte of 15 or
		/// less becomes MakeByte(0), since + binds before &gt;&gt; and at most 20&gt;&gt;10 is 0.
		/// Larger bytes use the byte five places earlier, already changed when i is 10 or more.
		/// </summary>
		private static byte[] MixHardwareID4(byte[] HardwareID)
		{
			for (int i = 5; i < 16; i++)
			{
				if (HardwareID[i] <= 15) HardwareID[i] = MakeByte(HardwareID[i] + 5 >> 10);
				else HardwareID[i] = MakeByte((HardwareID[i - 5] - 7) << 2);
			}
			return HardwareID;
		}

		private void MenuForm_MouseUp(object sender, MouseEventArgs e)
		{
			// The row highlight is cleared and repainted, then its width is zeroed.
			if (DrawRow)
			{
				DrawRow = false;
				Refresh();
				RowUpdateRect.Width = 0;
			}
			if (DownButton != null && DownButton.Enabled)
			{
				// The released face is drawn only if the button was pressed on the bitmap still
				// showing.
				if (DownButton.ActiveBitmap == ActiveBitmap)
				{
					UpdateButtonOnScreen(DownButton, false);
					DownButton.ActiveBitmap = null;
				}
			}
			if (ActiveScreen != null)
			{
				if (ActiveScreen.Name == "CompositeReportScreen")
				{
					// MousePosList and MouseMoveTicksList act as three-slot rings whose Pos
					// counters name the next write slot, so index -1 wraps to 2. With
					// MouseMoveCursorPos 0 the last position is slot 2 and the previous one slot
					// 1.
					if (StartDrag)
					{
						int i = 0, lastPos, prevPos;
						i = MouseMoveCursorPos - 1;
						if (i < 0) i = 2;
						lastPos = (int)MousePosList[i];
						i = MouseMoveCursorPos - 1;
						if (i < 0) i = 2;
						i--;
						if (i < 0) i = 2;
						prevPos = (int)MousePosList[i];
						// If the last two positions match, the one before them is used so a final
						// pause doesn't hide the direction.
						if (prevPos == lastPos)
						{
							i--;
							if (i < 0) i = 2;
							prevPos = (int)MousePosList[i];
						}
						// Tag holds the drag direction: 1 when positions were falling, -1 when
						// rising, 0 when unchanged.
						Tag = 0;
						if (prevPos - lastPos > 0)
						{
							Tag = 1;
						}
						if (prevPos - lastPos < 0)
						{
							Tag = -1;
						}
						i = MouseMoveTicksPos - 1;
						if (i < 0) i = 2;
						i--;
						if (i < 0) i = 2;
						var ticks = (int)MouseMoveTicksList[i];
						// ScrolSpeed is the time since the second-newest move sample; under 100 ms
						// the release counts as a flick and SlowTimer starts coasting.
						ScrolSpeed = Math.Abs(Environment.TickCount - ticks);
						if (ScrolSpeed < 100) SlowTimer.Enabled = true;
					}
				}
				StartDrag = false;
			}
			// During HideTimer no click is fired, but DownButton is still cleared.
			if (!HideTimer.Enabled)
			{
				if (MouseDownTimer.Enabled)
				{
					MouseDownTimer.Enabled = false;
					// The release point goes through the same coordinate mapping as the press, so
					// the click lands on the same layout position.
					if (wideScreenType == WideScreenType.wstNone) OnScreenClick(new Point((int)(e.X / ScaleKoeff), (int)((e.Y - (Height - ScreenHeight) / 2) / ScaleKoeff)), true);
					else if (wideScreenType == WideScreenType.wstBalance)
					{
						var Y = (int)(e.Y / ScaleKoeff);
						if (ActiveScreen.Name == "FirstPasswordScreen") Y = (int)((e.Y - (Height - ScreenHeight) / 2) / ScaleKoeff);
						OnScreenClick(new Point((int)(e.X / ScaleKoeff), Y), true);
					}
					else if (wideScreenType == WideScreenType.wstWhite) OnScreenClick(new Point((int)(e.X / ScaleKoeff), (int)(e.Y / ScaleKoeff)), true);
				}
				DownButton = null;
			}
			else DownButton = null;
		}

		private string GetReportAccountString()
		{
			// Builds an AND clause that ORs one ACCOUNT test per entry; an empty list yields "".
			// For "A" and "B'C" the result is AND ((ACCOUNT='A') OR (ACCOUNT='B''C')).
			string s = "";
			for (int i = 0; i < Accounts.Count; i++)
			{
				if (i > 0) s += " OR ";
				// Single quotes are doubled for SQL and a null entry is treated as empty text.
				s += "(ACCOUNT='" + (Accounts[i] ?? "").Replace("'", "''") + "')";
			}
			if (s != "") s = "AND (" + s + ")";
			return s;
		}

		private string GetHistoryAccountString(int Account)
		{
			// Account 0 means every account, so an always-true clause is returned and callers can
			// insert the result unchanged.
			if (Account == 0) return " (1=1) ";
			return " (ACCOUNT='" + Account + "') ";
		}
  }
}
