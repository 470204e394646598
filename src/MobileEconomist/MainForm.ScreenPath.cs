/*
 * Keeps the form's navigation path, which is a list of ScreenPathItem entries, and prepares shared
 * form state each time a screen is entered; it also reorders account and article items among their
 * siblings. Entering a screen runs AddScreenToPath. It picks by screen name which fields to set
 * (current account, transaction article, item being edited) and which history or report loads to
 * run, then appends an entry. Going back runs DeleteScreenFromPath, which trims entries from the
 * end. Items sit in a two-level tree under the account, income and expense roots, and a Deleted
 * flag leaves them in their lists. MoveItem uses the lookup helpers to swap an item with its
 * nearest non-deleted sibling, so raw list indexes and positions that skip deleted items must not
 * be mixed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MobileEconomist
{
	internal partial class MainForm : Form
	{
		/// <summary>
		/// Called with the screen being entered and the button that led there. The button's Name
		/// serves as an account or article key for several screens. Its Text becomes the path
		/// entry's label unless a rule below blanks it.
		/// </summary>
		private void AddScreenToPath(ScreenClass NewScreen, ScreenButton btn)
		{



			// The scan stops at the first entry with the same screen name; a screen already on the
			// path gets an empty label so it is not shown twice.
			ScreenPathItem PathItem = null;
			bool AlreadyInPath = false;

			for (int i = 0; i < ScreenPath.Count; i++)
			{
				PathItem = (ScreenPathItem)ScreenPath[i];
				if (PathItem.ScreenName == NewScreen.Name)
				{
					AlreadyInPath = true;
					break;
				}
			}
			// Pressing the localized "More" button also counts as a repeat, so a paging button
			// never adds a label.
			if (btn.Text == GetWord("_More")) AlreadyInPath = true;

			// IndexOf(...) == 0 is a prefix test, so every numbered variant of a digits screen
			// records the button name as the article of the transaction being entered.
			if (NewScreen.Name.IndexOf("DebtsDigits") == 0)
			{
				CurrentTransactionArticle = btn.Name;
			}
			else
			{
				if (NewScreen.Name.IndexOf("DepositeDigits") == 0)
				{
					CurrentTransactionArticle = btn.Name;
				}
			}

			if (NewScreen.Name.IndexOf("ExpenseDigits") == 0) CurrentTransactionArticle = btn.Name;
			if (NewScreen.Name.IndexOf("IncomeDigits") == 0) CurrentTransactionArticle = btn.Name;

			// Only buttons that carry an item pick the account; other buttons leave CurrentAccount
			// as it was.
			if (NewScreen.Name == "ExpenseArticles0:0" && btn.item != null) CurrentAccount = btn.Name;
			if (NewScreen.Name == "IncomeArticles0:0" && btn.item != null) CurrentAccount = btn.Name;
			if (NewScreen.Name == "OperationsScreen" && btn.item != null) CurrentAccount = btn.Name;
			if (NewScreen.Name == "ReportsMainScreen" && btn.item != null) CurrentAccount = btn.Name;
			// A currency picked on the currency chooser (the button is named by the code) makes the
			// reports cover the accounts kept in that currency.
			if (NewScreen.Name == "ReportsMainScreen" && ActiveScreen.Name.StartsWith("CurrencySelectScreen"))
			{
				// Rebuilds the report account set from the IDs of every account whose Tag matches
				// the chosen button; if none match, the set stays empty.
				Accounts.Clear();
				for (int i = 0; i < AccountsRootItem.Items.Count; i++)
					if (AccountsRootItem.Items[i].Tag == btn.Name) Accounts.Add(AccountsRootItem.Items[i].ID.ToString());
			}
			// Opening the history menu fixes the account for the history screens reached from it
			// and starts paging at the first record.
			if (NewScreen.Name == "HistoryMainScreen")
			{
				CurrentAccount = btn.Name;
				CurrentHistoryIndex = 0;
			}

			if (NewScreen.Name == "CompositeReportScreen") GetCompositeReport();

			if (NewScreen.Name == "EnterAccountNameScreen" ||
				NewScreen.Name == "EnterNewAccountNameScreen" ||
				NewScreen.Name == "EnterExpenseArticleNameScreen" ||
				NewScreen.Name == "EnterIncomeArticleNameScreen" ||
				NewScreen.Name == "EnterNewExpenseArticleNameScreen" ||
				NewScreen.Name == "EnterNewIncomeArticleNameScreen" ||
				NewScreen.Name == "EnterIncomeCommentScreen" ||
				NewScreen.Name == "EnterExpenseCommentScreen" ||
				NewScreen.Name == "EnterDepositeCommentScreen" ||
				NewScreen.Name == "EnterDebtsCommentScreen" ||
				NewScreen.Name == "EnterNewIncomeCommentScreen" ||
				NewScreen.Name == "EnterNewExpenseCommentScreen" ||
				NewScreen.Name == "EnterNewTransferCommentScreen" ||
				NewScreen.Name == "EnterNewDepositeCommentScreen" ||
				NewScreen.Name == "EnterNewDebtsCommentScreen" ||
				NewScreen.Name == "SetPassword1Screen" ||
				NewScreen.Name == "SetPassword2Screen" ||
				NewScreen.Name == "EnterFindStirngScreen"
				)
			{
				// Text-entry screens start blank each time they are entered, instead of showing
				// what was typed on an earlier visit.
				NewScreen.ScreenValue = "";
			}

			if (NewScreen.Name == "ReportSumaryScreen")
			{
				// The account argument is the empty string. The month's income and expense totals
				// go to IncomeSum and ExpenseSum, and the display text goes into the screen's own
				// value.
				GetAccountMonthSum("", out IncomeSum, out ExpenseSum, out NewScreen.ScreenValue);
				GetBalances("");
			}

			if (NewScreen.Name == "ExpenseHistoryScreen")
			{
				CurrentHistoryIndex = 0;
				CurrentReportArticleFilter1 = GetExpenseArticleFilter1(ExpenseReportCategoryID);
				// Each history screen follows the same order: reset the page index, build the
				// account condition from CurrentAccount, fetch the record count, then fetch the
				// first page. Convert.ToInt32 throws on a non-numeric CurrentAccount, so a history
				// screen must be reached after an account button has set it.
				var accountCondition = GetHistoryAccountString(Convert.ToInt32(CurrentAccount));

				GetExpenseHistorySize(accountCondition);
				GetExpenseHistory(accountCondition);
			}

			if (NewScreen.Name == "TransfersHistoryScreen")
			{
				CurrentHistoryIndex = 0;
				var accountCondition = GetHistoryAccountString(Convert.ToInt32(CurrentAccount));

				GetTransferHistorySize(accountCondition);
				GetTransferHistory(accountCondition);
			}
			if (NewScreen.Name == "FindHistoryScreen")
			{
				CurrentHistoryIndex = 0;
				var accountCondition = GetHistoryAccountString(Convert.ToInt32(CurrentAccount));

				GetFindHistorySize(accountCondition);
				GetFindHistory(accountCondition);
			}
			if (NewScreen.Name == "AllHistoryScreen")
			{
				CurrentHistoryIndex = 0;
				var accountCondition = GetHistoryAccountString(Convert.ToInt32(CurrentAccount));

				GetAllHistorySize(accountCondition);
				GetAllHistory(accountCondition);
			}

			if (NewScreen.Name == "IncomeHistoryScreen")
			{
				CurrentHistoryIndex = 0;
				CurrentReportArticleFilter1 = GetIncomeArticleFilter1(IncomeReportCategoryID);
				var accountCondition = GetHistoryAccountString(Convert.ToInt32(CurrentAccount));

				GetIncomeHistorySize(accountCondition);
				GetIncomeHistory(accountCondition);
			}
			if (NewScreen.Name == "DepositeHistoryScreen")
			{
				CurrentHistoryIndex = 0;
				var accountCondition = GetHistoryAccountString(Convert.ToInt32(CurrentAccount));

				GetDepositeHistorySize(accountCondition);
				GetDepositeHistory(accountCondition);
			}
			if (NewScreen.Name == "DebtsHistoryScreen")
			{
				CurrentHistoryIndex = 0;
				var accountCondition = GetHistoryAccountString(Convert.ToInt32(CurrentAccount));

				GetDebtsHistorySize(accountCondition);
				GetDebtsHistory(accountCondition);
			}
			if (NewScreen.Name == "Report1ExpenseScreen")
			{
				CurrentReportIndex = 0;
				CurrentReportSum = 0;
				CurrentChartIndex = 0;
				// The category filter is rebuilt from ExpenseReportCategoryID before the size and
				// data queries run. The account condition comes from the report account set, not
				// from CurrentAccount.
				CurrentReportArticleFilter1 = GetExpenseArticleFilter1(ExpenseReportCategoryID);
				var accountCondition = GetReportAccountString();

				GetExpenseReport1Size(accountCondition);
				GetExpenseReport1(accountCondition);
				// Only the first-level reports build the report list and reset CurrentChartIndex;
				// the second-level reports stop after loading their data.
				MakeReportList();
			}
			if (NewScreen.Name == "Report1IncomeScreen")
			{
				CurrentReportIndex = 0;
				CurrentReportSum = 0;
				CurrentChartIndex = 0;
				CurrentReportArticleFilter1 = GetIncomeArticleFilter1(IncomeReportCategoryID);
				var accountCondition = GetReportAccountString();

				GetIncomeReport1Size(accountCondition);
				GetIncomeReport1(accountCondition);
				MakeReportList();
			}
			if (NewScreen.Name == "DataRestoreScreen")
			{
				CurrentHistoryIndex = 0;
				GetRestoreInfo();
			}
			if (NewScreen.Name == "Report2ExpenseScreen")
			{
				CurrentReportIndex = 0;
				CurrentReportSum = 0;
				CurrentReportArticleFilter2 = GetExpenseArticleFilter2(ExpenseReportCategoryID);
				var accountCondition = GetReportAccountString();

				GetExpenseReport2Size(accountCondition);
				GetExpenseReport2(accountCondition);
			}
			if (NewScreen.Name == "Report2IncomeScreen")
			{
				CurrentReportIndex = 0;
				CurrentReportSum = 0;
				CurrentReportArticleFilter2 = GetIncomeArticleFilter2(IncomeReportCategoryID);
				var accountCondition = GetReportAccountString();

				GetIncomeReport2Size(accountCondition);
				GetIncomeReport2(accountCondition);
			}
			if (NewScreen.Name == "IncomeArticleEditScreen" ||
				NewScreen.Name == "ExpenseArticleEditScreen" ||
				NewScreen.Name == "IncomeArticleAction1Screen" ||
				NewScreen.Name == "IncomeArticleAction2Screen" ||
				NewScreen.Name == "IncomeArticleAction3Screen" ||
				NewScreen.Name == "ExpenseArticleAction1Screen" ||
				NewScreen.Name == "ExpenseArticleAction2Screen" ||
				NewScreen.Name == "ExpenseArticleAction3Screen"
				)
			{
				// Only a MakeScreen button that carries an item captures it as the item being
				// edited, along with its current text and image. The new text and image start at
				// placeholder values until the user chooses them.
				if (btn.ActionType == ActionTypes.MakeScreen && btn.item != null)
				{
					CurrentItem = btn.item;
					CurrentItemText = btn.item.Text;
					CurrentItemImage = btn.item.Image;
					NewItemText = GetWord("_Not_defined");
					NewItemImage = "System/Category.png";
				}
			}

			if (NewScreen.Name == "NewIncomeArticleScreen" || NewScreen.Name == "NewExpenseArticleScreen")
			{
				if (btn.ActionType == ActionTypes.MakeScreen && btn.item != null)
				{
					NewItemText = GetWord("_Not_defined");
					NewItemImage = "System/Category.png";
				}
			}

			// Account screens also copy the item's Tag into CurrentCurrency and clear the new
			// image and currency, whereas article screens default to the category icon.
			if (NewScreen.Name == "AccountEditScreen" || NewScreen.Name == "NewAccountScreen")
			{
				if (btn.ActionType == ActionTypes.MakeScreen && btn.item != null)
				{
					CurrentItem = btn.item;
					CurrentItemText = btn.item.Text;
					CurrentItemImage = btn.item.Image;
					CurrentCurrency = btn.item.Tag;
					NewItemText = GetWord("_Not_defined");
					NewItemImage = "";
					NewCurrency = "";
				}
			}
			// A fresh entry is appended on every call, even when the screen is already on the
			// path; the repeat only loses its label.
			PathItem = new ScreenPathItem();
			PathItem.ScreenName = NewScreen.Name;
			PathItem.ButtonText = (!AlreadyInPath) ? btn.Text : "";
			PathItem.ButtonName = btn.Name;

			// Report, date-picker, second password and comment screens never show a button label
			// in the path, whatever button opened them.
			if (NewScreen.Name.IndexOf("Report1ExpenseScreen") == 0 || NewScreen.Name.IndexOf("Report2ExpenseScreen") == 0)
			{
				PathItem.ButtonText = "";
			}

			if (NewScreen.Name.IndexOf("Report1IncomeScreen") == 0 || NewScreen.Name.IndexOf("Report2IncomeScreen") == 0)
			{
				PathItem.ButtonText = "";
			}

			if (NewScreen.Name == "ExportDate1DaySelectScreen" || NewScreen.Name == "ExportDate2DaySelectScreen")
			{
				PathItem.ButtonText = "";
			}
			if (NewScreen.Name == "ExportDate1MonthSelectScreen" || NewScreen.Name == "ExportDate2MonthSelectScreen")
			{
				PathItem.ButtonText = "";
			}

			if (NewScreen.Name == "HistoryExpenseDate1YearSelectScreen" ||
				NewScreen.Name == "HistoryExpenseDate1MonthSelectScreen" ||
				NewScreen.Name == "HistoryExpenseDate1DaySelectScreen" ||
				NewScreen.Name == "HistoryExpenseDate2YearSelectScreen" ||
				NewScreen.Name == "HistoryExpenseDate2MonthSelectScreen" ||
				NewScreen.Name == "HistoryExpenseDate2DaySelectScreen" ||
				NewScreen.Name == "HistoryIncomeDate1YearSelectScreen" ||
				NewScreen.Name == "HistoryIncomeDate1MonthSelectScreen" ||
				NewScreen.Name == "HistoryIncomeDate1DaySelectScreen" ||
				NewScreen.Name == "HistoryIncomeDate2YearSelectScreen" ||
				NewScreen.Name == "HistoryIncomeDate2MonthSelectScreen" ||
				NewScreen.Name == "HistoryIncomeDate2DaySelectScreen" ||
				NewScreen.Name == "Report1IncomeDate1YearSelectScreen" ||
				NewScreen.Name == "Report1IncomeDate1MonthSelectScreen" ||
				NewScreen.Name == "Report1IncomeDate1DaySelectScreen" ||
				NewScreen.Name == "Report1IncomeDate2YearSelectScreen" ||
				NewScreen.Name == "Report1IncomeDate2MonthSelectScreen" ||
				NewScreen.Name == "Report1IncomeDate2DaySelectScreen" ||
				NewScreen.Name == "Report1ExpenseDate1YearSelectScreen" ||
				NewScreen.Name == "Report1ExpenseDate1MonthSelectScreen" ||
				NewScreen.Name == "Report1ExpenseDate1DaySelectScreen" ||
				NewScreen.Name == "Report1ExpenseDate2YearSelectScreen" ||
				NewScreen.Name == "Report1ExpenseDate2MonthSelectScreen" ||
				NewScreen.Name == "Report1ExpenseDate2DaySelectScreen")
			{
				PathItem.ButtonText = "";
			}

			if (NewScreen.Name == "SetPassword2Screen")
			{
				PathItem.ButtonText = "";
			}


			if (NewScreen.Name == "EnterDepositeCommentScreen" ||
				NewScreen.Name == "EnterDebtsCommentScreen" ||
				NewScreen.Name == "EnterIncomeCommentScreen" ||
				NewScreen.Name == "EnterExpenseCommentScreen" ||
				NewScreen.Name == "EnterTransfersCommentScreen" ||
				NewScreen.Name == "EnterNewDepositeCommentScreen" ||
				NewScreen.Name == "EnterNewDebtsCommentScreen" ||
				NewScreen.Name == "EnterNewIncomeCommentScreen" ||
				NewScreen.Name == "EnterNewExpenseCommentScreen" ||
				NewScreen.Name == "EnterNewTransferCommentScreen"
				)
			{
				PathItem.ButtonText = "";
			}
			ScreenPath.Add(PathItem);
		}

		/// <summary>
		/// Walks back from the end and removes entries until it reaches one for the target screen,
		/// which stays as the last entry. Example: path [A, B, C] with target B leaves [A, B]. A
		/// target that is not on the path empties it.
		/// </summary>
		private void DeleteScreenFromPath(ScreenClass OldScreen, ScreenClass NewScreen)
		{
			int i;
			// Returning to the main menu always resets the path to empty.
			if (NewScreen.Name == "MainMenuScreen")
			{
				ScreenPath.Clear();
				return;
			}

			i = ScreenPath.Count - 1;
			while (i > -1)
			{
				if (((ScreenPathItem)ScreenPath[i]).ScreenName == NewScreen.Name)
				{
					return;
				}
				ScreenPath.RemoveAt(i);
				i--;
			}
		}

		/// <summary>
		/// For "Account" the accounts root is returned without any search. For income and expense,
		/// a top-level article's parent is the root and a second-level article's parent is its
		/// top-level article. The result is null when the item is in neither level, the type is
		/// unknown, or a lookup throws. Deleted items are still found.
		/// </summary>
		private Item GetItemParent(Item item, string type)
		{
			int i, j;
			Item rootItem;
			Item childItem;
			try
			{
				if (type == "Account")
				{
					return AccountsRootItem;
				}

				if (type == "Income")
				{
					for (i = 0; i < IncomeRootArticles.Items.Count; i++)
					{
						rootItem = IncomeRootArticles.Items[i];
						if (rootItem == item)
						{
							return IncomeRootArticles;
						}

						for (j = 0; j < rootItem.Items.Count; j++)
						{
							childItem = rootItem.Items[j];
							if (childItem == item)
							{
								return rootItem;
							}
						}
					}
					return null;
				}

				if (type == "Expense")
				{
					for (i = 0; i < ExpenseRootArticles.Items.Count; i++)
					{
						rootItem = ExpenseRootArticles.Items[i];
						if (rootItem == item)
						{
							return ExpenseRootArticles;
						}

						for (j = 0; j < rootItem.Items.Count; j++)
						{
							childItem = rootItem.Items[j];
							if (childItem == item)
							{
								return rootItem;
							}
						}
					}
					return null;
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the item's position counting only non-deleted siblings, which can differ from
		/// its list index. Example: roots [A, B(deleted), C] give C position 1 but index 2. A
		/// deleted item, a child of a deleted root, or a missing item gives -1.
		/// </summary>
		private int GetItemPos(Item item, string type)
		{
			int i, j, k, subPos;
			Item RootItem;
			Item childItem;

			try
			{
				if (type == "Account")
				{
					j = 0;
					for (i = 0; i < AccountsRootItem.Items.Count; i++)
					{
						RootItem = AccountsRootItem.Items[i];
						if (RootItem.Deleted) continue;
						if (RootItem == item)
						{
							return j;
						}
						j++;
					}
					return -1;
				}

				if (type == "Income")
				{
					j = 0;
					for (i = 0; i < IncomeRootArticles.Items.Count; i++)
					{
						RootItem = IncomeRootArticles.Items[i];
						if (RootItem.Deleted) continue;
						if (RootItem == item)
						{
							return j;
						}
						j++;

						// Child positions restart at zero for each root, so the result alone does
						// not tell a root from a child.
						subPos = 0;
						for (k = 0; k < RootItem.Items.Count; k++)
						{
							childItem = RootItem.Items[k];
							if (childItem.Deleted) continue;
							if (childItem == item)
							{
								return subPos;
							}
							subPos++;
						}
					}
					return -1;
				}

				if (type == "Expense")
				{
					j = 0;
					for (i = 0; i < ExpenseRootArticles.Items.Count; i++)
					{
						RootItem = ExpenseRootArticles.Items[i];
						if (RootItem.Deleted) continue;
						if (RootItem == item)
						{
							return j;
						}
						j++;

						subPos = 0;
						for (k = 0; k < RootItem.Items.Count; k++)
						{
							childItem = RootItem.Items[k];
							if (childItem.Deleted) continue;
							if (childItem == item)
							{
								return subPos;
							}
							subPos++;
						}
					}
					return -1;
				}

				return -1;
			}
			catch
			{
				return -1;
			}
		}

		/// <summary>
		/// Returns the raw index in the parent's Items list, counting deleted entries; MoveItem
		/// needs this index to swap. For income and expense, a deleted item or any child of a
		/// deleted root gives -1. Accounts are matched whether or not they are deleted.
		/// </summary>
		private int GetItemIndex(Item item, string type)
		{
			int i, j;
			Item RootItem;
			Item childItem;

			try
			{
				if (type == "Account")
				{
					for (i = 0; i < AccountsRootItem.Items.Count; i++)
					{
						RootItem = AccountsRootItem.Items[i];
						if (RootItem == item)
						{
							return i;
						}
					}
					return -1;
				}

				if (type == "Income")
				{
					for (i = 0; i < IncomeRootArticles.Items.Count; i++)
					{
						RootItem = IncomeRootArticles.Items[i];
						if (RootItem.Deleted) continue;
						if (RootItem == item)
						{
							return i;
						}

						for (j = 0; j < RootItem.Items.Count; j++)
						{
							childItem = RootItem.Items[j];
							if (childItem.Deleted) continue;
							if (childItem == item)
							{
								return j;
							}
						}
					}
					return -1;
				}

				if (type == "Expense")
				{
					for (i = 0; i < ExpenseRootArticles.Items.Count; i++)
					{
						RootItem = ExpenseRootArticles.Items[i];
						if (RootItem.Deleted) continue;
						if (RootItem == item)
						{
							return i;
						}

						for (j = 0; j < RootItem.Items.Count; j++)
						{
							childItem = RootItem.Items[j];
							if (childItem.Deleted) continue;
							if (childItem == item)
							{
								return j;
							}
						}
					}
					return -1;
				}

				return -1;
			}
			catch
			{
				return -1;
			}
		}

		/// <summary>
		/// Returns the raw index of the first non-deleted sibling after item, skipping deleted
		/// entries in between. The result is -1 when item is not in the list or no live sibling
		/// follows. Example: [X, item, D(deleted), Y] gives 3.
		/// </summary>
		private int GetNextItemIndex(Item ParentItem, Item item)
		{
			bool FindItem = false;
			Item childItem;
			for (int i = 0; i < ParentItem.Items.Count; i++)
			{
				childItem = ParentItem.Items[i];
				if (childItem == item)
				{
					FindItem = true;
					continue;
				}

				if (!childItem.Deleted)
				{
					if (FindItem)
					{
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the raw index of the last non-deleted sibling before item, or -1 if item is not
		/// in the list.
		/// </summary>
		private int GetPrevItemIndex(Item ParentItem, Item item)
		{
			bool FindItem = false;
			// foundIndex starts at 0, so for an item at index 0 the result equals its own index,
			// which MoveItem treats as no move.
			int i, foundIndex = 0;

			for (i = 0; i < ParentItem.Items.Count; i++)
			{
				Item childItem = ParentItem.Items[i];
				if (childItem == item)
				{
					FindItem = true;
				}

				// If item itself is deleted, the loop goes on and returns the previous live index
				// at the next live entry, or -1 if no live entry follows.
				if (childItem.Deleted) continue;

				if (!FindItem)
				{
					foundIndex = i;
					continue;
				}
				else
				{
					return foundIndex;
				}
			}
			return -1;

		}

		/// <summary>
		/// Swaps item with its nearest live neighbour in the parent's list: d of 1 moves it down,
		/// -1 moves it up, and any other value does nothing. Deleted entries keep their slots.
		/// Example: [A, D(deleted), B] with B moved up gives itemIndex 2, neighbour 0, and the list
		/// [B, D, A].
		/// </summary>
		private void MoveItem(Item item, string type, int d)
		{
			Item ParentItem = GetItemParent(item, type);
			if (ParentItem != null)
			{
				var itemIndex = GetItemIndex(item, type);
				if (d == 1)
				{
					var neighbourIndex = GetNextItemIndex(ParentItem, item);
					// The swap is skipped when there is no live neighbour or when the neighbour
					// index equals the item's own index.
					if ((itemIndex != neighbourIndex) && (neighbourIndex != -1))
					{
						var neighbour = ParentItem.Items[neighbourIndex];
						ParentItem.Items[neighbourIndex] = item;
						ParentItem.Items[itemIndex] = neighbour;
					}
				}
				if (d == -1)
				{
					var neighbourIndex = GetPrevItemIndex(ParentItem, item);
					if ((itemIndex != neighbourIndex) && (neighbourIndex != -1))
					{
						var neighbour = ParentItem.Items[neighbourIndex];
						ParentItem.Items[neighbourIndex] = item;
						ParentItem.Items[itemIndex] = neighbour;
					}
				}
			}
		}
	}
}
