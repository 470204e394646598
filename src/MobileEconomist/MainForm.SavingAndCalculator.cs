/*
 * Saves the income and expense article trees, the accounts tree and the options to XML, loads the
 * startup configuration and first screen, and runs the on-screen calculator and multi-tap text
 * keypad. The three tree savers and SaveOptions write a ".tmp" file, check with TestXMLFile that
 * it parses, then swap it in for the real file. Calculator state (Operand1, Operand2, Operation,
 * Memory, IsNewOperand, IsNewOperandEntered, CurrentValue) persists between calls to
 * AddCharToValue. AddCharToValue routes each key, calls MakeOperation for arithmetic and
 * UpdateCButton to relabel and redraw the clear key. UseCalcResult returns to the previous screen
 * and hands it the absolute result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Xml.Serialization;

namespace MobileEconomist
{
	internal partial class MainForm : System.Windows.Forms.Form
	{
		#region SaveMethods
		/// <summary>
		/// Writes to a ".tmp" file first and replaces the real file only once the temp file reloads
		/// as XML, so a failed or partial write never overwrites the last good file. If the check
		/// fails, the old file stays, the temp file is left on disk and false is returned.
		/// </summary>
		private bool SaveIncomeArticles()
		{
			try
			{
				String fileName = ExePath + @"\languages\" + Language + @"\" + Language + "_income_articles.xml";
				// A temp file left by an earlier failed save must go first, because
				// FileMode.CreateNew throws if the file already exists.
				if (File.Exists(fileName + ".tmp")) File.Delete(fileName + ".tmp");
				XmlSerializer serializer = new XmlSerializer(typeof(Item));
				FileStream fs = new FileStream(fileName + ".tmp", FileMode.CreateNew, FileAccess.Write);
				serializer.Serialize(fs, IncomeRootArticles);
				fs.Close();
				if (TestXMLFile(fileName + ".tmp"))
				{
					// File.Copy without the overwrite flag throws when the target exists, so the
					// old file is deleted before the copy.
					if (File.Exists(fileName)) File.Delete(fileName);
					File.Copy(fileName + ".tmp", fileName);
					File.Delete(fileName + ".tmp");
				}
				else return false;
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Same temp-write, check and swap sequence as SaveIncomeArticles, applied to
		/// ExpenseRootArticles and the "_expense_articles.xml" file. Any exception returns false.
		/// </summary>
		private bool SaveExpenseArticles()
		{
			try
			{
				String fileName = ExePath + @"\languages\" + Language + @"\" + Language + "_expense_articles.xml";
				if (File.Exists(fileName + ".tmp")) File.Delete(fileName + ".tmp");
				XmlSerializer serializer = new XmlSerializer(typeof(Item));
				FileStream fs = new FileStream(fileName + ".tmp", FileMode.CreateNew, FileAccess.Write);
				serializer.Serialize(fs, ExpenseRootArticles);
				fs.Close();
				if (TestXMLFile(fileName + ".tmp"))
				{
					if (File.Exists(fileName)) File.Delete(fileName);
					File.Copy(fileName + ".tmp", fileName);
					File.Delete(fileName + ".tmp");
				}
				else return false;
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Same temp-write, check and swap sequence, applied to AccountsRootItem and the
		/// "_accounts.xml" file under the current language folder.
		/// </summary>
		private bool SaveAccounts()
		{
			try
			{
				String fileName = ExePath + @"\languages\" + Language + @"\" + Language + "_accounts.xml";
				if (File.Exists(fileName + ".tmp")) File.Delete(fileName + ".tmp");
				XmlSerializer serializer = new XmlSerializer(typeof(Item));
				FileStream fs = new FileStream(fileName + ".tmp", FileMode.CreateNew, FileAccess.Write);
				serializer.Serialize(fs, AccountsRootItem);
				fs.Close();
				if (TestXMLFile(fileName + ".tmp"))
				{
					if (File.Exists(fileName)) File.Delete(fileName);
					File.Copy(fileName + ".tmp", fileName);
					File.Delete(fileName + ".tmp");
				}
				else return false;
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Returns true only when the file exists and loads as well-formed XML. The loop body
		/// returns on its first pass, so it runs at most once. Any load error returns false.
		/// </summary>
		private bool TestXMLFile(string FileName)
		{
			try
			{
				while (File.Exists(FileName))
				{
					XmlDocument testDoc = new XmlDocument();
					testDoc.Load(FileName);
					testDoc = null;
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Rebuilds the Options document as a Main element holding one Options element, with one
		/// attribute per setting. Booleans are written as "1"/"0" and the three enums as codes 0 to
		/// 2. It then swaps the file the same way as the tree savers but returns nothing and
		/// ignores every error, so a failed check just leaves the ".tmp" file.
		/// </summary>
		private void SaveOptions()
		{
			try
			{
				// Clearing first keeps a single root element; appending a second "Main" root to a
				// document that already has one would throw.
				Options.RemoveAll();
				XmlNode _xnaMain = Options.CreateNode(XmlNodeType.Element, "Main", "");
				Options.AppendChild(_xnaMain);
				XmlNode _xna = Options.CreateNode(XmlNodeType.Element, "Options", "");
				_xnaMain.AppendChild(_xna);
				XmlAttribute _xa = Options.CreateAttribute("PlaySound");
				_xa.Value = DoPlaySound ? "1" : "0";
				_xna.Attributes.Append(_xa);
				_xa = Options.CreateAttribute("Vibrate");
				_xa.Value = DoVibrate ? "1" : "0";
				_xna.Attributes.Append(_xa);
				_xa = Options.CreateAttribute("Language");
				_xa.Value = Language;
				_xna.Attributes.Append(_xa);
				_xa = Options.CreateAttribute("Serial");
				_xa.Value = Serial;
				_xna.Attributes.Append(_xa);
				_xa = Options.CreateAttribute("DefaultAccount");
				_xa.Value = DefaultAccount;
				_xna.Attributes.Append(_xa);
				_xa = Options.CreateAttribute("Animate");
				_xa.Value = DoAnimate ? "1" : "0";
				_xna.Attributes.Append(_xa);
				_xa = Options.CreateAttribute("Backlight");
				_xa.Value = DoBacklight ? "1" : "0";
				_xna.Attributes.Append(_xa);
				_xa = Options.CreateAttribute("ScreenType");
				if (wideScreenType == WideScreenType.wstNone) _xa.Value = "0";
				if (wideScreenType == WideScreenType.wstBalance) _xa.Value = "1";
				if (wideScreenType == WideScreenType.wstWhite) _xa.Value = "2";
				_xna.Attributes.Append(_xa);
				_xa = Options.CreateAttribute("BackupType");
				if (backupType == BackupType.btDay) _xa.Value = "0";
				if (backupType == BackupType.btWeek) _xa.Value = "1";
				if (backupType == BackupType.btMonth) _xa.Value = "2";
				_xna.Attributes.Append(_xa);
				_xa = Options.CreateAttribute("ReturnType");
				if (returnType == ReturnType.rtMenu) _xa.Value = "0";
				if (returnType == ReturnType.rtAccount) _xa.Value = "1";
				if (returnType == ReturnType.rtCategory) _xa.Value = "2";
				_xna.Attributes.Append(_xa);
				if (File.Exists(ExePath + "Options.xml.tmp")) File.Delete(ExePath + "Options.xml.tmp");
				Options.Save(ExePath + "Options.xml.tmp");
				if (TestXMLFile(ExePath + "Options.xml.tmp"))
				{
					if (File.Exists(ExePath + "Options.xml")) File.Delete(ExePath + "Options.xml");
					File.Copy(ExePath + "Options.xml.tmp", ExePath + "Options.xml");
					File.Delete(ExePath + "Options.xml.tmp");
				}
			}
			catch {}
		}
		#endregion

		#region LoadMethods
		/// <summary>
		/// Calling this a second time would re-add columns with the same names, which
		/// DataColumnCollection rejects, so it expects to run once on empty tables. Any exception
		/// silently skips the remaining steps, such as screen loading and CheckRegister.
		/// </summary>
		private void LoadMainConfig()
		{
			// Set before the try so they hold even if loading fails; the calculator converts with
			// NumberFormat after turning ',' into '.', so '.' must be the decimal separator here.
			NumberFormat.NumberDecimalSeparator = ".";
			NumberFormat.CurrencyDecimalSeparator = ".";
			NumberFormat.PercentDecimalSeparator = ".";
			try
			{
				profiler.AddItem("XMLDoc.Load");
				XMLDoc.Load(ExePath + "MobileEconomist.xml");

				DataColumn column;
				column = new DataColumn("ARTICLE_NAME", Type.GetType("System.String"));
				HistoryTable.Columns.Add(column);

				column = new DataColumn("ARTICLE_NAME", Type.GetType("System.String"));
				ReportTable.Columns.Add(column);
				column = new DataColumn("ACCOUNT_NAME", Type.GetType("System.String"));
				ReportTable.Columns.Add(column);

				profiler.AddItem("LoadScreen - ActiveScreen - start");
				// The old screen's buttons are cleared before the reference is dropped and
				// replaced.
				if (ActiveScreen != null)
				{
					ActiveScreen.Buttons.Clear();
					ActiveScreen = null;
				}
				// An empty Password goes straight to the main menu; any other value shows the
				// password screen first.
				if (Password != "")
					ActiveScreen = LoadScreen("PasswordScreen");
				else
					ActiveScreen = LoadScreen("MainMenuScreen");

				// The previous bitmap is disposed before a new one is rendered into ActiveBitmap.
				if (ActiveBitmap != null) ActiveBitmap.Dispose();
				ActiveBitmap = ActiveScreen.GetScreen();
				MakeContentScreen(ActiveBitmap, ActiveScreen);

				profiler.AddItem("LoadScreen - ActiveScreen - end");

				profiler.AddItem("CheckRegister - start");
				CheckRegister();
				profiler.AddItem("CheckRegister - end");
			}
			catch (Exception ex)
			{
				string s = ex.Message;
			}
		}

		#endregion

		#region Calc Methods
		/// <summary>
		/// Result is assigned only for "+", "-", "*" and "/", so any other Operation, including "",
		/// leaves the caller's preset Result untouched and still returns true. Division by zero or
		/// decimal overflow throws and returns false; for example 7, 2, "/" gives 3.5.
		/// </summary>
		private bool MakeOperation(decimal Op1, decimal Op2, string Operation, ref decimal Result)
		{
			try
			{
				if (Operation == "+")
				{
					Result = Op1 + Op2;
				}
				if (Operation == "/")
				{
					Result = Op1 / Op2;
				}
				if (Operation == "-")
				{
					Result = Op1 - Op2;
				}
				if (Operation == "*")
				{
					Result = Op1 * Op2;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Multi-tap letter entry. GetWord(btn.Text) supplies the letters for the key, and index
		/// wraps to 0 once past the end; it is a ref, so the caller sees the reset. For example,
		/// with letters "abc" and index 3, the keypad enters "a".
		/// </summary>
		private void AddKeyToValue(ScreenClass Sc, ScreenButton btn, ref int index)
		{
			if (btn.Name == "Backspace")
			{
				// A one-character or empty value becomes "" instead of being cut further.
				if (Sc.ScreenValue.Length > 1)
					Sc.ScreenValue = Sc.ScreenValue.Substring(0, Sc.ScreenValue.Length - 1);
				else
					Sc.ScreenValue = "";
				return;
			}
			string letters = GetWord(btn.Text);
			if (index >= letters.Length) index = 0;
			string letter = letters[index].ToString();
			if (ShiftState) letter = letter.ToString().ToUpper();
			if (letter == "_") letter = " "; // для пробелов на кнопке используется символ '_'
			// While MouseUpTimer runs, a repeat press replaces the last letter to cycle it;
			// otherwise the letter is appended.
			if (MouseUpTimer.Enabled)
				Sc.ScreenValue = Sc.ScreenValue.Substring(0, Sc.ScreenValue.Length - 1) + letter;
			else
				Sc.ScreenValue = Sc.ScreenValue + letter;
		}
		/// <summary>
		/// Uses the first button named "x" or "c". It becomes "x" only when the display is "0" and
		/// no operation is pending; otherwise it becomes "c". It is then redrawn into ActiveBitmap,
		/// and its area, shifted down by 26 and scaled, is invalidated.
		/// </summary>
		private void UpdateCButton(ScreenClass sc)
		{
			ScreenButton btn = null;
			for (int i = 0; i < sc.Buttons.Count; i++)
			{
				ScreenButton button = (ScreenButton)sc.Buttons[i];
				if (button.Name == "x" || button.Name == "c")
				{
					btn = button;
					break;
				}
			}
			if (btn != null)
			{
				if (sc.ScreenValue == "0" && Operation == "")
					btn.Name = "x";
				else
					btn.Name = "c";
				if (ActiveScreen != null)
				{
					if (ActiveBitmap != null)
					{
						Graphics g = Graphics.FromImage(ActiveBitmap);
						ActiveScreen.RedrawCalcXButton(g, btn, btn.Name, ScaleKoeff);
						g.Dispose();
						Invalidate(ScaleRect(new Rectangle(btn.BoundsRect.Left, 26 + btn.BoundsRect.Top, btn.BoundsRect.Width, btn.BoundsRect.Height)));
					}
				}
			}
		}
		/// <summary>
		/// The target is the second-to-last ScreenPath entry, the screen before the calculator;
		/// with fewer than two entries it falls back to MainMenuScreen.
		/// </summary>
		private void UseCalcResult()
		{
			string ScreenName = "";
			if (ScreenPath.Count - 2 < 0)
				ScreenName = "MainMenuScreen";
			else
				ScreenName = ((ScreenPathItem)(ScreenPath[ScreenPath.Count - 2])).ScreenName;
			ScreenClass previousScreen = LoadScreen(ScreenName);
			if (previousScreen.Name == "ExpenseDigitsScreen" ||
				previousScreen.Name == "IncomeDigitsScreen" ||
				previousScreen.Name == "DepositeDigitsScreen" ||
				previousScreen.Name == "DebtsDigitsScreen" ||
				previousScreen.Name == "ExpenseHistoryDigitsScreen" ||
				previousScreen.Name == "IncomeHistoryDigitsScreen" ||
				previousScreen.Name == "DepositeHistoryDigitsScreen" ||
				previousScreen.Name == "DebtsHistoryDigitsScreen" ||
				previousScreen.Name == "TransfersHistoryDigitsScreen" ||
				previousScreen.Name == "TransfersHistoryChangeRateScreen" ||
				previousScreen.Name == "EmptyDigitsScreen" ||
				previousScreen.Name == "TransferDigitsScreen" ||
				previousScreen.Name == "TransferRateScreen")
			{
				try
				{
					// The absolute value is used, so a CurrentValue of "-12.5" becomes "12.5". If
					// parsing fails, the loaded screen keeps its own value.
					previousScreen.ScreenValue = Math.Abs(Convert.ToDouble(CurrentValue, NumberFormat)).ToString().Replace(",", ".");
				}
				catch {}
			}

			if (previousScreen != null)
			{
				// The calculator is removed from the path before the previous screen is rendered
				// and opened with OpenScreen(-1).
				DeleteScreenFromPath(ActiveScreen, previousScreen);
				NextScreen = previousScreen;
				NextBitmap = NextScreen.GetScreen();
				MakeContentScreen(NextBitmap, NextScreen);
				OpenScreen(-1);
			}
		}
		/// <summary>
		/// Handles one keypad key against the shared calculator state. An operator pressed after a
		/// second operand first evaluates the pending one: 2 + 3 * leaves Operand1 = 5 and
		/// Operation = "*". Any exception, such as an unparsable display, only refreshes the clear
		/// key.
		/// </summary>
		private void AddCharToValue(ScreenClass Sc, ScreenButton btn, string value)
		{
			try
			{
				// Taken before any edit below, and used for both the single-dot rule and the
				// decimal-place limit. Clearing the display for a new number clears it too.
				int indexOfDotInValue = Sc.ScreenValue.IndexOf(".");

				// On EnterExpenseDigitsScreen the display empties. Elsewhere, pressing while the
				// key shows "x" (display "0", nothing pending) leaves through UseCalcResult before
				// the display resets to "0".
				if (value == "x" || value == "c")
				{
					if (Sc.Name == "EnterExpenseDigitsScreen")
						Sc.ScreenValue = "";
					else
					{
						if (Sc.ScreenValue == "0" && Operation == "") UseCalcResult();
						Sc.ScreenValue = "0";
					}
					Operand1 = 0;
					Operand2 = 0;
					Operation = "";
					IsNewOperandEntered = false;
					IsNewOperand = false;
					UpdateCButton(Sc);
				}
				else
				{
					if (value == "/" || value == "*" || value == "-" || value == "+")
					{
						Operand2 = Convert.ToDecimal(Sc.ScreenValue.Replace(',', '.'), NumberFormat);
						// Evaluation needs both a pending operation and a freshly typed operand,
						// so pressing two operators in a row only replaces the operator.
						if (Operation != "" && IsNewOperandEntered)
						{
							decimal ResultOp = 0;
							if (MakeOperation(Operand1, Operand2, Operation, ref ResultOp))
							{
								Operand1 = ResultOp;
								Operand2 = 0;
								Sc.ScreenValue = Operand1.ToString();
								CurrentValue = Sc.ScreenValue.Replace(',', '.');
							}
							else
							{
								Sc.ScreenValue = "0";
								Operand1 = 0;
								Operand2 = 0;
								Operation = "";
							}
						}
						Operation = value;
						// Operand1 is re-read from the display, which now holds the evaluated
						// result if one was computed.
						Operand1 = Convert.ToDecimal(Sc.ScreenValue.Replace(',', '.'), NumberFormat);
						// IsNewOperand makes the next digit start a fresh number instead of
						// extending the one shown.
						IsNewOperand = true;
						IsNewOperandEntered = false;
						UpdateCButton(Sc);
					}
					else if (value == "m+")
					{
						Memory = Memory + Convert.ToDecimal(Sc.ScreenValue.Replace(',', '.'), NumberFormat);
						UpdateCButton(Sc);
					}
					else if (value == "m-")
					{
						Memory = Memory - Convert.ToDecimal(Sc.ScreenValue.Replace(',', '.'), NumberFormat);
						UpdateCButton(Sc);
					}
					else if (value == "mc")
					{
						Memory = 0;
						UpdateCButton(Sc);
					}
					else if (value == "mr")
					{
						// Memory recall fills whichever operand is being entered, depending on
						// whether an operation is pending.
						if (Operation == "")
							Operand1 = Memory;
						else
							Operand2 = Memory;
						Sc.ScreenValue = Memory.ToString();
						UpdateCButton(Sc);
					}
					else if (value == "=")
					{
						Operand2 = Convert.ToDecimal(Sc.ScreenValue.Replace(',', '.'), NumberFormat);
						// With no operation pending, "=" keeps the value shown.
						decimal ResultOp = Operand2;
						// For example, with Operand1 = 8, Operation "-" and display "3", the
						// result is 5, Operation clears and CurrentValue becomes "5". Division by
						// zero instead resets everything to "0".
						if (MakeOperation(Operand1, Operand2, Operation, ref ResultOp))
						{
							Operation = "";
							Operand1 = ResultOp;
							Operand2 = 0;
							Sc.ScreenValue = Operand1.ToString();
							CurrentValue = Sc.ScreenValue.Replace(',', '.');
						}
						else
						{
							Sc.ScreenValue = "0";
							Operand1 = 0;
							Operand2 = 0;
							Operation = "";
						}
						IsNewOperand = true;
						UpdateCButton(Sc);
					}
					else
					{
						if (value == "0" || value == "1" || value == "2" || value == "3" || value == "4" || value == "5" ||
							value == "6" || value == "7" || value == "8" || value == "9" || value == ".")
						{
							// Password screens cap digits and the dot at four characters.
							if (Sc.Name == "FirstPasswordScreen" || Sc.Name == "SetPassword1Screen" || Sc.Name == "SetPassword2Screen")
							{
								if (Sc.ScreenValue.Length >= 4)
									return;
							}

							// Starting a fresh number also resets the saved dot position, so the
							// checks below don't use the old number's dot.
							if (Sc.Name != "EnterExpenseDigitsScreen" && IsNewOperand)
							{
								Sc.ScreenValue = "0";
								indexOfDotInValue = -1;
								IsNewOperandEntered = true;
								IsNewOperand = false;
							}
						}

						if (value == ".")
						{
							// A dot is ignored on the set-password screens and is otherwise added
							// only when the value has none.
							if (Sc.Name == "SetPassword1Screen" || Sc.Name == "SetPassword2Screen") return;
							if (indexOfDotInValue == -1)
								Sc.ScreenValue = Sc.ScreenValue + value;
							UpdateCButton(Sc);
						}
						else if (value == "Backspace")
						{
							// On calculator screens, deleting the last character shows "0"; entry
							// and password screens go empty instead.
							if (Sc.ScreenValue.Length > 1)
								Sc.ScreenValue = Sc.ScreenValue.Substring(0, Sc.ScreenValue.Length - 1);
							else if (Sc.Name == "EnterExpenseDigitsScreen" || Sc.Name == "SetPassword1Screen" || Sc.Name == "SetPassword2Screen")
								Sc.ScreenValue = "";
							else
								Sc.ScreenValue = "0";
							UpdateCButton(Sc);
						}
						else
						{
							if (Sc.Name != "EnterExpenseDigitsScreen" && Sc.Name != "FirstPasswordScreen" &&
								Sc.Name != "SetPassword1Screen" && Sc.Name != "SetPassword2Screen")
							{
								// A lone "0" is replaced on calculator screens. Entry and password
								// screens keep it as a real digit.
								if (Sc.ScreenValue == "0") Sc.ScreenValue = "";
							}

							if (indexOfDotInValue == -1)
							{
								Sc.ScreenValue = Sc.ScreenValue + value;
								UpdateCButton(Sc);
								return;
							}

							// Limits decimal places. For "12.3" the dot is at 2 and 4 − 2 = 2 is
							// not over 2, so a digit is appended to make "12.34". For "12.34", 5 −
							// 2 = 3 is over 2, so the digit is refused. Rate screens allow up to
							// ten places.
							int maxLength = 2;
							if (Sc.Name == "TransferRateScreen" || Sc.Name == "TransfersHistoryChangeRateScreen") maxLength = 10;
							if (Sc.ScreenValue.Length - indexOfDotInValue > maxLength)
								UpdateCButton(Sc);
							else
							{
								Sc.ScreenValue = Sc.ScreenValue + value;
								UpdateCButton(Sc);
							}
						}
					}
				}
			}
			catch
			{
				UpdateCButton(Sc);
			}
		}
		#endregion
	}
}
