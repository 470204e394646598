/*
 * Builds SQL condition fragments that narrow transaction queries by the sign of VALUE, by article
 * ID and by the report date range. It also turns article IDs into display names, fills the article
 * lookup lists, checks a trial period against the earliest transaction date, and maps action name
 * strings to ActionTypes values. Article IDs are strings: "0" stands for all articles, a bare
 * number is a root article, and "root-child" is a sub-article. Every non-empty fragment starts
 * with " and ", so callers append it to an existing WHERE clause. LoadArticlesTable fills
 * ExpenseArticleTable, IncomeArticleTable and DepositeArticleTable, which the name lookups and
 * both Filter1 methods read, so it has to run before them.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using System.Data.SQLite;
using OpenNETCF.WindowsCE;


namespace MobileEconomist
{	
		partial class MainForm : Form 
	{
		
		/// <summary>
		/// Doubles every single quote so an article ID placed between quotes in the fragments below
		/// stays one SQL string literal. For example, "a'b" becomes "a''b". A null argument comes
		/// back unchanged.
		/// </summary>
		private static string EscapeSqlText(string text)
		{
			if (text == null)
				return text;
			
			return text.Replace("'", "''");
		}
		
		
		/// <summary>
		/// Returns an inclusive DT range condition built from two timestamps, each formatted as
		/// year-MM-dd HH:mm:ss. Month, day and time fields are zero-padded to two digits, so the
		/// text values have a fixed width for the string comparison in SQL when the year has four
		/// digits.
		/// </summary>
		private string GetDateTimeFilterStringForReport(DateTime Date1, DateTime Date2)
		{
			string DT1;
			string DT2;
			
			// Equal bounds mean no date restriction, so an empty string is returned and the
			// caller's query is left unchanged.
			if (Date1==Date2)
				return "";
			
			// For example, 2010-03-05 09:07:02 gives "2010-03-05 09:07:02", while the year is
			// written without padding.
			DT1= Date1.Year + "-" + Date1.Month.ToString().PadLeft(2,'0') + "-" + Date1.Day.ToString().PadLeft(2,'0') + " " + Date1.Hour.ToString().PadLeft(2,'0') + ":" + Date1.Minute.ToString().PadLeft(2,'0') + ":" + Date1.Second.ToString().PadLeft(2,'0');
			DT2= Date2.Year + "-" + Date2.Month.ToString().PadLeft(2,'0') + "-" + Date2.Day.ToString().PadLeft(2,'0') + " " + Date2.Hour.ToString().PadLeft(2,'0') + ":" + Date2.Minute.ToString().PadLeft(2,'0') + ":" + Date2.Second.ToString().PadLeft(2,'0');
			
			return " and DT>='" + DT1 + "' and DT<='" + DT2 + "'";
		}
			
		
		/// <summary>
		/// Restricts the query to expenses (VALUE&lt;0) and, unless ID is "0", to one article or
		/// one root's subtree; unlike GetExpenseArticleFilter1 it adds no date range.
		/// </summary>
		private string GetExpenseArticleFilter2(string ID)
		{
			string result = " and VALUE<0";
			
			// "0" selects every expense article, so only the sign condition is returned.
			if (ID=="0")
				return result;
			
			// A root ID such as "5" matches any sub-article through LIKE '5-%', but not the bare
			// "5". An ID with a dash, such as "5-2", must match exactly.
			if (ID.IndexOf("-")==-1)
				result = result + " and ARTICLE like '" + EscapeSqlText(ID) + "-%'";
			else
				result = result + " and ARTICLE = '" + EscapeSqlText(ID) + "'";
					
			return result;
		}
		
		
		/// <summary>
		/// Same rules as GetExpenseArticleFilter2, but for income rows (VALUE&gt;0) and again
		/// without a date range.
		/// </summary>
		private string GetIncomeArticleFilter2(string ID)
		{
			string result = " and VALUE>0";
			
			if (ID!="0")
			{
				if (ID.IndexOf("-")==-1)
					result = result + " and ARTICLE like '" + EscapeSqlText(ID) + "-%'";
				else
					result = result + " and ARTICLE = '" + EscapeSqlText(ID) + "'";
			}
			
			return result;
		}
		
		
		/// <summary>
		/// Restricts the query to expenses, narrowed by article, plus the ReportDate1/ReportDate2
		/// range. For a root ID it lists each sub-article found in ExpenseArticleTable explicitly
		/// instead of using LIKE. "0" adds no article condition at all.
		/// </summary>
		private string GetExpenseArticleFilter1(string ID)
		{
			string result = " and VALUE<0";
			string childFilter;
			
			if (ID.IndexOf("-")==-1)
			{
				if (ID!="0")
				{
					childFilter = "";
					for(int i=0; i<ExpenseArticleTable.Count; i++)
					{
						ArticlesTableRecord r = (ArticlesTableRecord)ExpenseArticleTable[i];
						if (r.ArticleID.IndexOf("-")!=-1)
						{
							// The part before the dash must equal ID exactly, so root "5" picks up
							// "5-1" but not "15-1".
							if (r.ArticleID.Split('-')[0] == ID)
							{
								// The opening " and (" is written once, and " or " is only
								// inserted once an entry already follows it. With "5-1" and "5-2"
								// this gives " and (ARTICLE='5-1' or ARTICLE='5-2')".
								if (childFilter == "")
									childFilter = " and (";
								if (childFilter != " and (")
									childFilter = childFilter + " or ";
								childFilter = childFilter + "ARTICLE='" + EscapeSqlText(r.ArticleID) + "'";
							}
						}
					}
					if (childFilter!="")
						childFilter = childFilter + ")";
					
					// A root with no sub-articles in the table falls back to matching "ID-0".
					if (childFilter=="")
						result = result + " and ARTICLE='" + EscapeSqlText(ID) + "-0'";
					else
						result = result + childFilter;
				}
			}
			else
				result = result + " and ARTICLE='" + EscapeSqlText(ID) + "'";
			
			// The date range is appended in every branch, including "0"; it is empty when
			// ReportDate1 equals ReportDate2.
			return result + GetDateTimeFilterStringForReport(ReportDate1, ReportDate2);
		}
		
		
		/// <summary>
		/// Mirror of GetExpenseArticleFilter1 for income rows (VALUE&gt;0), reading sub-articles
		/// from IncomeArticleTable.
		/// </summary>
		private string GetIncomeArticleFilter1(string ID)
		{
			string result = " and VALUE>0";
			string childFilter;
			
			if (ID.IndexOf("-")==-1)
			{
				if (ID!="0")
				{
					childFilter = "";
					for(int i=0; i<IncomeArticleTable.Count; i++)
					{
						ArticlesTableRecord r = (ArticlesTableRecord)IncomeArticleTable[i];
						if (r.ArticleID.IndexOf("-")!=-1)
						{
							if (r.ArticleID.Split('-')[0] == ID)
							{
								if (childFilter == "")
									childFilter = " and (";
								if (childFilter != " and (")
									childFilter = childFilter + " or ";
								childFilter = childFilter + "ARTICLE='" + EscapeSqlText(r.ArticleID) + "'";
							}
						}
					}
					if (childFilter!="")
						childFilter = childFilter + ")";
					
					if (childFilter=="")
						result = result + " and ARTICLE='" + EscapeSqlText(ID) + "-0'";
					else
						result = result + childFilter;
				}
			}
			else
				result = result + " and ARTICLE='" + EscapeSqlText(ID) + "'";
			
			return result + GetDateTimeFilterStringForReport(ReportDate1, ReportDate2);
		}
		
		
		/// <summary>
		/// Returns true once more than half of February 2010's days have passed since the earliest
		/// dated row with a nonzero ARTICLE. Because the method is static, it queries the shared
		/// Connection.
		/// </summary>
		static bool IsTrialPeriodExpired()
		{
			bool result = false;
				
			try
			{
				SQLiteCommand hsCommand = new SQLiteCommand(Connection);
				hsCommand.CommandType = CommandType.Text;
				string dateBegin = "";
				hsCommand.CommandText = "select DT from transactions where ARTICLE<>0 order by DT limit 1";
				dateBegin = hsCommand.ExecuteScalar().ToString();
				// DaysInMonth(2010, 2) is 28, so the period is 14 days.
				int trialDuration = DateTime.DaysInMonth(2010, 2) / 2;
				// Only the date before the first space is kept and split on '-' into year, month
				// and day. For example, "2010-03-05 09:07:02" gives 2010-03-05, then 2010-03-19
				// after adding the days.
				dateBegin = dateBegin.Split(' ')[0];
				DateTime d = new DateTime(Convert.ToInt32(dateBegin.Split('-')[0]), Convert.ToInt32(dateBegin.Split('-')[1]), Convert.ToInt32(dateBegin.Split('-')[2]));
				d = d.AddDays(trialDuration);
				result = (d.CompareTo(DateTime.Now) < 0);
				hsCommand.Dispose();
			}
			catch
			{
				result = false;
			}
			
			return result;
		}
		
		
		/// <summary>
		/// Linear search of ExpenseArticleTable that returns the first record's name whose ID
		/// matches, or the localized "_Not_defined" text.
		/// </summary>
		private string GetExpenseArticleName(string ID)
		{
            string result;
			
			// Everything from the first "-0" onward is dropped, so "5-0" is looked up as the root
			// "5" and returns the root's name.
			if (ID.IndexOf("-0")!=-1)
				ID = ID.Substring(0, ID.IndexOf("-0"));
			
			result = GetWord("_Not_defined");
			for(int i=0; i<ExpenseArticleTable.Count; i++)
			{
				ArticlesTableRecord r = (ArticlesTableRecord)ExpenseArticleTable[i];
				if (r.ArticleID == ID)
					return r.ArticleName;
			}
			
			return result;
		}
		
		
		/// <summary>
		/// Linear search of IncomeArticleTable that compares the ID exactly as passed, with no "-0"
		/// trimming, and falls back to the localized "_Not_defined" text.
		/// </summary>
		private string GetIncomeArticleName(string ID)
		{
			string result = GetWord("_Not_defined");
			
			for(int i=0; i<IncomeArticleTable.Count; i++)
			{
				ArticlesTableRecord r = (ArticlesTableRecord)IncomeArticleTable[i];
				if (r.ArticleID == ID)
				{
					return r.ArticleName;
				}
			}
			
			return result;
		}
		
		
		/// <summary>
		/// Same lookup as for income, over DepositeArticleTable, whose IDs are the Name attributes
		/// read from the XML document.
		/// </summary>
		private string GetDepositeArticleName(string ID)
		{
			string result = GetWord("_Not_defined");
			
			for(int i=0; i<DepositeArticleTable.Count; i++)
			{
				ArticlesTableRecord r = (ArticlesTableRecord)DepositeArticleTable[i];
				if (r.ArticleID == ID)
				{
					return r.ArticleName;
				}
			}
			
			return result;
		}
		
		
		/// <summary>
		/// Rebuilds all three lookup lists from scratch. Any exception is swallowed, so a list can
		/// stay partly filled, with whatever was added before the failure.
		/// </summary>
		private void LoadArticlesTable()
		{
			
			try
			{
				// Expense and income lists always start with an entry whose ID is "0" and whose
				// name is empty, matching the "all articles" ID that the filters accept.
				ExpenseArticleTable.Clear();
				ArticlesTableRecord r = new ArticlesTableRecord();
				r.ArticleID = "0";
				r.ArticleName = "";
				ExpenseArticleTable.Add(r);
				// Each root is added as its own ID and is followed directly by its children as
				// "root-child". For example, root 3 with children 1 and 2 adds "3", "3-1", "3-2".
				if (ExpenseRootArticles != null)
				{
					for (int i = 0; i < (ExpenseRootArticles.Items.Count); i++)
					{
						r = new ArticlesTableRecord();
						r.ArticleID = ExpenseRootArticles.Items[i].ID.ToString();
						r.ArticleName = ExpenseRootArticles.Items[i].Text;
						ExpenseArticleTable.Add(r);
						
						for (int j = 0; j < (ExpenseRootArticles.Items[i].Items.Count); j++)
						{
							r = new ArticlesTableRecord();
							r.ArticleID = ExpenseRootArticles.Items[i].ID.ToString() + "-" + ExpenseRootArticles.Items[i].Items[j].ID.ToString();
							r.ArticleName = ExpenseRootArticles.Items[i].Items[j].Text;
							ExpenseArticleTable.Add(r);
						}
					}
				}
				
				IncomeArticleTable.Clear();
				r = new ArticlesTableRecord();
				r.ArticleID = "0";
				r.ArticleName = "";
				IncomeArticleTable.Add(r);
				if (IncomeRootArticles != null) 
				{
					for (int i = 0; i < (IncomeRootArticles.Items.Count); i++)
					{
						r = new ArticlesTableRecord();
						r.ArticleID = IncomeRootArticles.Items[i].ID.ToString();
						r.ArticleName = IncomeRootArticles.Items[i].Text;
						IncomeArticleTable.Add(r);
						
						for (int j = 0; j < (IncomeRootArticles.Items[i].Items.Count); j++)
						{
							r = new ArticlesTableRecord();
							r.ArticleID = IncomeRootArticles.Items[i].ID.ToString() + "-" + IncomeRootArticles.Items[i].Items[j].ID.ToString();
							r.ArticleName = IncomeRootArticles.Items[i].Items[j].Text;
							IncomeArticleTable.Add(r);
						}
					}
				}
				
				DepositeArticleTable.Clear();
				// Takes the first Deposite element. If there is none, the indexer yields nothing
				// usable and the exception ends loading without filling the deposit list.
				XmlNode depositeNode = XMLDoc.GetElementsByTagName("Deposite")[0];
				
				for (int i = 0; i < (depositeNode.ChildNodes.Count); i++)
				{
					// Node names only need to start with "DepositeArticles". Within them, only
					// Button elements under Buttons nodes are read.
					if (depositeNode.ChildNodes[i].Name.IndexOf("DepositeArticles")==0)
					{
						for (int j = 0; j < (depositeNode.ChildNodes[i].ChildNodes.Count); j++)
						{
							if (depositeNode.ChildNodes[i].ChildNodes[j].Name == "Buttons")
							{
								for (int k = 0; k < (depositeNode.ChildNodes[i].ChildNodes[j].ChildNodes.Count); k++)
								{
									if (depositeNode.ChildNodes[i].ChildNodes[j].ChildNodes[k].Name == "Button")
									{
										// Buttons with an empty Name are skipped. The Name becomes
										// the ID and the Text attribute is passed through GetWord
										// for the display name.
										if (depositeNode.ChildNodes[i].ChildNodes[j].ChildNodes[k].Attributes["Name"].Value != "")
										{
											r = new ArticlesTableRecord();
											r.ArticleID = depositeNode.ChildNodes[i].ChildNodes[j].ChildNodes[k].Attributes["Name"].Value;
											r.ArticleName = GetWord(depositeNode.ChildNodes[i].ChildNodes[j].ChildNodes[k].Attributes["Text"].Value);
											DepositeArticleTable.Add(r);
										}
									}
								}
							}
						}
					}
				}
	
			}
			catch
			{
				
			}
		}
		
		
		/// <summary>
		/// Exact, case-sensitive match of the action name string. Any unlisted string leaves the
		/// initial ActionTypes.None.
		/// </summary>
		private ActionTypes GetActionTypes(string action_type)
		{
			ActionTypes result = ActionTypes.None;
			switch (action_type)
			{
				case  ("None"):
					result = ActionTypes.None;
					break;
				case  ("DeleteCategory"):
					result = ActionTypes.DeleteCategory;
					break;
				case  ("SetCategoryText"):
					result = ActionTypes.SetCategoryText;
					break;
				case  ("EnterPassword1Value"):
					result = ActionTypes.EnterPassword1Value;
					break;
				case  ("EnterExpenseValue"):
					result = ActionTypes.EnterExpenseValue;
					break;
				case  ("HistoryExpenseLastYear"):
					result = ActionTypes.HistoryExpenseLastYear;
					break;
				case  ("ExportAccount"):
					result = ActionTypes.ExportAccount;
					break;
				case  ("AddExpenseTransaction"):
					result = ActionTypes.AddExpenseTransaction;
					break;
				case  ("AddIncomeTransaction"):
					result = ActionTypes.AddIncomeTransaction;
					break;
				case  ("ReportIncomeCurrentMonth"):
					result = ActionTypes.ReportIncomeCurrentMonth;
					break;
				case  ("ReportExpenseLastYear"):
					result = ActionTypes.ReportExpenseLastYear;
					break;
				case  ("HistoryIncomeCurrentMonth"):
					result = ActionTypes.HistoryIncomeCurrentMonth;
					break;
				case  ("ExportAllPeriod"):
					result = ActionTypes.ExportAllPeriod;
					break;
				case  ("CloseTransaction"):
					result = ActionTypes.CloseTransaction;
					break;
				case  ("Delete"):
					result = ActionTypes.Delete;
					break;
				case  ("ChangeLanguage"):
					result = ActionTypes.ChangeLanguage;
					break;
				case  ("ReportIncomeCurrentYear"):
					result = ActionTypes.ReportIncomeCurrentYear;
					break;
				case  ("SetupBacklight"):
					result = ActionTypes.SetupBacklight;
					break;
				case  ("SetCurrency"):
					result = ActionTypes.SetCurrency;
					break;
				case  ("SetDefaultAccount"):
					result = ActionTypes.SetDefaultAccount;
					break;
				case  ("ReportIncomeAllPeriod"):
					result = ActionTypes.ReportIncomeAllPeriod;
					break;
				case  ("HistoryExpenseToday"):
					result = ActionTypes.HistoryExpenseToday;
					break;
				case  ("SetupSound"):
					result = ActionTypes.SetupSound;
					break;
				case  ("ReportIncomeLastMonth"):
					result = ActionTypes.ReportIncomeLastMonth;
					break;
				case  ("ReportIncomeLastYear"):
					result = ActionTypes.ReportIncomeLastYear;
					break;
				case  ("ExportLastMonth"):
					result = ActionTypes.ExportLastMonth;
					break;
				case  ("HistoryIncomeAllPeriod"):
					result = ActionTypes.HistoryIncomeAllPeriod;
					break;
				case  ("TransferAccount"):
					result = ActionTypes.TransferAccount;
					break;
				case  ("ExportToQIF"):
					result = ActionTypes.ExportToQIF;
					break;
				case  ("Year"):
					result = ActionTypes.Year;
					break;
				case  ("SetCategoryImage"):
					result = ActionTypes.SetCategoryImage;
					break;
				case  ("ShiftState"):
					result = ActionTypes.ShiftState;
					break;
				case  ("TransferRate"):
					result = ActionTypes.TransferRate;
					break;
				case  ("FindInHistory"):
					result = ActionTypes.FindInHistory;
					break;
				case  ("EditIncomeTransaction"):
					result = ActionTypes.EditIncomeTransaction;
					break;
				case  ("ChangeComparableReportView"):
					result = ActionTypes.ChangeComparableReportView;
					break;
				case  ("Backup"):
					result = ActionTypes.Backup;
					break;
				case  ("Day"):
					result = ActionTypes.Day;
					break;
				case  ("SetupBackup"):
					result = ActionTypes.SetupBackup;
					break;
				case  ("ExportLastYear"):
					result = ActionTypes.ExportLastYear;
					break;
				// "AddDebtTransaction" yields the same value as "AddDepositeTransaction", so both
				// names trigger one action.
				case  ("AddDebtTransaction"):
					result = ActionTypes.AddDepositeTransaction;
					break;
				case  ("HistoryExpenseCurrentYear"):
					result = ActionTypes.HistoryExpenseCurrentYear;
					break;
				case  ("MakeCategory"):
					result = ActionTypes.MakeCategory;
					break;
				case  ("UpdateCategory"):
					result = ActionTypes.UpdateCategory;
					break;
				case  ("ReportExpenseAllPeriod"):
					result = ActionTypes.ReportExpenseAllPeriod;
					break;
				case  ("ReportIncomeToday"):
					result = ActionTypes.ReportIncomeToday;
					break;
				case  ("SetupScreen"):
					result = ActionTypes.SetupScreen;
					break;
				case  ("CustomAction"):
					result = ActionTypes.CustomAction;
					break;
				case  ("DeleteRestorePoint"):
					result = ActionTypes.DeleteRestorePoint;
					break;
				case  ("EditDebtTransaction"):
					result = ActionTypes.EditDebtTransaction;
					break;
				case  ("UpDown"):
					result = ActionTypes.UpDown;
					break;
				case  ("ReportExpenseCurrentYear"):
					result = ActionTypes.ReportExpenseCurrentYear;
					break;
				case  ("EditIncomeArticle"):
					result = ActionTypes.EditIncomeArticle;
					break;
				case  ("ReportExpenseToday"):
					result = ActionTypes.ReportExpenseToday;
					break;
				case  ("Cancel"):
					result = ActionTypes.Cancel;
					break;
				case  ("PreviousScreen2"):
					result = ActionTypes.PreviousScreen2;
					break;
				case  ("MakeScreen"):
					result = ActionTypes.MakeScreen;
					break;
				case  ("EditExpenseTransaction"):
					result = ActionTypes.EditExpenseTransaction;
					break;
				case  ("AddDepositeTransaction"):
					result = ActionTypes.AddDepositeTransaction;
					break;
				case  ("EditDepositeTransaction"):
					result = ActionTypes.EditDepositeTransaction;
					break;
				case  ("ChangeReportView"):
					result = ActionTypes.ChangeReportView;
					break;
				case  ("Digit"):
					result = ActionTypes.Digit;
					break;
				case  ("Month"):
					result = ActionTypes.Month;
					break;
				case  ("Article"):
					result = ActionTypes.Article;
					break;
				case  ("Ok"):
					result = ActionTypes.Ok;
					break;
				case  ("EmptyAccount"):
					result = ActionTypes.EmptyAccount;
					break;
				case  ("Transfer"):
					result = ActionTypes.Transfer;
					break;
				case  ("Restore"):
					result = ActionTypes.Restore;
					break;
				case  ("SetupVibro"):
					result = ActionTypes.SetupVibro;
					break;
				case  ("PreviousScreen"):
					result = ActionTypes.PreviousScreen;
					break;
				case  ("Key"):
					result = ActionTypes.Key;
					break;
				case  ("Accounts"):
					result = ActionTypes.Accounts;
					break;
				case  ("ReportAccount"):
					result = ActionTypes.ReportAccount;
					break;
				case  ("EditAccount"):
					result = ActionTypes.EditAccount;
					break;
				case  ("EditExpenseArticle"):
					result = ActionTypes.EditExpenseArticle;
					break;
				case  ("EditTransferTransaction"):
					result = ActionTypes.EditTransferTransaction;
					break;
				case  ("EnterExpense"):
					result = ActionTypes.EnterExpense;
					break;
				case  ("ExportCurrentMonth"):
					result = ActionTypes.ExportCurrentMonth;
					break;
				case  ("ExportCurrentYear"):
					result = ActionTypes.ExportCurrentYear;
					break;
				case  ("ExportToday"):
					result = ActionTypes.ExportToday;
					break;
				case  ("ReportExpenseCurrentMonth"):
					result = ActionTypes.ReportExpenseCurrentMonth;
					break;
				case  ("ReportExpenseLastMonth"):
					result = ActionTypes.ReportExpenseLastMonth;
					break;
				case  ("HistoryExpenseCurrentMonth"):
					result = ActionTypes.HistoryExpenseCurrentMonth;
					break;
				case  ("HistoryExpenseLastMonth"):
					result = ActionTypes.HistoryExpenseLastMonth;
					break;
				case  ("HistoryExpenseAllPeriod"):
					result = ActionTypes.HistoryExpenseAllPeriod;
					break;
				case  ("HistoryIncomeCurrentYear"):
					result = ActionTypes.HistoryIncomeCurrentYear;
					break;
				case  ("HistoryIncomeLastMonth"):
					result = ActionTypes.HistoryIncomeLastMonth;
					break;
				case  ("HistoryIncomeLastYear"):
					result = ActionTypes.HistoryIncomeLastYear;
					break;
				case  ("HistoryIncomeToday"):
					result = ActionTypes.HistoryIncomeToday;
					break;
				case  ("ExportToXML"):
					result = ActionTypes.ExportToXML;
					break;
				case  ("SetupAnimate"):
					result = ActionTypes.SetupAnimate;
					break;
				case  ("EnterPassword2Value"):
					result = ActionTypes.EnterPassword2Value;
					break;
				case  ("SetupReturn"):
					result = ActionTypes.SetupReturn;
					break;
			}
			// No case throws, so callers always get a value and must treat None as "no action".
			return result;
		}
		
	}
}
