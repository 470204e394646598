/*
 * Reads and writes the SQLite transactions table for a ledger of accounts. It also loads the
 * settings, word tables, article trees and fonts that the form uses. Each account keeps one
 * balance row whose ARTICLE is '0'. The write methods open a serializable transaction on the
 * shared Connection, change that balance row, and add or edit history rows in the same
 * transaction. They then set NeedBotomPanelUpdate, or roll back and show the database error
 * screen. LoadOptions sets Language, which LoadLanguageTable and LoadUserData use to build file
 * paths, and GetWord reads the LanguageTable that LoadLanguageTable fills.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Config;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Resources;
using Microsoft.WindowsCE.Forms;
using System.Data.SQLite;

namespace MobileEconomist
{
	internal partial class MainForm : Form
	{
		void GetBalances(string Account)
		{
			try
			{
				SQLiteCommand command = new SQLiteCommand(Connection);
				command.CommandType = CommandType.Text;

				if (Account == "")
				{
					Account = GetReportAccountString() + " ";
				}
				else
				{
					command.Parameters.AddWithValue("@account", Account);
					Account = "and ACCOUNT=@account ";
				}

				DateTime BeginDate;
				DateTime EndDate;

				// Each range covers whole days, from 00:00:00 on the first day to 23:59:59 on the
				// last, so both ends are inclusive.
				BeginDate = new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 0);
				EndDate = new DateTime(DateTime.Now.Year, 12, 31, 23, 59, 59);
				CurrentYearBalance = GetBalance(command, Account, BeginDate, EndDate);

				BeginDate = new DateTime(DateTime.Now.Year - 1, 1, 1, 0, 0, 0);
				EndDate = new DateTime(DateTime.Now.Year - 1, 12, 31, 23, 59, 59);
				LastYearBalance = GetBalance(command, Account, BeginDate, EndDate);

				BeginDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
				EndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
				CurrentMonthBalance = GetBalance(command, Account, BeginDate, EndDate);

				// BeginDate is still the first day of the current month here. Stepping back one
				// month gives the first of the previous month, and EndDate is one second before
				// the month after that. In month 3, for example, the range runs from day 1 of
				// month 2 at 00:00:00 to its last day at 23:59:59, whether that month has 28 or 29
				// days.
				BeginDate = BeginDate.AddMonths(-1);
				EndDate = BeginDate.AddMonths(1).AddSeconds(-1);

				LastMonthBalance = GetBalance(command, Account, BeginDate, EndDate);

				command.Dispose();
			}
			catch
			{
				CurrentYearBalance = "0";
				LastYearBalance = "0";
				CurrentMonthBalance = "0";
				LastMonthBalance = "0";

				MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
			}
		}


		/// <summary>
		/// Returns the stored balance as text, reading only the row with STATE=-1 and ARTICLE='0'.
		/// If no such row exists, ExecuteScalar gives null and the ToString call throws. Both that
		/// case and any database error show the error screen and return "0".
		/// </summary>
		private string GetAccountBalance(string Account)
		{
			try
			{
				SQLiteCommand command = new SQLiteCommand(Connection);
				command.CommandType = CommandType.Text;
				command.Parameters.AddWithValue("@account", Account);

				string Balance = "";

				command.CommandText = "select value from transactions where STATE=-1 AND ACCOUNT=@account and ARTICLE='0'";
				Balance = command.ExecuteScalar().ToString();

				command.Dispose();

				return Balance;
			}
			catch
			{
				MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));

				return "0";
			}

		}

		/// <summary>
		/// Resets an account to a single balance: every history row of the account is deleted, and
		/// the balance row is set to Value or created if missing. All of this happens in one
		/// serializable transaction, so a failure leaves the table unchanged. Returns true on
		/// commit and false after a rollback.
		/// </summary>
		private bool MakeEmpty(string Account, string Value)
		{
			SQLiteTransaction trans = null;
			try
			{
				trans = Connection.BeginTransaction(IsolationLevel.Serializable);

				SQLiteCommand command = new SQLiteCommand(trans.Connection);
				command.CommandType = CommandType.Text;
				command.Transaction = trans;
				command.Parameters.AddWithValue("@account", Account);
				// Parsing and reformatting with NumberFormat rejects a non-numeric Value by
				// throwing into the rollback path. It also gives Value the form that is pasted
				// straight into the UPDATE text below.
				Value = Convert.ToDecimal(Value, NumberFormat).ToString(NumberFormat);
			
				// remove all transactions
				command.CommandText = "delete from transactions where ACCOUNT=@account and ARTICLE <> '0'";
				command.ExecuteNonQuery();
				
				// update account balance
				command.CommandText = "update transactions SET VALUE=" + Value + " where ACCOUNT=@account and ARTICLE='0'";
				// A zero row count means the account had no balance row, so one is inserted. Its
				// ID is computed in SQL as max(ID)+1, with ifnull giving 1 on an empty table.
				if (command.ExecuteNonQuery() == 0)
				{
					// create record for new account
					command.Parameters.AddWithValue("@value", Convert.ToDouble(Value, NumberFormat));
					command.CommandText = "insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values ((select ifnull(max(ID), 0) + 1 from transactions), @account, '0', @value, datetime('now', 'localtime'))";
					command.ExecuteNonQuery();
				}

				trans.Commit();
				trans.Dispose();

				command.Dispose();

				NeedBotomPanelUpdate = true;

				return true;
			}
			catch
			{
				trans.Rollback();
				trans.Dispose();

				MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));

				return false;
			}

		}

		/// <summary>
		/// Changes an existing transfer row, found by CurrentTransactionID, whose ARTICLE holds the
		/// destination account (CurrentTransactionArticle), and shifts both balance rows by the
		/// difference. It relies on CurrentTransactionValue and CurrentTransactionRate holding the
		/// row's previous amount and rate. Minus signs are stripped from the new value and rate so
		/// the arithmetic uses magnitudes.
		/// </summary>
		private bool EditTransferTransaction(string Account, string NewValue, string Comment, string Rate, string DT)
		{
			NewValue = NewValue.Replace("-", "");
			Rate = Rate.Replace("-", "");

			SQLiteTransaction trans = null;
			try
			{
				trans = Connection.BeginTransaction(IsolationLevel.Serializable);

				SQLiteCommand command = new SQLiteCommand(trans.Connection);
				command.CommandType = CommandType.Text;
				command.Transaction = trans;
				command.Parameters.AddWithValue("@account", Account);
				command.Parameters.AddWithValue("@article", CurrentTransactionArticle);
				command.Parameters.AddWithValue("@comment", Comment);
				command.Parameters.AddWithValue("@rate", Rate);
				command.Parameters.AddWithValue("@dt", DT);

				// The stored amount is negative and may use a comma, so it is turned into a
				// dot-separated magnitude before it is compared with NewValue and parsed.
				CurrentTransactionValue = CurrentTransactionValue.Replace(',', '.').Replace("-", "");

				// The test compares strings, so "100" against "100.0" still enters the branch.
				// With an equal amount and rate the two balance changes then net to zero. A zero
				// old or new rate makes a division below throw, which rolls everything back.
				if (Rate != CurrentTransactionRate || NewValue != CurrentTransactionValue) // whether Rate or Value was changed
				{
					// source account
					command.CommandText = "select VALUE from transactions where STATE=-1 AND ACCOUNT=@account and ARTICLE='0'";
					object SourceBalance = command.ExecuteScalar();
					command.CommandText = "select VALUE from transactions where STATE=-1 AND ACCOUNT=@article and ARTICLE='0'";
					object DestinationBalance = command.ExecuteScalar();
				
					// SourceBalance = SourceBalance + (old Value) - (new Value)
					string newBalance = (Convert.ToDecimal(SourceBalance) + Math.Abs(Convert.ToDecimal(CurrentTransactionValue, NumberFormat)) - Math.Abs(Convert.ToDecimal(NewValue, NumberFormat))).ToString(NumberFormat);
					
					// Worked example: old value 100 at rate 2 changed to 150 at rate 3. The source
					// balance moves by +100-150 = -50, and the destination by -100/2+150/3 = 0.
					command.CommandText = "update transactions SET VALUE=" + newBalance + " where STATE=-1 AND ACCOUNT=@account and ARTICLE='0'";
					command.ExecuteNonQuery();

					
					// DestinationBalance = DestinationBalance - (oldValue / oldRate) + (newValue / newRate)

					newBalance = (Convert.ToDecimal(DestinationBalance) - Math.Abs(Convert.ToDecimal(CurrentTransactionValue, NumberFormat) / Convert.ToDecimal(CurrentTransactionRate, NumberFormat)) + Math.Abs(Convert.ToDecimal(NewValue, NumberFormat)) / Convert.ToDecimal(Rate, NumberFormat)).ToString(NumberFormat);
				
					command.CommandText = "update transactions SET VALUE=" + newBalance + " where STATE=-1 AND ACCOUNT=@article and ARTICLE='0'";
					command.ExecuteNonQuery();
				}

				// edit old transaction
				command.CommandText = "update transactions SET VALUE=-" + Convert.ToDecimal(NewValue, NumberFormat).ToString(NumberFormat) + ", COMMENT=@comment, RATE = @rate, DT=@dt where ID=" + CurrentTransactionID.ToString();
				command.ExecuteNonQuery();
			
				trans.Commit();
				trans.Dispose();
				
				command.Dispose();

				NeedBotomPanelUpdate = true;

				return true;
			}
			catch
			{
				trans.Rollback();
				trans.Dispose();

				MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));

				return false;
			}
		}

		/// <summary>
		/// Moves Value from CurrentAccount to TransferAccount at TransferRate. The source balance
		/// drops by the amount, and the destination gains the amount divided by the rate, so 100 at
		/// rate 4 adds 25. A history row records the move: ACCOUNT is the source, ARTICLE the
		/// destination, VALUE negative, plus the rate and TR_TYPE 10. A missing balance row for
		/// either account is first created with value 0.
		/// </summary>
		private bool MakeTransfer(string Value, string Comment)
		{
			Value = Value.Replace("-", "");
			TransferRate = TransferRate.Replace("-", "");

			SQLiteTransaction trans = null;
			try
			{
				trans = Connection.BeginTransaction(IsolationLevel.Serializable);

				SQLiteCommand command = new SQLiteCommand(trans.Connection);
				command.CommandType = CommandType.Text;
				command.Transaction = trans;
				command.Parameters.AddWithValue("@current", CurrentAccount);
				command.Parameters.AddWithValue("@transfer", TransferAccount);
				command.Parameters.AddWithValue("@comment", Comment);
			
				int nID = 0;

				decimal amount = Convert.ToDecimal(Value, NumberFormat);
				// A zero TransferRate makes this division throw before any row is written, and the
				// catch rolls back the transaction.
				decimal receivedAmount = Convert.ToDecimal(Value, NumberFormat) / Convert.ToDecimal(TransferRate, NumberFormat);
				
				command.CommandText = "select VALUE from transactions where STATE=-1 AND ACCOUNT=@current and ARTICLE='0'";
				object SourceBalance = command.ExecuteScalar();
				// Without a balance row the UPDATE below would change nothing, so a row with value
				// 0 is created first.
				if (SourceBalance == null)
				{
					// create record for new account
					command.CommandText = "select max(ID)+1 from transactions";
					try
					{
						// On an empty table max(ID)+1 is NULL. Convert.ToInt32 of DBNull throws,
						// and the ID falls back to 1.
						nID = Convert.ToInt32(command.ExecuteScalar());
					}
					catch
					{
						nID = 1;
					}
					
					command.CommandText = "insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (" + nID.ToString() + ", @current, '0', 0, datetime('now', 'localtime'))";
					command.ExecuteNonQuery();

					SourceBalance = 0;
				}

				command.CommandText = "select VALUE from transactions where STATE=-1 AND ACCOUNT=@transfer and ARTICLE='0'";
				object DestinationBalance = command.ExecuteScalar();
				if (DestinationBalance == null)
				{
					// create record for new account
					command.CommandText = "select max(ID)+1 from transactions";
					try
					{
						nID = Convert.ToInt32(command.ExecuteScalar());
					}
					catch
					{
						nID = 1;
					}
					
					command.CommandText = "insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (" + nID.ToString() + ", @transfer, '0', 0, datetime('now', 'localtime'))";
					command.ExecuteNonQuery();

					DestinationBalance = 0;
				}

				// This check runs after any balance rows were inserted, so the rollback undoes
				// those inserts too. The caller gets false without the error screen.
				if (TransferAccount == CurrentAccount)
				{
					trans.Rollback();
					return false;
				}

				string newBalance = (Convert.ToDecimal(SourceBalance, NumberFormat) - Convert.ToDecimal(amount, NumberFormat)).ToString(NumberFormat);
				command.CommandText = "update transactions SET VALUE=" + newBalance + " where ACCOUNT=@current and ARTICLE='0'";
				command.ExecuteNonQuery();

				newBalance = (Convert.ToDecimal(DestinationBalance, NumberFormat) + Convert.ToDecimal(receivedAmount, NumberFormat)).ToString(NumberFormat);
				command.CommandText = "update transactions SET VALUE=" + newBalance + " where ACCOUNT=@transfer and ARTICLE='0'";
				command.ExecuteNonQuery();

				// add new ID
				command.CommandText = "select max(ID)+1 from transactions";
				try
				{
					// The ID is read after the balance rows were added inside this transaction, so
					// it cannot repeat an ID assigned above.
					nID = Convert.ToInt32(command.ExecuteScalar());
				}
				catch
				{
					nID = 1;
				}

				// The rate is stored as a quoted text literal. The amount goes in as a negative
				// number formatted with NumberFormat.
				command.CommandText = "insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT, RATE, TR_TYPE, COMMENT) values (" + nID.ToString() + ", @current, @transfer, " + Convert.ToDecimal(-amount, NumberFormat).ToString(NumberFormat) + ", datetime('now', 'localtime'), '" + Convert.ToDecimal(TransferRate, NumberFormat).ToString(NumberFormat) + "', 10, @comment)";

				command.ExecuteNonQuery();
			
				trans.Commit();
				trans.Dispose();

				command.Dispose();

				NeedBotomPanelUpdate = true;

				return true;
			}
			catch
			{
				trans.Rollback();
				trans.Dispose();

				MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));

				return false;
			}
		}

		/// <summary>
		/// Adds Value to the account's balance row, creating that row with 0 if missing, and
		/// records a history row with the given article and STATE=0. Unlike the other write
		/// methods, it parses the amount before the transaction starts.
		/// </summary>
		private bool AddDepositeTransaction(string Account, string Article, string Value, string Comment)
		{
			SQLiteTransaction trans = null;
			try
			{
				// For article "3" the amount is made positive and formatted with the current
				// culture, then any comma becomes a dot so it can go into SQL text. Other articles
				// keep their sign and use NumberFormat.
				if (Article == "3")
				{
					Value = Math.Abs(Convert.ToDouble(Value, NumberFormat)).ToString().Replace(',', '.');
				}
				else
				{
					Value = Convert.ToDouble(Value, NumberFormat).ToString(NumberFormat);
				}

				trans = Connection.BeginTransaction(IsolationLevel.Serializable);

				SQLiteCommand command = new SQLiteCommand(trans.Connection);
				command.CommandType = CommandType.Text;
				command.Transaction = trans;
				command.Parameters.AddWithValue("@account", Account);
				command.Parameters.AddWithValue("@article", Article);
				command.Parameters.AddWithValue("@comment", Comment);
			
				// This lookup has no STATE filter, so it finds the balance row whatever its STATE.
				command.CommandText = "select VALUE from transactions where ACCOUNT=@account and ARTICLE='0'";
				object Balance =  command.ExecuteScalar();
				int nID = 0;
				if (Balance == null)
				{
					// create record for new account
					command.CommandText = "select max(ID)+1 from transactions";
					try
					{
						nID = Convert.ToInt32(command.ExecuteScalar());
					}
					catch
					{
						nID = 1;
					}
					
					Balance = 0;
					command.CommandText = "insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (" + nID.ToString() + ", @account, '0', 0, datetime('now', 'localtime'))";
					command.ExecuteNonQuery();
				}

				// add Value to previows account value
				string newBalance = (Convert.ToDouble(Balance, NumberFormat) + Convert.ToDouble(Value, NumberFormat)).ToString(NumberFormat);;
				// Balance and amount are added as double here, not as decimal as in the transfer
				// methods.
				command.CommandText = "update transactions SET VALUE=" + newBalance + " where ACCOUNT=@account and ARTICLE='0'";
				command.ExecuteNonQuery();

				// add new ID
				command.CommandText = "select max(ID)+1 from transactions";
				try
				{
					nID = Convert.ToInt32(command.ExecuteScalar());
				}
				catch
				{
					nID = 1;
				}

				// STATE is written explicitly as 0 on this history row, while the balance rows
				// inserted above leave it out.
				command.CommandText = "insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT, STATE, COMMENT) values (" + nID.ToString() + ", @account, @article, " + Value + ", datetime('now', 'localtime'), 0, @comment)";
				command.ExecuteNonQuery();
			
				trans.Commit();
				trans.Dispose();

				command.Dispose();

				NeedBotomPanelUpdate = true;

				return true;
			}
			catch
			{
				// The amount is converted before the transaction begins, so there may be none.
				if (trans != null)
				{
					trans.Rollback();
					trans.Dispose();
				}

				MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));

				return false;
			}
		}

		/// <summary>
		/// Either sets an account's balance directly (Article "0") or posts an income or expense
		/// against a category article. For article "0" the balance row is inserted or overwritten
		/// with Value, and no history row is added. For any other article the value is added to the
		/// balance row, and a history row with the article and comment is inserted.
		/// </summary>
		private bool AddTransaction(string Account, string Article, string Value, string Comment, bool IsIncome)
		{
			// Sign handling is skipped only for an income with article "0". Income values lose
			// every minus sign, so "-5" becomes "5". Expense values only have a doubled minus
			// collapsed, so "--5" becomes "-5" while "5" stays positive.
			if (!IsIncome || Article != "0")
		    {
			if (IsIncome)
				{
					Value = Value.Replace("-", "");
				}
				else
				{
					Value = Value.Replace("--", "-");
				}
			}

			SQLiteTransaction trans = null;
			try
			{
				trans = Connection.BeginTransaction(IsolationLevel.Serializable);

				SQLiteCommand command = new SQLiteCommand(trans.Connection);
				command.CommandType = CommandType.Text;
				command.Transaction = trans;
				command.Parameters.AddWithValue("@account", Account);
				command.Parameters.AddWithValue("@comment", Comment);

				command.CommandText = "select VALUE from transactions where ACCOUNT=@account and ARTICLE='0'";
				object Balance =  command.ExecuteScalar();
				int nID = 0;

				if (Article == "0")
				{
					// On this path Value becomes the whole balance rather than an amount added to
					// it.
					Value = Convert.ToDouble(Value, NumberFormat).ToString(NumberFormat);

					if (Balance == null)
					{
						// create record for new account
						command.CommandText = "select max(ID)+1 from transactions";
						try
						{
							nID = Convert.ToInt32(command.ExecuteScalar());
						}
						catch
						{
							nID = 1;
						}

						command.Parameters.AddWithValue("@article", Article);
						command.CommandText = "insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (" + nID.ToString() + ", @account, @article, " + Value + ", datetime('now', 'localtime'))";
						command.ExecuteNonQuery();
					}
					else
					{
						// update value
						command.CommandText = "update transactions SET VALUE=" + Value + " where ACCOUNT=@account and ARTICLE='0'";
						command.ExecuteNonQuery();
					}
				}
				else
				{
					Value = Convert.ToDouble(Value, NumberFormat).ToString(NumberFormat);

					// add subaccounting like 345
					if (Article.IndexOf("-") == -1)
					{
						// An article without a dash gets "-0" appended, so "345" is stored as
						// "345-0". One that already has a dash, such as "345-2", is kept as it is.
						Article = Article + "-0";
					}

					if (Balance == null)
					{
						// create record for new account
						command.CommandText = "select max(ID)+1 from transactions";
						try
						{
							nID = Convert.ToInt32(command.ExecuteScalar());
						}
						catch
						{
							nID = 1;
						}
						
						Balance = 0;
						command.CommandText = "insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT) values (" + nID.ToString() + ", @account, '0', 0, datetime('now', 'localtime'))";
						command.ExecuteNonQuery();
					}

					// add Value to previows account value
					string newBalance = (Convert.ToDouble(Balance, NumberFormat) + Convert.ToDouble(Value, NumberFormat)).ToString(NumberFormat);;
					command.CommandText = "update transactions SET VALUE=" + newBalance + " where ACCOUNT=@account and ARTICLE='0'";
					command.ExecuteNonQuery();

					// add new ID
					command.CommandText = "select max(ID)+1 from transactions";
					try
					{
						nID = Convert.ToInt32(command.ExecuteScalar());
					}
					catch
					{
						nID = 1;
					}

					// @article is added only now, after the suffix was appended, so the inserted
					// row carries the suffixed article.
					command.Parameters.AddWithValue("@article", Article);
					command.CommandText = "insert into transactions (ID, ACCOUNT, ARTICLE, VALUE, DT, COMMENT) values (" + nID.ToString() + ", @account, @article, " + Value + ", datetime('now', 'localtime'), @comment)";
					command.ExecuteNonQuery();
				}

				trans.Commit();
				trans.Dispose();

				command.Dispose();

				NeedBotomPanelUpdate = true;

				return true;
			}
			catch
			{
				trans.Rollback();
				trans.Dispose();

				MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));

				return false;
			}

		}


		/// <summary>
		/// Rebuilds LanguageTable and CurrencyTable from the ini files under the Language folder.
		/// It keeps every non-empty line that does not start with '[' and sorts each list. Any
		/// exception is swallowed, so a missing file leaves the tables cleared or partly filled,
		/// and the later steps do not run.
		/// </summary>
		private void LoadLanguageTable()
		{
			try {
			LanguageTable.Clear();

			Config.IniFile iniFile = new Config.IniFile(ExePath + "languages\\" + Language + "\\" + Language + "_data.ini");
			for (int i=0; i<iniFile.Data.Length; i++)
			{
        if (iniFile.Data[i] != ""
          && !iniFile.Data[i].StartsWith("["))
        {
				  LanguageTable.Add(iniFile.Data[i]);
        }
			}
			// sorting table
			LanguageTable.Sort();

			CurrencyTable.Clear();

			iniFile = new Config.IniFile(ExePath + "languages\\" + Language + "\\" + Language + "_currency.ini");
			// The first character of the currency file's first line is dropped before filtering.
			// An empty first line makes Substring throw and ends loading here.
			iniFile.Data[0] = iniFile.Data[0].Substring(1);
			for (int i=0; i<iniFile.Data.Length; i++)
			{
				if (iniFile.Data[i] != "" && !iniFile.Data[i].StartsWith("[")) CurrencyTable.Add(iniFile.Data[i]);
			}
			// sorting table
			CurrencyTable.Sort();

			// These calls come after LanguageTable is filled because GetWord reads it.
			IncomeReportCategory  = GetWord("_All_categories");
			ExpenseReportCategory = GetWord("_All_categories");

			// If the language has no _FontName entry, GetWord returns " FontName". The trim turns
			// that into "FontName", which UpdateFonts replaces with Verdana.
			UpdateFonts(GetWord("_FontName").Trim(' '));
			} catch {}
		}


		/// <summary>
		/// Reads the password and the first Options element of Options.xml into the form's
		/// settings. PlaySound, Vibrate, Language and Serial must exist. A missing one throws, the
		/// outer catch swallows it, and every setting read after it keeps its previous value. The
		/// later attributes each fall back to their own default when absent or unreadable.
		/// </summary>
		private void LoadOptions()
		{
			try
			{
				Password = GetPassword();
			}
			catch
			{
				Password = "";
			}

			// load common options
			try
			{
				Options.Load(ExePath + "Options.xml");

				XmlNodeList nodes;
				XmlNode node;

				nodes = Options.GetElementsByTagName("Options");
				// Without an Options element, only the password has been changed.
				if (nodes.Count == 0)
					return;
				node = nodes[0];

				DoPlaySound = (node.Attributes["PlaySound"].Value == "1");
				DoVibrate = (node.Attributes["Vibrate"].Value == "1");
				Language = node.Attributes["Language"].Value;
				Serial = node.Attributes["Serial"].Value;

				// earlier versions of application did not have this attributes
				try
				{
					DefaultAccount = node.Attributes["DefaultAccount"].Value;
					ExportAccount = DefaultAccount;
				}
				catch
				{
					DefaultAccount = "0";
					ExportAccount = "0";
				}
				try
				{
					DoAnimate =  (node.Attributes["Animate"].Value == "1");
				}
				catch
				{
					DoAnimate = true;
				}

				try
				{
					DoBacklight =  (node.Attributes["Backlight"].Value == "1");
				}
				catch
				{
					DoBacklight = false;
				}
				
				int settingCode = 1;
				try
				{
					settingCode = Convert.ToInt32(node.Attributes["BackupType"].Value);
				}
				catch
				{
					settingCode = 1;
				}
				// A missing or non-numeric BackupType counts as 1, a week. Codes outside 0 to 2
				// match none of these tests, so backupType keeps whatever value it had.
				if (settingCode == 0) backupType = BackupType.btDay;
				if (settingCode == 1) backupType = BackupType.btWeek;
				if (settingCode == 2) backupType = BackupType.btMonth;
				
				settingCode = 0;
				try
				{
					settingCode = Convert.ToInt32(node.Attributes["ScreenType"].Value);
				}
				catch
				{
					settingCode = 0;
				}
				// A missing or unreadable ScreenType counts as 0. An unknown code leaves
				// wideScreenType unchanged.
				if (settingCode == 0) wideScreenType = WideScreenType.wstNone;
				if (settingCode == 1) wideScreenType = WideScreenType.wstBalance;
				if (settingCode == 2) wideScreenType = WideScreenType.wstWhite;
				
				settingCode = 0;
				try
				{
					settingCode = Convert.ToInt32(node.Attributes["ReturnType"].Value);
				}
				catch
				{
					settingCode = 0;
				}
				// A missing or unreadable ReturnType counts as 0, the menu. An unknown code leaves
				// returnType unchanged.
				if (settingCode == 0) returnType = ReturnType.rtMenu;
				if (settingCode == 1) returnType = ReturnType.rtAccount;
				if (settingCode == 2) returnType = ReturnType.rtCategory;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Deserializes the income article, expense article and account trees for the current
		/// Language, one file each, with one XmlSerializer for Item. A missing or unreadable file,
		/// or a null result, gives an empty Item, so this method leaves none of the three roots
		/// null.
		/// </summary>
		private void LoadUserData()
		{
			XmlSerializer serializer = new XmlSerializer(typeof(Item));
			FileStream fs;
			try
			{
				fs = new FileStream(ExePath + "\\languages\\" + Language + "\\" + Language + "_income_articles.xml", FileMode.Open, FileAccess.Read);
				IncomeRootArticles = (Item)serializer.Deserialize(fs);
				if (IncomeRootArticles == null)
					IncomeRootArticles = new Item();
				fs.Close();
			}
			catch
			{
				IncomeRootArticles = new Item();
			}

			try
			{
				fs = new FileStream(ExePath + "\\languages\\" + Language + "\\" + Language + "_expense_articles.xml", FileMode.Open, FileAccess.Read);
				ExpenseRootArticles = (Item)serializer.Deserialize(fs);
				if (ExpenseRootArticles == null)
					ExpenseRootArticles = new Item();
				fs.Close();
			}
			catch
			{
				ExpenseRootArticles = new Item();
			}

			try
			{
				fs = new FileStream(ExePath + "\\languages\\" + Language + "\\" + Language + "_accounts.xml", FileMode.Open, FileAccess.Read);
				AccountsRootItem = (Item)serializer.Deserialize(fs);
				if (AccountsRootItem == null)
					AccountsRootItem = new Item();
				fs.Close();
			}
			catch
			{
				AccountsRootItem = new Item();
			}
		}


		/// <summary>
		/// Returns one more than the largest account ID, never less than 2001 when it succeeds. It
		/// looks at the direct items of AccountsRootItem and at the absolute ACCOUNT values in
		/// transactions. For example, tree IDs up to 150 and a table maximum of 1999 give 2001,
		/// while a table maximum of 2050 gives 2051. Any failure outside the inner query returns
		/// 1200.
		/// </summary>
		private int GetMaxAccountID()
		{
			try
			{
				int max = 0;

				for (int i=0; i<AccountsRootItem.Items.Count; i++)
				{
					if (max < AccountsRootItem.Items[i].ID)
					{
						max = AccountsRootItem.Items[i].ID;
					}
				}

				// now we are going to select maximum ID from transactions
				int ID = 0;
				SQLiteCommand command = new SQLiteCommand(Connection);
				command.CommandType = CommandType.Text;
				
				command.CommandText = "select max(abs(ACCOUNT)) from transactions";
				try
				{
					// A NULL result, as on an empty table, makes the conversion throw, and 1 is
					// used, which the 2000 floor below then covers.
					ID = Convert.ToInt32(command.ExecuteScalar());
				}
				catch
				{
					ID = 1;
				}

				command.Dispose();

				if (ID > max)
				{
					max = ID;
				}

				// begin accounts from 2000
				if (max < 2000)
				{
					max = 2000;
				}

				max++;

				return max;
			}
			catch
			{
				return 1200;
			}
		}


        /// <summary>
        /// Predicate used with List.Find. It takes only one argument, so the key being searched for
        /// is passed through the static LookupKey set by GetWord.
        /// </summary>
        private static bool MatchesKey(string entry)
        {
            try{
            int separatorIndex = entry.IndexOf('=');
            if (separatorIndex != -1)
            {
                // Only the text before the first '=' is compared, trimmed of spaces, so "_Yes =
                // Yes" matches the key "_Yes". Lines without '=' never match.
                return entry.Substring(0, separatorIndex).Trim(' ') == LookupKey;
            }
            return false;
            }catch{return false;}
        }
       /// <summary>
       /// Translates keys that begin with '_' through LanguageTable and returns any other key
       /// unchanged. A found entry yields the text after its first '=', trimmed. An unknown key has
       /// each underscore turned into a space, so "_All_categories" becomes " All categories" with
       /// a leading space.
       /// </summary>
       internal static string GetWord(string Key)
        {
            try
            {
                if (Key.StartsWith("_"))
                {
                    // look up s in tables
                    LookupKey = Key;
                    // Find scans the list in order and returns the first entry whose name matches,
                    // so with duplicate names the first one in sorted order wins.
                    string entry = LanguageTable.Find(MatchesKey);
                    if (null != entry && "" != entry) 
                    {
                        int separatorIndex = entry.IndexOf('=');
                        return entry.Substring(separatorIndex + 1).Trim();
                    }

                    return Key.Replace("_", " ");
                }
                return Key;
            }
            catch
			{ 
				return Key.Replace("_", " ");
			}
        }


		/// <summary>
		/// Sets FontName and rebuilds the fonts of sizes 8, 10, 12, 14, 16 and 19. It falls back to
		/// Verdana when the name is empty, is the untranslated "FontName" or "_FontName", or cannot
		/// be used to create a font. The old fonts are disposed before the new ones are made, so no
		/// one should keep using the previous Font objects.
		/// </summary>
		private void UpdateFonts(string font_name)
		{
			if (font_name=="FontName")
			{
				font_name = "Verdana";
			}

			if (font_name=="_FontName")
			{
				font_name = "Verdana";
			}

			if (font_name=="")
			{
				font_name = "Verdana";
			}
			FontName = font_name;
			if (Font8 != null)
				Font8.Dispose();
			if (Font10 != null)
				Font10.Dispose();
			if (Font12 != null)
				Font12.Dispose();
			if (Font14 != null)
				Font14.Dispose();
			if (Font16 != null)
				Font16.Dispose();
			if (Font19 != null)
				Font19.Dispose();


			try
			{
				Font8 = new Font(FontName, (float)8, FontStyle.Regular);
				Font10 = new Font(FontName, (float)10, FontStyle.Regular);
				Font12 = new Font(FontName, (float)12, FontStyle.Regular);
				Font14 = new Font(FontName, (float)14, FontStyle.Regular);
				Font16 = new Font(FontName, (float)16, FontStyle.Regular);
				Font19 = new Font(FontName, (float)19, FontStyle.Regular);
			}
			catch
			{
				FontName = "Verdana";
				Font8 = new Font(FontName, (float)8, FontStyle.Regular);
				Font10 = new Font(FontName, (float)10, FontStyle.Regular);
				Font12 = new Font(FontName, (float)12, FontStyle.Regular);
				Font14 = new Font(FontName, (float)14, FontStyle.Regular);
				Font16 = new Font(FontName, (float)16, FontStyle.Regular);
				Font19 = new Font(FontName, (float)19, FontStyle.Regular);
			}
		}


	}
}
