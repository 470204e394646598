using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;


namespace MobileEconomist
{
    internal partial class MainForm : Form
    {
        /// <summary>
        /// Handles one tap at point e on the active screen. IsShortTap is false for a held press,
        /// and selects the alternate branches below: with it false, several back actions return to
        /// MainMenuScreen, "=" on the calculator applies the result, and Cancel on the root screens
        /// minimizes. With it true,
        /// those same actions use the screen path, chain into a default button, or close the form.
        /// When the tap hits no button, the balance strip below the screen may cycle accounts.
        /// </summary>
        private void OnScreenClick(Point e, bool IsShortTap)
        {
            // Every tap first stops chart auto-rotation. The only place in this method that turns
            // ChartRotateTimer back on is the Pie and Hystogramm step branch under UpDown, and it
            // does so only for a held press.
            ChartRotateTimer.Enabled = false;
            // With no active screen there is nothing to hit-test, so the tap is dropped before any
            // state changes.
            if (ActiveScreen == null)
                return;
            // GetButtonAt maps the tap point to a button on the active screen. A null result skips
            // the whole button block and falls through to the balance-strip check at the end of
            // the method.
            ScreenButton Button = ActiveScreen.GetButtonAt(e.X, e.Y);
            if (Button != null)
            {
                // A disabled button swallows the tap completely: no state change, no redraw and no
                // navigation.
                if (Button.Enabled == false)
                    return;
                // A locked button never runs its action. Instead it opens a warning MiscScreen
                // whose text is two language-table words joined by a backslash, passed to
                // MakeMiscScreen as one string.
                if (Button.Locked == true)
                {
                    MakeMiscScreen(MiscScreenType.mstWarning, GetWord("_TrialString1") + @"\" + GetWord("_TrialString2"));
                    return;
                }
                // For the restore-point table, the tapped row decides CurrentRestorePoint. It is
                // cleared first, so a tap between rows or on a row past the end of RestorePoints
                // leaves it null. The MakeScreen guard for DataRestorePointEditScreen then returns
                // without opening the editor.
                if (Button.Name == "DataRestoreTable")
                {
                    CurrentRestorePoint = null;
                    int Index = -1;
                    // The table is split into five equal rows that start 38 pixels down in screen
                    // Y, not relative to BoundsRect.Top. Row height uses integer division.
                    // Example: a 200-pixel-high table gives 40-pixel rows, so Y = 100 lands in row
                    // 1 (between 78 and 118). Both comparisons are strict, so a tap exactly on a
                    // border such as Y = 78 matches no row and Index stays -1.
                    for (int j = 0; j < 5; j++)
                    {
                        if ((e.Y > (38 + j * (Button.BoundsRect.Height / 5))) &&
                            (e.Y < (38 + (j + 1) * (Button.BoundsRect.Height / 5))))
                        {
                            Index = j;
                            break;
                        }
                    }
                    // Index, a visible row from 0 to 4, is used directly as the RestorePoints
                    // position, with no CurrentRestorePointIndex offset added. A row index at or
                    // past RestorePoints.Count leaves CurrentRestorePoint null.
                    if ((Index > -1) && (Index < RestorePoints.Count))
                        CurrentRestorePoint = (RestorePoint)RestorePoints[Index];
                }
                // Tapping a history table records which list the user came from.
                // HistoryReturnScreen is later copied into buttons whose NextScreen is the
                // placeholder "HistoryReturnScreen". The delete, close and edit cases also use it
                // to pick which history query to rerun.
                switch (Button.Name)
                {
                    case "IncomeHistoryTable":
                        HistoryReturnScreen = "IncomeHistoryScreen";
                        break;
                    case "ExpenseHistoryTable":
                        HistoryReturnScreen = "ExpenseHistoryScreen";
                        break;
                    case "DepositeHistoryTable":
                        HistoryReturnScreen = "DepositeHistoryScreen";
                        break;
                    case "DebtsHistoryTable":
                        HistoryReturnScreen = "DebtsHistoryScreen";
                        break;
                    case "TransfersHistoryTable":
                        HistoryReturnScreen = "TransfersHistoryScreen";
                        break;
                    case "AllHistoryTable":
                        HistoryReturnScreen = "AllHistoryScreen";
                        break;
                    case "FindHistoryTable":
                        HistoryReturnScreen = "FindHistoryScreen";
                        break;
                }
                // The three report entry screens are not opened while the Accounts selection is
                // empty. The tap returns silently, after HistoryReturnScreen was already updated
                // above.
                if (
                    (Button.NextScreen == "ReportSumaryScreen") ||
                    (Button.NextScreen == "ReportExpenseSelectScreen") ||
                    (Button.NextScreen == "ReportIncomeSelectScreen")
                    )
                {
                    if (Accounts.Count == 0)
                        return;
                }
                // The placeholder is resolved by overwriting NextScreen on the ScreenButton
                // itself. The object keeps the real screen name afterwards, and later taps on it
                // skip this test.
                if (Button.NextScreen == "HistoryReturnScreen")
                {
                    Button.NextScreen = HistoryReturnScreen;
                }
                // For the seven history tables, the tapped row is loaded into the
                // CurrentTransaction* fields. The MakeScreen guards, the edit screens and the
                // Edit*, Delete and CloseTransaction cases read these fields later.
                if (
                    (Button.Name == "IncomeHistoryTable") ||
                    (Button.Name == "ExpenseHistoryTable") ||
                    (Button.Name == "DepositeHistoryTable") ||
                    (Button.Name == "DebtsHistoryTable") ||
                    (Button.Name == "AllHistoryTable") ||
                    (Button.Name == "TransfersHistoryTable") ||
                    (Button.Name == "FindHistoryTable")
                )
                {
                    // CurrentTransactionID is reset to 0 before the row lookup. MakeScreen treats
                    // 0 as "no row selected", so a tap between rows or on a blank row stops the
                    // edit screens from opening.
                    CurrentTransactionID = 0;
                    int Index = -1;

                    // This uses the same five-row geometry as the restore table: rows start 38
                    // pixels from the screen top, each BoundsRect.Height / 5 high, with strict
                    // borders. Index addresses HistoryTable.Rows directly, so the table holds only
                    // the rows on display.
                    for (int j = 0; j < 5; j++)
                    {
                        if ((e.Y > (38 + j * (Button.BoundsRect.Height / 5))) &&
                            (e.Y < (38 + (j + 1) * (Button.BoundsRect.Height / 5))))
                        {
                            Index = j;
                            break;
                        }
                    }
                    // Rows at or past HistoryTable.Rows.Count, such as blank lines under a short
                    // list, leave CurrentTransactionID at 0 and select nothing.
                    if ((Index > -1) && (Index < HistoryTable.Rows.Count))
                    {
                        // A row with TR_TYPE "10" whose VALUE does not start with "-" is not
                        // selectable, and the method returns with CurrentTransactionID still 0. An
                        // exception while reading these columns is swallowed and the row is loaded
                        // as usual. For example, an empty VALUE makes Substring throw.
                        try
                        {
                            if (
                                (HistoryTable.Rows[Index]["TR_TYPE"].ToString() == "10") &&
                                (HistoryTable.Rows[Index]["VALUE"].ToString().Substring(0, 1) != "-")
                               )
                                return;
                        }
                        catch
                        {

                        }
                        // ID is converted outside any try block, so a DBNull or non-numeric ID
                        // raises out of this method before the other fields are filled.
                        CurrentTransactionID = System.Convert.ToInt32(HistoryTable.Rows[Index]["ID"]);
                        CurrentTransactionArticleName = HistoryTable.Rows[Index]["ARTICLE_NAME"].ToString();
                        CurrentTransactionArticle = HistoryTable.Rows[Index]["ARTICLE"].ToString();
                        CurrentTransactionAccount = HistoryTable.Rows[Index]["ACCOUNT"].ToString();
                        CurrentTransactionDT = HistoryTable.Rows[Index]["DT"].ToString();
                        // CurrentTransactionValue holds only the magnitude: every "-" is removed,
                        // so "-125.50" becomes "125.50". The edit cases put a leading "-" back for
                        // expense and deposit edits and for debts whose ARTICLE is "2".
                        CurrentTransactionValue = HistoryTable.Rows[Index]["VALUE"].ToString().Replace("-", "");
                        CurrentTransactionComment = HistoryTable.Rows[Index]["COMMENT"].ToString();
                        // RATE is read in its own try block. If the read throws,
                        // CurrentTransactionRate keeps the value from an earlier selection instead
                        // of failing the whole tap.
                        try
                        {
                            CurrentTransactionRate = HistoryTable.Rows[Index]["RATE"].ToString();
                        }
                        catch
                        {

                        }
                        // The combined and search lists mix several kinds of rows, so the editor
                        // is chosen per row. It is written into this button's NextScreen, which
                        // the MakeScreen case opens.
                        if (
                            (Button.Name == "AllHistoryTable") ||
                            (Button.Name == "FindHistoryTable")
                        )
                        {
                            // Rows with STATE "-1" are routed by TR_TYPE: "10" goes to the
                            // transfer editor, and "0" goes to the expense or income editor
                            // depending on whether VALUE starts with "-". Other STATE values are
                            // routed by ARTICLE: "1" goes to the deposit editor, and "2" or "3" to
                            // the debt editor. A row that fits none of these keeps the NextScreen
                            // the button already had.
                            if (HistoryTable.Rows[Index]["STATE"].ToString() == "-1")
                            {
                                if (HistoryTable.Rows[Index]["TR_TYPE"].ToString() == "10")
                                {
                                    Button.NextScreen = "TransfersHistoryEditScreen";
                                }
                                if (HistoryTable.Rows[Index]["TR_TYPE"].ToString() == "0")
                                {
                                    if (HistoryTable.Rows[Index]["VALUE"].ToString().Substring(0, 1) == "-")
                                    {
                                        Button.NextScreen = "ExpenseHistoryEditScreen";
                                    }
                                    else
                                    {
                                        Button.NextScreen = "IncomeHistoryEditScreen";
                                    }
                                }
                            }
                            else
                            {
                                if (HistoryTable.Rows[Index]["ARTICLE"].ToString() == "1")
                                {
                                    Button.NextScreen = "DepositeHistoryEditScreen";
                                }
                                if ((HistoryTable.Rows[Index]["ARTICLE"].ToString() == "2") || (HistoryTable.Rows[Index]["ARTICLE"].ToString() == "3"))
                                {
                                    Button.NextScreen = "DebtsHistoryEditScreen";
                                }
                            }
                        }
                    }
                }
                // The switch dispatches on the action the screen definition gave the button. Some
                // cases navigate, some redraw in place with InvalidateScreen, and Backup, Restore
                // and ExportToXML only hand work to LongOperationTimer.
                switch (Button.ActionType)
                {
                    case ActionTypes.EnterExpenseValue:
                        {
                            // The value typed on this entry screen is kept in CurrentSerial. The
                            // EnterExpense case later copies it into Serial for checking.
                            CurrentSerial = ActiveScreen.ScreenValue;
                            string ScreenName = "";
                            // With IsShortTap false, or with fewer than two path entries, this goes
                            // to MainMenuScreen. Otherwise it goes to the screen just below the
                            // current one on the path.
                            if ((ScreenPath.Count - 2 < 0) || (IsShortTap == false))
                                ScreenName = "MainMenuScreen";
                            else
                                ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 2]).ScreenName;
                            // A null result from LoadScreen leaves the current screen and
                            // ScreenPath untouched. This block fills NextScreen and NextBitmap
                            // before calling OpenScreen, which itself takes only a number, and
                            // many cases below repeat it.
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                // DeleteScreenFromPath receives both the screen being left and the
                                // screen being opened. Backward moves in this method use that
                                // pairing instead of AddScreenToPath.
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.EnterExpense:
                        {
                            // Serial is set from CurrentSerial before CheckSerial runs. Only a
                            // passing check calls SaveOptions. After a failed check, Serial still
                            // holds the rejected value in memory but is not saved.
                            Serial = CurrentSerial;
                            if (CheckSerial())
                            {
                                SaveOptions();
                                MakeMiscScreen(MiscScreenType.mstInfo, GetWord("_RegisterString1") + @"\" + GetWord("_RegisterString2"));
                            }
                            else
                            {
                                MakeMiscScreen(MiscScreenType.mstError, GetWord("_RegisterString3"));
                            }
                        }
                        break;
                    case ActionTypes.EnterPassword1Value:
                        {
                            // The first PIN entry must be exactly four characters. Any other
                            // length ignores the tap without a message.
                            if (ActiveScreen.ScreenValue.Length != 4)
                                return;
                            // Password1Value holds the first entry until the confirmation screen
                            // compares against it in EnterPassword2Value.
                            Password1Value = ActiveScreen.ScreenValue;
                            // The confirmation screen is pushed on top of ScreenPath.
                            // EnterPassword2Value then counts three entries back from it to leave
                            // both PIN screens at once.
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                AddScreenToPath(Scr, Button);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.EnterPassword2Value:
                        {
                            // The second entry must equal the first exactly. On a mismatch the
                            // error screen opens and Password1Value is kept, so the user can retry
                            // the confirmation.
                            if (Password1Value != ActiveScreen.ScreenValue)
                            {
                                MakeMiscScreen(MiscScreenType.mstError, GetWord("_EnterPIN2"));
                                return;
                            }
                            string ScreenName = "";
                            // With the confirmation screen at Count - 1 and the first PIN screen
                            // at Count - 2, Count - 3 is the screen the PIN setup started from. A
                            // path shorter than three entries shows the same error instead.
                            if ((ScreenPath.Count - 3 >= 0))
                                ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            else
                            {
                                MakeMiscScreen(MiscScreenType.mstError, GetWord("_EnterPIN2"));
                                return;
                            }
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                // The PIN is applied only after the target screen has loaded. If
                                // LoadScreen returns null, neither Password nor SetPassword is
                                // touched.
                                Password = MakePassword(Password1Value);
                                SetPassword(Password1Value);
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;

                    case ActionTypes.DeleteCategory:
                        {
                            // CurrentItem is the category being edited. Nothing happens when it is
                            // null.
                            if (CurrentItem != null)
                            {
                                // PathDelta is how many entries back to return: 2 means the
                                // previous screen on ScreenPath. Each *ArticleAction entry
                                // directly under the current screen adds one, so the return skips
                                // the nested action screens as well.
                                int PathDelta = 2;
                                bool DeleteResult = false;

                                if (ActiveScreen.Name == "AccountEditScreen")
                                {
                                    // An account is deleted through DeleteCategory with kind
                                    // "Account". Only when it succeeds is MakeEmpty called with
                                    // the account ID and "0".
                                    DeleteResult = DeleteCategory(CurrentItem, "Account");
                                    if (DeleteResult == true)
                                    {
                                        MakeEmpty(CurrentItem.ID.ToString(), "0");
                                    }
                                    PathDelta = 2;
                                }
                                if (
                                    (ActiveScreen.Name == "IncomeArticleAction3Screen") ||
                                    (ActiveScreen.Name == "IncomeArticleEditScreen")
                                    )
                                {
                                    DeleteResult = DeleteCategory(CurrentItem, "Income");
                                    // Example: a path of MainMenuScreen, IncomeArticleAction1,
                                    // IncomeArticleAction2, IncomeArticleEditScreen has Count 4.
                                    // The loop counts indexes 2 and 1 and stops at MainMenuScreen,
                                    // so PathDelta becomes 4 and the return target is
                                    // ScreenPath[0].
                                    for (int i = ScreenPath.Count - 2; i > -1; i--)
                                    {
                                        ScreenPathItem SPI = (ScreenPathItem)ScreenPath[i];
                                        if (SPI.ScreenName.StartsWith("IncomeArticleAction"))
                                            PathDelta++;
                                        else
                                            break;
                                    }
                                }
                                if (
                                    (ActiveScreen.Name == "ExpenseArticleAction3Screen") ||
                                    (ActiveScreen.Name == "ExpenseArticleEditScreen")
                                    )
                                {
                                    // This is the expense counterpart of the income branch above,
                                    // with the same PathDelta count over entries that start with
                                    // "ExpenseArticleAction".
                                    DeleteResult = DeleteCategory(CurrentItem, "Expense");
                                    for (int i = ScreenPath.Count - 2; i > -1; i--)
                                    {
                                        ScreenPathItem SPI = (ScreenPathItem)ScreenPath[i];
                                        if (SPI.ScreenName.StartsWith("ExpenseArticleAction"))
                                            PathDelta++;
                                        else
                                            break;
                                    }
                                }

                                // When DeleteCategory reports failure, nothing is saved or
                                // navigated, and the user stays on the editor.
                                if (DeleteResult == true)
                                {
                                    string ScreenName = "";
                                    // If PathDelta is larger than the path, the return falls back
                                    // to MainMenuScreen.
                                    if ((ScreenPath.Count - PathDelta >= 0))
                                        ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - PathDelta]).ScreenName;
                                    else
                                        ScreenName = "MainMenuScreen";
                                    // The save that matches the active editor runs before
                                    // navigating. A failed save shows an error screen and returns,
                                    // so the editor screen stays open and LoadArticlesTable is not
                                    // called.
                                    if ((ActiveScreen.Name == "AccountEditScreen") || (ActiveScreen.Name == "NewAccountScreen"))
                                    {
                                        if (!SaveAccounts())
                                        {
                                            MakeMiscScreen(MiscScreenType.mstError, "Accounts save error!");
                                            return;
                                        }
                                    }
                                    if ((ActiveScreen.Name == "ExpenseArticleEditScreen") || (ActiveScreen.Name == "NewExpenseArticleScreen") || (ActiveScreen.Name == "ExpenseArticleAction3Screen"))
                                    {
                                        if (!SaveExpenseArticles())
                                        {
                                            MakeMiscScreen(MiscScreenType.mstError, "Expense articles save error!");
                                            return;
                                        }
                                    }
                                    if ((ActiveScreen.Name == "IncomeArticleEditScreen") || (ActiveScreen.Name == "NewIncomeArticleScreen") || (ActiveScreen.Name == "IncomeArticleAction3Screen"))
                                    {
                                        if (!SaveIncomeArticles())
                                        {
                                            MakeMiscScreen(MiscScreenType.mstError, "Income articles save error!");
                                            return;
                                        }
                                    }

                                    // The new screen opens first and LoadArticlesTable runs
                                    // afterwards, whether or not LoadScreen returned a screen.
                                    ScreenClass Scr = LoadScreen(ScreenName);
                                    if (Scr != null)
                                    {
                                        DeleteScreenFromPath(ActiveScreen, Scr);
                                        NextScreen = Scr;
                                        NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                                    }
                                    LoadArticlesTable();
                                }
                            }
                        }
                        break;
                    case ActionTypes.MakeCategory:
                        {
                            // In this case CurrentItem is the parent category that receives the
                            // new item. Nothing happens when it is null.
                            if (CurrentItem != null)
                            {
                                // The return depth is counted as in DeleteCategory.
                                // NewAccountScreen keeps the default of one step back.
                                int PathDelta = 2;

                                if (ActiveScreen.Name == "NewAccountScreen")
                                {
                                    PathDelta = 2;
                                }
                                if (ActiveScreen.Name == "NewExpenseArticleScreen")
                                {
                                    // Example: a path of MainMenuScreen, ExpenseArticleAction1,
                                    // NewExpenseArticleScreen has Count 3. Index 1 matches and
                                    // index 0 stops the loop, so PathDelta is 3 and the return
                                    // target is ScreenPath[0].
                                    for (int i = ScreenPath.Count - 2; i > -1; i--)
                                    {
                                        ScreenPathItem SPI = (ScreenPathItem)ScreenPath[i];
                                        if (SPI.ScreenName.StartsWith("ExpenseArticleAction"))
                                            PathDelta++;
                                        else
                                            break;
                                    }
                                }
                                if (ActiveScreen.Name == "NewIncomeArticleScreen")
                                {
                                    for (int i = ScreenPath.Count - 2; i > -1; i--)
                                    {
                                        ScreenPathItem SPI = (ScreenPathItem)ScreenPath[i];
                                        if (SPI.ScreenName.StartsWith("IncomeArticleAction"))
                                            PathDelta++;
                                        else
                                            break;
                                    }
                                }

                                // An item is created only when both a name and an image were
                                // chosen: NewItemText must differ from the "_Not_defined" word and
                                // NewItemImage must be non-empty. Otherwise the tap does nothing
                                // and the user stays on the form.
                                if ((NewItemText != GetWord("_Not_defined")) && (NewItemImage != ""))
                                {
                                    Item NewItem = new Item();
                                    NewItem.Text = NewItemText;
                                    NewItem.Image = NewItemImage;
                                    if (ActiveScreen.Name == "NewAccountScreen")
                                    {
                                        // An account stores its currency in Tag and takes the ID
                                        // MaxAccountID + 1. MaxAccountID is read here, not
                                        // changed.
                                        NewItem.Tag = NewCurrency;
                                        NewItem.ID = MaxAccountID + 1;
                                    }
                                    else
                                    {
                                        // A category takes the parent's MaxID + 1, and the
                                        // parent's counter is advanced to match. Example: with
                                        // MaxID 7 the new item gets ID 8 and MaxID becomes 8.
                                        NewItem.ID = CurrentItem.MaxID + 1;
                                        CurrentItem.MaxID++;
                                    }
                                    CurrentItem.Items.Add(NewItem);
                                    if (ActiveScreen.Name == "NewAccountScreen")
                                    {
                                        // A new account also gets an AddTransaction call with its
                                        // new ID, article "0", value "0", an empty comment and
                                        // false.
                                        AddTransaction(NewItem.ID.ToString(), "0", "0", "", false);
                                    }
                                    string ScreenName = "";
                                    // The return target is computed the same way as in
                                    // DeleteCategory, falling back to MainMenuScreen when
                                    // PathDelta exceeds the path.
                                    if ((ScreenPath.Count - PathDelta >= 0))
                                        ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - PathDelta]).ScreenName;
                                    else
                                        ScreenName = "MainMenuScreen";
                                    
                                    // The matching tree is saved before navigating. A failed save
                                    // shows an error and leaves the new item in memory but keeps
                                    // the form open.
                                    if ((ActiveScreen.Name == "AccountEditScreen") || (ActiveScreen.Name == "NewAccountScreen"))
                                    {
                                        if (!SaveAccounts())
                                        {
                                            MakeMiscScreen(MiscScreenType.mstError, "Accounts save error!");
                                            return;
                                        }
                                    }
                                    if ((ActiveScreen.Name == "ExpenseArticleEditScreen") || (ActiveScreen.Name == "NewExpenseArticleScreen"))
                                    {
                                        if (!SaveExpenseArticles())
                                        {
                                            MakeMiscScreen(MiscScreenType.mstError, "Expense articles save error!");
                                            return;
                                        }
                                    }
                                    if ((ActiveScreen.Name == "IncomeArticleEditScreen") || (ActiveScreen.Name == "NewIncomeArticleScreen"))
                                    {
                                        if (!SaveIncomeArticles())
                                        {
                                            MakeMiscScreen(MiscScreenType.mstError, "Income articles save error!");
                                            return;
                                        }
                                    }
                                    ScreenClass Scr = LoadScreen(ScreenName);
                                    if (Scr != null)
                                    {
                                        DeleteScreenFromPath(ActiveScreen, Scr);
                                        NextScreen = Scr;
                                        NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                                    }
                                    LoadArticlesTable();
                                }
                            }
                        }
                        break;
                    case ActionTypes.UpdateCategory:
                        {
                            // The return depth is counted as in DeleteCategory and MakeCategory,
                            // before the null check on CurrentItem.
                            int PathDelta = 2;
                            if (ActiveScreen.Name == "AccountEditScreen")
                            {
                                PathDelta = 2;
                            }
                            if (ActiveScreen.Name == "ExpenseArticleEditScreen")
                            {
                                for (int i = ScreenPath.Count - 2; i > -1; i--)
                                {
                                    ScreenPathItem SPI = (ScreenPathItem)ScreenPath[i];
                                    if (SPI.ScreenName.StartsWith("ExpenseArticleAction"))
                                        PathDelta++;
                                    else
                                        break;
                                }
                            }
                            if (ActiveScreen.Name == "IncomeArticleEditScreen")
                            {
                                for (int i = ScreenPath.Count - 2; i > -1; i--)
                                {
                                    ScreenPathItem SPI = (ScreenPathItem)ScreenPath[i];
                                    if (SPI.ScreenName.StartsWith("IncomeArticleAction"))
                                        PathDelta++;
                                    else
                                        break;
                                }
                            }

                            if (CurrentItem != null)
                            {
                                // The pickers store edits in CurrentItemText, CurrentItemImage and
                                // CurrentCurrency, and only this action copies them onto
                                // CurrentItem. Backing out through PreviousScreen leaves
                                // CurrentItem as it was.
                                CurrentItem.Text = CurrentItemText;
                                CurrentItem.Image = CurrentItemImage;
                                if (ActiveScreen.Name == "AccountEditScreen")
                                {
                                    // Only accounts carry a currency, which is kept in Tag.
                                    CurrentItem.Tag = CurrentCurrency;
                                }

                                string ScreenName = "";
                                if ((ScreenPath.Count - PathDelta >= 0))
                                    ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - PathDelta]).ScreenName;
                                else
                                    ScreenName = "MainMenuScreen";

                                // The editor's tree is saved before leaving. On failure the edits
                                // are already on CurrentItem in memory, but the editor stays open.
                                if ((ActiveScreen.Name == "AccountEditScreen") || (ActiveScreen.Name == "NewAccountScreen"))
                                {
                                    if (!SaveAccounts())
                                    {
                                        MakeMiscScreen(MiscScreenType.mstError, "Accounts save error!");
                                        return;
                                    }
                                }
                                if ((ActiveScreen.Name == "ExpenseArticleEditScreen") || (ActiveScreen.Name == "NewExpenseArticleScreen"))
                                {
                                    if (!SaveExpenseArticles())
                                    {
                                        MakeMiscScreen(MiscScreenType.mstError, "Expense articles save error!");
                                        return;
                                    }
                                }
                                if ((ActiveScreen.Name == "IncomeArticleEditScreen") || (ActiveScreen.Name == "NewIncomeArticleScreen"))
                                {
                                    if (!SaveIncomeArticles())
                                    {
                                        MakeMiscScreen(MiscScreenType.mstError, "Income articles save error!");
                                        return;
                                    }
                                }
                                ScreenClass Scr = LoadScreen(ScreenName);
                                if (Scr != null)
                                {
                                    DeleteScreenFromPath(ActiveScreen, Scr);
                                    NextScreen = Scr;
                                    NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                                }
                                // LoadArticlesTable runs after navigation so later screens see the
                                // renamed item.
                                LoadArticlesTable();
                            }
                        }
                        break;
                    case ActionTypes.SetCurrency:
                        {
                            string ImageFile = "user\\" + Button.Text + ".png";
                            if (File.Exists(ExePath + @"Images\" + ImageFile) == false)
                                ImageFile = "user\\Account.png";
                            // Which fields get the choice depends on the editor this picker
                            // returns to: NewAccountScreen fills the New* fields and
                            // AccountEditScreen the Current* fields. Choosing a currency also
                            // replaces any image picked earlier.
                            if (Button.NextScreen == "NewAccountScreen")
                            {
                                NewCurrency = Button.Text;
                                NewItemImage = ImageFile;
                            }
                            if (Button.NextScreen == "AccountEditScreen")
                            {
                                CurrentCurrency = Button.Text;
                                CurrentItemImage = ImageFile;
                            }

                            string ScreenName = "";
                            // The loop walks ScreenPath from the top down to the nearest entry
                            // whose name does not start with "CurrencyScreen", skipping however
                            // many currency pages were opened. The top entry is tested too, so if
                            // it is not a currency page it becomes the target.
                            for (int i = ScreenPath.Count - 1; i > -1; i--)
                            {
                                ScreenPathItem SPI = (ScreenPathItem)ScreenPath[i];
                                if (!SPI.ScreenName.StartsWith("CurrencyScreen"))
                                {
                                    ScreenName = SPI.ScreenName;
                                    break;
                                }
                            }

                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.SetCategoryText:
                        {
                            // Typed text goes to NewItemText or CurrentItemText according to the
                            // editor named in Button.NextScreen, mirroring SetCurrency.
                            if ((Button.NextScreen == "NewIncomeArticleScreen") ||
                                (Button.NextScreen == "NewExpenseArticleScreen") ||
                                (Button.NextScreen == "NewAccountScreen")
                                )
                            {
                                // The text is stored before the held-press check below, so a held
                                // press keeps it even though it then returns to MainMenuScreen
                                // instead of the editor.
                                NewItemText = ActiveScreen.ScreenValue;
                            }
                            if ((Button.NextScreen == "IncomeArticleEditScreen") ||
                                (Button.NextScreen == "ExpenseArticleEditScreen") ||
                                (Button.NextScreen == "AccountEditScreen")
                                )
                            {
                                CurrentItemText = ActiveScreen.ScreenValue;
                            }
                            string ScreenName = "";
                            // This uses the same IsShortTap rule as EnterExpenseValue: false goes
                            // to MainMenuScreen, true goes one step back on the path.
                            if ((ScreenPath.Count - 2 < 0) || (IsShortTap == false))
                                ScreenName = "MainMenuScreen";
                            else
                                ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 2]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.FindInHistory:
                        {
                            // FindString keeps the search text. PreviousScreen puts it back into
                            // EnterFindStirngScreen when the user steps back to that screen.
                            FindString = ActiveScreen.ScreenValue;
                            // FindHistoryScreen is pushed on top of the input screen rather than
                            // replacing it, so a step back returns to the search text.
                            ScreenClass Scr = LoadScreen("FindHistoryScreen");
                            if (Scr != null)
                            {
                                AddScreenToPath(Scr, Button);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.SetCategoryImage:
                        {
                            if ((Button.NextScreen == "NewIncomeArticleScreen") ||
                                (Button.NextScreen == "NewExpenseArticleScreen") ||
                                (Button.NextScreen == "NewAccountScreen")
                                )
                            {
                                // Stores the image path with the leading "Images\" removed. The
                                // SetCurrency branch likewise stores paths relative to that
                                // folder.
                                NewItemImage = Button.Image.Replace("Images\\", "");
                            }
                            if ((Button.NextScreen == "IncomeArticleEditScreen") ||
                                (Button.NextScreen == "ExpenseArticleEditScreen") ||
                                (Button.NextScreen == "AccountEditScreen")
                                )
                            {
                                CurrentItemImage = Button.Image.Replace("Images\\", "");
                            }

                            string ScreenName = "";
                            // As with the currency pages, the return target is the nearest path
                            // entry, from the top, whose name does not start with "ImagesScreen".
                            for (int i = ScreenPath.Count - 1; i > -1; i--)
                            {
                                ScreenPathItem SPI = (ScreenPathItem)ScreenPath[i];
                                if (!SPI.ScreenName.StartsWith("ImagesScreen"))
                                {
                                    ScreenName = SPI.ScreenName;
                                    break;
                                }
                            }

                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ShiftState:
                        {
                            // Shift is toggled and the active screen's bitmap is rebuilt in place
                            // with GetScreen and MakeContentScreen. No screen change or path
                            // change happens.
                            ShiftState = !ShiftState;
                            ActiveBitmap = ActiveScreen.GetScreen(); MakeContentScreen(ActiveBitmap, ActiveScreen);
                            InvalidateScreen();
                        }
                        break;
                    case ActionTypes.ChangeLanguage:
                        {
                            // The language code is taken from the button's Name.
                            string ScreenName = "MainMenuScreen";
                            // ScreenPath is cleared before reloading, and MainMenuScreen is not
                            // added to it here.
                            ScreenPath.Clear();
                            Language = Button.Name;
                            // The language table, user data and articles are reloaded before
                            // MainMenuScreen is built, so the menu is drawn from the new tables.
                            LoadLanguageTable();
                            LoadUserData();
                            LoadArticlesTable();
                            NeedBotomPanelUpdate = true;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            // SaveOptions runs whether or not MainMenuScreen loads. The new
                            // language is stored either way.
                            SaveOptions();
                            if (Scr != null)
                            {
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(1);
                            }
                        }
                        break;
                    case ActionTypes.PreviousScreen:
                        {
                            string ScreenName = "";
                            // With IsShortTap false, or with a path shorter than two entries, this
                            // goes to MainMenuScreen. Otherwise it goes to the previous screen on
                            // the path.
                            if ((ScreenPath.Count - 2 < 0) || (IsShortTap == false))
                                ScreenName = "MainMenuScreen";
                            else
                                ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 2]).ScreenName;
                            // Stepping back to TransferScreen resets CurrentAccountActionType to
                            // MakeScreen and CurrentNextScreen to OperationsScreen. The
                            // TransferAccount case sets the same values for that screen.
                            if (ScreenName == "TransferScreen")
                            {
                                CurrentAccountActionType = ActionTypes.MakeScreen;
                                CurrentNextScreen = "OperationsScreen";
                            }
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                // Stepping back to the search input refills it with the last
                                // FindString.
                                if (Scr.Name == "EnterFindStirngScreen")
                                {
                                    Scr.ScreenValue = FindString;
                                }
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.PreviousScreen2:
                        {
                            // A back navigation that also skips the run of nested *ArticleAction
                            // screens below a category editor. It otherwise follows the
                            // PreviousScreen rules, including the IsShortTap check.
                            int PathDelta = 2;

                            if ((ActiveScreen.Name == "ExpenseArticleEditScreen") || (ActiveScreen.Name == "NewExpenseArticleScreen"))
                            {
                                for (int i = ScreenPath.Count - 2; i > -1; i--)
                                {
                                    ScreenPathItem SPI = (ScreenPathItem)ScreenPath[i];
                                    if (SPI.ScreenName.StartsWith("ExpenseArticleAction"))
                                        PathDelta++;
                                    else
                                        break;
                                }
                            }
                            if ((ActiveScreen.Name == "IncomeArticleEditScreen") || (ActiveScreen.Name == "NewIncomeArticleScreen"))
                            {
                                for (int i = ScreenPath.Count - 2; i > -1; i--)
                                {
                                    ScreenPathItem SPI = (ScreenPathItem)ScreenPath[i];
                                    if (SPI.ScreenName.StartsWith("IncomeArticleAction"))
                                        PathDelta++;
                                    else
                                        break;
                                }
                            }

                            string ScreenName = "";
                            // Example: IncomeArticleEditScreen above IncomeArticleAction1 and
                            // IncomeArticleAction2 gives PathDelta 4. A short tap then lands three
                            // screens below the editor.
                            if ((ScreenPath.Count - PathDelta < 0) || (IsShortTap == false))
                                ScreenName = "MainMenuScreen";
                            else
                                ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - PathDelta]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.MakeScreen:
                        {
                            // ShiftState is forced on before any other step, so newly opened
                            // screens start shifted unless the comment-screen step further down
                            // switches it off.
                            ShiftState = true;
                            // The SetPassword1Screen button works as a toggle. If a PIN exists, it
                            // is cleared and the screen only redraws. The break leaves the switch
                            // without navigating, so the PIN entry screen opens only when no PIN
                            // is set.
                            if (Button.NextScreen == "SetPassword1Screen")
                            {
                                if (Password != "")
                                {
                                    ClearPassword();
                                    Password = "";
                                    InvalidateScreen();
                                    break;
                                }
                            }
                            if (Button.NextScreen == "HistoryAccountScreen")
                            {
                                // Opening history or reports resets both category filters to ID
                                // "0" with the "_All_categories" word, then computes the period.
                                IncomeReportCategoryID = "0";
                                IncomeReportCategory = GetWord("_All_categories");
                                ExpenseReportCategoryID = "0";
                                ExpenseReportCategory = IncomeReportCategory;
                                MakeHistoryPeriod();
                            }
                            if (Button.NextScreen == "ReportsMainScreen")
                            {
                                IncomeReportCategoryID = "0";
                                IncomeReportCategory = GetWord("_All_categories");
                                ExpenseReportCategoryID = "0";
                                ExpenseReportCategory = IncomeReportCategory;
                                MakeReportPeriod();
                            }
                            // The guards below return without navigating when a needed selection
                            // is missing: no restore point, no transaction row
                            // (CurrentTransactionID 0), or an unset transfer rate or account.
                            if (Button.NextScreen == "DataRestorePointEditScreen")
                            {
                                if (CurrentRestorePoint == null) return;
                            }
                            // Several guards test ActiveScreen.Name as well as the target. Every
                            // MakeScreen button on those history lists needs a selected row, not
                            // only the edit button.
                            if ((Button.NextScreen == "DepositeHistoryEditScreen") || (ActiveScreen.Name == "DepositeHistoryScreen"))
                            {
                                if (CurrentTransactionID == 0) return;
                            }
                            if ((Button.NextScreen == "DebtsHistoryEditScreen") || (ActiveScreen.Name == "DebtsHistoryScreen"))
                            {
                                if (CurrentTransactionID == 0) return;
                            }
                            if ((Button.NextScreen == "ExpenseHistoryEditScreen") || (ActiveScreen.Name == "ExpenseHistoryScreen"))
                            {
                                if (CurrentTransactionID == 0) return;
                            }
                            if ((ActiveScreen.Name == "AllHistoryScreen") || (ActiveScreen.Name == "FindHistoryScreen"))
                            {
                                if (CurrentTransactionID == 0) return;
                            }
                            if ((ActiveScreen.Name == "TransfersHistoryScreen"))
                            {
                                if (CurrentTransactionID == 0) return;
                            }
                            if ((Button.NextScreen == "IncomeHistoryEditScreen") || (ActiveScreen.Name == "IncomeHistoryScreen"))
                            {
                                if (CurrentTransactionID == 0) return;
                            }
                            // A transfer amount screen needs both a rate and a target account
                            // first. TransferRate equal to the "_Not_defined" word counts as
                            // unset, and so does an empty TransferAccount.
                            if (Button.NextScreen == "TransferDigitsScreen")
                            {
                                if (TransferRate == GetWord("_Not_defined")) return;
                                if (TransferAccount == "") return;
                            }
                            // The image list is loaded on the way into account setup and category
                            // type selection.
                            if ((Button.NextScreen == "AccountsSetupScreen") || (Button.NextScreen == "SelectCategoryTypeScreen"))
                            {
                                LoadImagesList();
                            }

                            if (
                                (Button.NextScreen == "EnterNewIncomeCommentScreen") ||
                                (Button.NextScreen == "EnterNewExpenseCommentScreen") ||
                                (Button.NextScreen == "EnterNewDepositeCommentScreen") ||
                                (Button.NextScreen == "EnterNewDebtsCommentScreen") ||
                                (Button.NextScreen == "EnterNewTransferCommentScreen")
                                )
                            {
                                // Entering a comment screen for a new transaction captures the
                                // amount just typed, with any comma turned into a period, so
                                // "12,5" is stored as "12.5". The Add*Transaction cases send this
                                // value.
                                CurrentTransactionValue = ActiveScreen.ScreenValue.Replace(',', '.');
                            }
                            if (
                                (Button.NextScreen == "ExpenseHistoryChangeDate") ||
                                (Button.NextScreen == "IncomeHistoryChangeDate") ||
                                (Button.NextScreen == "DepositeHistoryChangeDate") ||
                                (Button.NextScreen == "DebtsHistoryChangeDate") ||
                                (Button.NextScreen == "TransfersHistoryChangeDate") ||
                                (Button.NextScreen == "ExpenseHistoryChangeTime") ||
                                (Button.NextScreen == "IncomeHistoryChangeTime") ||
                                (Button.NextScreen == "DepositeHistoryChangeTime") ||
                                (Button.NextScreen == "DebtsHistoryChangeTime") ||
                                (Button.NextScreen == "TransfersHistoryChangeTime")
                                )
                            {
                                // CurrentTransactionDT is split by position: the year is the text
                                // before the first "-", the month the text before the second, and
                                // the day the text before the space. The year, month and day may
                                // have any width. If a separator is missing, IndexOf returns -1
                                // and Substring or Convert throws.
                                string DTText = CurrentTransactionDT;
                                int Pos = DTText.IndexOf("-");
                                CurrentTransactionYear = System.Convert.ToInt16(DTText.Substring(0, Pos));
                                DTText = DTText.Substring(Pos + 1, DTText.Length - Pos - 1);
                                Pos = DTText.IndexOf("-");
                                CurrentTransactionMonth = System.Convert.ToByte(DTText.Substring(0, Pos));
                                DTText = DTText.Substring(Pos + 1, DTText.Length - Pos - 1);
                                Pos = DTText.IndexOf(" ");
                                CurrentTransactionDay = System.Convert.ToByte(DTText.Substring(0, Pos));
                                // The hour and minute are read at fixed offsets from the first
                                // space, two characters at Pos + 1 and two at Pos + 4. Both must
                                // be zero-padded, which the DT strings built by the edit cases
                                // are.
                                DTText = CurrentTransactionDT;
                                Pos = DTText.IndexOf(" ");
                                CurrentTransactionHour = System.Convert.ToByte(DTText.Substring(Pos + 1, 2));
                                CurrentTransactionMinute = System.Convert.ToByte(DTText.Substring(Pos + 4, 2));
                            }
                            if (Button.NextScreen == "ExportDate1YearSelectScreen")
                            {
                                // Year pickers start from the date already stored for that end of
                                // the range. The export pickers seed ExportDay, ExportMonth and
                                // ExportYear, and the report and history pickers seed ReportDay,
                                // ReportMonth and ReportYear.
                                ExportDay = ExportDate1.Day;
                                ExportMonth = ExportDate1.Month;
                                ExportYear = ExportDate1.Year;
                            }
                            if (Button.NextScreen == "ExportDate2YearSelectScreen")
                            {
                                ExportDay = ExportDate2.Day;
                                ExportMonth = ExportDate2.Month;
                                ExportYear = ExportDate2.Year;
                            }
                            if ((Button.NextScreen == "Report1ExpenseDate1YearSelectScreen") || (Button.NextScreen == "Report1IncomeDate1YearSelectScreen"))
                            {
                                ReportDay = ReportDate1.Day;
                                ReportMonth = ReportDate1.Month;
                                ReportYear = ReportDate1.Year;
                            }
                            if ((Button.NextScreen == "Report1ExpenseDate2YearSelectScreen") || (Button.NextScreen == "Report1IncomeDate2YearSelectScreen"))
                            {
                                ReportDay = ReportDate2.Day;
                                ReportMonth = ReportDate2.Month;
                                ReportYear = ReportDate2.Year;
                            }
                            // The History* year pickers share the Report* fields and
                            // ReportDate1/ReportDate2, so history and report periods are the same
                            // values.
                            if ((Button.NextScreen == "HistoryExpenseDate1YearSelectScreen") || (Button.NextScreen == "HistoryIncomeDate1YearSelectScreen"))
                            {
                                ReportDay = ReportDate1.Day;
                                ReportMonth = ReportDate1.Month;
                                ReportYear = ReportDate1.Year;
                            }
                            if ((Button.NextScreen == "HistoryExpenseDate2YearSelectScreen") || (Button.NextScreen == "HistoryIncomeDate2YearSelectScreen"))
                            {
                                ReportDay = ReportDate2.Day;
                                ReportMonth = ReportDate2.Month;
                                ReportYear = ReportDate2.Year;
                            }
                            if (Button.NextScreen == "ReportsMainScreen")
                            {
                                // With no accounts selected, a set default account (DefaultAccount
                                // not "0") becomes the only selection.
                                if (Accounts.Count == 0)
                                {
                                    if (DefaultAccount != "0")
                                    {
                                        Accounts.Add(DefaultAccount);
                                    }
                                }
                            }

                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                // The new screen is pushed before the default-button and
                                // default-account shortcuts run, so a chained tap finds it on
                                // ScreenPath.
                                AddScreenToPath(Scr, Button);
                                if (Button.DefaultActionButton != "")
                                {
                                    // With IsShortTap true and a DefaultActionButton present, this
                                    // screen is not shown. Its default button is pressed at once
                                    // by a recursive call with IsShortTap still true.
                                    if (IsShortTap == true)
                                    {
                                        ScreenButton DefaultScreenButton = Scr.GetButtonByName(Button.DefaultActionButton);
                                        if (DefaultScreenButton != null)
                                        {
                                            // ActiveScreen is switched to the loaded screen
                                            // without calling OpenScreen, so the recursive call
                                            // hit-tests against it.
                                            ActiveScreen = Scr;
                                            // Comment screens get the stored comment first,
                                            // because the edit actions behind their default
                                            // buttons read ActiveScreen.ScreenValue on those
                                            // screens. The Scr null test here is always true,
                                            // since this code runs only when Scr was non-null.
                                            if (
                                                (Scr != null) &&
                                                (
                                                (ActiveScreen.Name == "EnterIncomeCommentScreen") ||
                                                (ActiveScreen.Name == "EnterExpenseCommentScreen") ||
                                                (ActiveScreen.Name == "EnterDepositeCommentScreen") ||
                                                (ActiveScreen.Name == "EnterDebtsCommentScreen") ||
                                                (ActiveScreen.Name == "EnterTransfersCommentScreen")
                                                )
                                            )
                                            {
                                                ActiveScreen.ScreenValue = CurrentTransactionComment;
                                            }
                                            // The synthetic point is one pixel inside the button's
                                            // left edge and 27 pixels below its top. It must fall
                                            // inside the rectangle that GetButtonAt tests.
                                            OnScreenClick(new Point(DefaultScreenButton.BoundsRect.Left + 1, DefaultScreenButton.BoundsRect.Top + 26 + 1), true);
                                            // The method returns right after the chained tap, so
                                            // the rest of this case does not open Scr a second
                                            // time.
                                            return;
                                        }
                                    }
                                }
                                // With a default account set and one of the four account pickers
                                // as the target, the picker is skipped. The button named after
                                // DefaultAccount is looked up on it, and that button's NextScreen
                                // is loaded and pushed too. Both entries stay on ScreenPath, so a
                                // short-tap PreviousScreen from the new screen returns to the
                                // picker.
                                if (DefaultAccount != "0")
                                {
                                    if (
                                        (Button.NextScreen == "ExpenseAccountScreen") ||
                                        (Button.NextScreen == "IncomeAccountScreen") ||
                                        (Button.NextScreen == "OperationsAccountScreen") ||
                                        (Button.NextScreen == "HistoryAccountScreen")
                                        )
                                    {
                                        ScreenButton AccountButton = Scr.GetButtonByName(DefaultAccount);
                                        if (AccountButton != null)
                                        {
                                            // If the account button's target fails to load, Scr
                                            // becomes null and nothing opens, but the picker has
                                            // already been pushed.
                                            Scr = LoadScreen(AccountButton.NextScreen);
                                            if (Scr != null)
                                            {
                                                AddScreenToPath(Scr, AccountButton);
                                            }
                                        }
                                    }
                                }
                                if (Scr != null)
                                {
                                    // Opening the calculator from an amount or rate entry screen
                                    // carries the value typed so far into it.
                                    if (Scr.Name == "CalcScreen")
                                    {
                                        if (
                                            (ActiveScreen.Name == "ExpenseDigitsScreen") ||
                                            (ActiveScreen.Name == "IncomeDigitsScreen") ||
                                            (ActiveScreen.Name == "DepositeDigitsScreen") ||
                                            (ActiveScreen.Name == "DebtsDigitsScreen") ||
                                            (ActiveScreen.Name == "ExpenseHistoryDigitsScreen") ||
                                            (ActiveScreen.Name == "IncomeHistoryDigitsScreen") ||
                                            (ActiveScreen.Name == "DepositeHistoryDigitsScreen") ||
                                            (ActiveScreen.Name == "DebtsHistoryDigitsScreen") ||
                                            (ActiveScreen.Name == "TransfersHistoryDigitsScreen") ||
                                            (ActiveScreen.Name == "TransfersHistoryChangeRateScreen") ||
                                            (ActiveScreen.Name == "EmptyDigitsScreen") ||
                                            (ActiveScreen.Name == "TransferDigitsScreen") ||
                                            (ActiveScreen.Name == "TransferRateScreen")
                                            )
                                        {
                                            Scr.ScreenValue = ActiveScreen.ScreenValue;
                                        }
                                    }
                                    if (
                                        (Scr.Name == "ExpenseHistoryDigitsScreen") ||
                                        (Scr.Name == "IncomeHistoryDigitsScreen") ||
                                        (Scr.Name == "DepositeHistoryDigitsScreen") ||
                                        (Scr.Name == "DebtsHistoryDigitsScreen") ||
                                        (Scr.Name == "TransfersHistoryDigitsScreen")
                                        )
                                    {
                                        // Edit amount screens are prefilled from the selected
                                        // transaction, with comma turned into period. The rate
                                        // screen is filled the same way from
                                        // CurrentTransactionRate.
                                        Scr.ScreenValue = CurrentTransactionValue.Replace(',', '.');
                                    }
                                    if (
                                        (Scr.Name == "TransfersHistoryChangeRateScreen")
                                        )
                                    {
                                        Scr.ScreenValue = CurrentTransactionRate.Replace(',', '.');
                                    }
                                }

                                if (
                                    (Scr != null) &&
                                    (
                                     (Button.NextScreen == "EnterIncomeCommentScreen") ||
                                     (Button.NextScreen == "EnterExpenseCommentScreen") ||
                                     (Button.NextScreen == "EnterDepositeCommentScreen") ||
                                     (Button.NextScreen == "EnterDebtsCommentScreen") ||
                                     (Button.NextScreen == "EnterTransfersCommentScreen")
                                    )
                                )
                                {
                                    // Comment screens are prefilled with
                                    // CurrentTransactionComment. This overrides ShiftState: on for
                                    // an empty comment, off when text is already there.
                                    Scr.ScreenValue = CurrentTransactionComment;
                                    if (CurrentTransactionComment == "")
                                    {
                                        ShiftState = true;
                                    }
                                    else
                                    {
                                        ShiftState = false;
                                    }
                                }

                                if (Scr != null)
                                {
                                    // OpenScreen gets 1 here and in ChangeLanguage, while most
                                    // other screen changes in this method pass -1.
                                    NextScreen = Scr;
                                    NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(1);
                                }
                            }
                        }
                        break;
                    case ActionTypes.Cancel:
                        {
                            // Cancel on the main menu or on the PIN screen has no previous screen.
                            // With IsShortTap false the form minimizes, and with IsShortTap true it
                            // closes.
                            if ((ActiveScreen.Name == "MainMenuScreen") || (ActiveScreen.Name == "FirstPasswordScreen"))
                            {
                                if (IsShortTap == false)
                                {
                                    // When minimizing, the Cancel button is redrawn through
                                    // UpdateButtonOnScreen with false first. The close branch
                                    // skips that redraw.
                                    UpdateButtonOnScreen(Button, false);
                                    Minimize();
                                }
                                else
                                {
                                    this.Close();
                                }
                                return;
                            }
                            // Outside the two root screens, Cancel returns to the button's own
                            // PrevScreen, not to an entry looked up on ScreenPath.
                            ScreenClass Scr = LoadScreen(Button.PrevScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.CloseTransaction:
                        {
                            // The transaction is closed on the account of the selected row
                            // (CurrentTransactionAccount). The list refresh below is filtered by
                            // CurrentAccount.
                            CloseDepositeTransaction(CurrentTransactionAccount);
                            // CurrentAccount must be numeric text, since Convert.ToInt32 throws
                            // otherwise. GetHistoryAccountString turns it into the filter for the
                            // history queries.
                            string AccountFilter = GetHistoryAccountString(System.Convert.ToInt32(CurrentAccount));
                            // The list the user came from is rebuilt with both its Size query and
                            // its row query, because closing a row can change how many rows the
                            // list has. An unrecognised HistoryReturnScreen rebuilds nothing.
                            switch (HistoryReturnScreen)
                            {
                                case "IncomeHistoryScreen":
                                    GetIncomeHistorySize(AccountFilter); GetIncomeHistory(AccountFilter);
                                    break;
                                case "ExpenseHistoryScreen":
                                    GetExpenseHistorySize(AccountFilter); GetExpenseHistory(AccountFilter);
                                    break;
                                case "DepositeHistoryScreen":
                                    GetDepositeHistorySize(AccountFilter); GetDepositeHistory(AccountFilter);
                                    break;
                                case "DebtsHistoryScreen":
                                    GetDebtsHistorySize(AccountFilter); GetDebtsHistory(AccountFilter);
                                    break;
                                case "TransfersHistoryScreen":
                                    GetTransferHistorySize(AccountFilter); GetTransferHistory(AccountFilter);
                                    break;
                                case "AllHistoryScreen":
                                    GetAllHistorySize(AccountFilter); GetAllHistory(AccountFilter);
                                    break;
                                case "FindHistoryScreen":
                                    GetFindHistorySize(AccountFilter); GetFindHistory(AccountFilter);
                                    break;
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.Delete:
                        {
                            // Delete follows the same pattern as CloseTransaction: act on the
                            // selected row's account, rerun both the Size and row queries of the
                            // list named by HistoryReturnScreen, then open Button.NextScreen.
                            DeleteCurrentTransaction(CurrentTransactionAccount);
                            string AccountFilter = GetHistoryAccountString(System.Convert.ToInt32(CurrentAccount));
                            switch (HistoryReturnScreen)
                            {
                                case "IncomeHistoryScreen":
                                    GetIncomeHistorySize(AccountFilter); GetIncomeHistory(AccountFilter);
                                    break;
                                case "ExpenseHistoryScreen":
                                    GetExpenseHistorySize(AccountFilter); GetExpenseHistory(AccountFilter);
                                    break;
                                case "DepositeHistoryScreen":
                                    GetDepositeHistorySize(AccountFilter); GetDepositeHistory(AccountFilter);
                                    break;
                                case "TransfersHistoryScreen":
                                    GetTransferHistorySize(AccountFilter); GetTransferHistory(AccountFilter);
                                    break;
                                case "DebtsHistoryScreen":
                                    GetDebtsHistorySize(AccountFilter); GetDebtsHistory(AccountFilter);
                                    break;
                                case "AllHistoryScreen":
                                    GetAllHistorySize(AccountFilter); GetAllHistory(AccountFilter);
                                    break;
                                case "FindHistoryScreen":
                                    GetFindHistorySize(AccountFilter); GetFindHistory(AccountFilter);
                                    break;
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.EditExpenseTransaction:
                        {
                            // Each edit case starts from the stored transaction and replaces only
                            // the field that the current editor screen changes, chosen by
                            // ActiveScreen.Name. The amount has its sign removed and comma turned
                            // into period.
                            string Value = CurrentTransactionValue.Replace(',', '.').Replace("-", "");
                            string Comment = CurrentTransactionComment;
                            string Article = CurrentTransactionArticle;
                            string DT = CurrentTransactionDT;

                            if (ActiveScreen.Name == "ExpenseHistoryDigitsScreen")
                            {
                                Value = ActiveScreen.ScreenValue.Replace(',', '.').Replace("-", "");
                            }
                            if ((ActiveScreen.Name == "EnterExpenseCommentScreen"))
                            {
                                Comment = ActiveScreen.ScreenValue;
                            }
                            // On an expense category page, the tapped button's Name is the new
                            // article ID.
                            if (ActiveScreen.Name.StartsWith("ExpenseArticles"))
                            {
                                Article = Button.Name;
                            }
                            if ((ActiveScreen.Name == "ExpenseHistoryChangeDate") || (ActiveScreen.Name == "ExpenseHistoryChangeTime"))
                            {
                                // The timestamp is rebuilt from the CurrentTransaction* parts as
                                // year-MM-dd HH:mm:00. The year is not padded, and seconds are
                                // always written as 00. Example: month 3, day 7, hour 9, minute 5
                                // give "-03-07 09:05:00" after the year.
                                DT = CurrentTransactionYear.ToString() + "-" + CurrentTransactionMonth.ToString().PadLeft(2, '0') + "-" + CurrentTransactionDay.ToString().PadLeft(2, '0') + " " +
                                     CurrentTransactionHour.ToString().PadLeft(2, '0') + ":" + CurrentTransactionMinute.ToString().PadLeft(2, '0') + ":" + "00";
                            }

                            // A "-" is put in front when saving, so this case always writes a
                            // negative amount. Example: a typed "40,00" is saved as "-40.00".
                            EditCurrentTransaction(CurrentTransactionAccount, "-" + Value, Comment, Article, DT);
                            string AccountFilter = GetHistoryAccountString(System.Convert.ToInt32(CurrentAccount));
                            // Unlike Delete and CloseTransaction, only the row query reruns here.
                            // The Size call is not repeated.
                            switch (HistoryReturnScreen)
                            {
                                case "IncomeHistoryScreen":
                                    GetIncomeHistory(AccountFilter);
                                    break;
                                case "ExpenseHistoryScreen":
                                    GetExpenseHistory(AccountFilter);
                                    break;
                                case "DepositeHistoryScreen":
                                    GetDepositeHistory(AccountFilter);
                                    break;
                                case "TransfersHistoryScreen":
                                    GetTransferHistory(AccountFilter);
                                    break;
                                case "DebtsHistoryScreen":
                                    GetDebtsHistory(AccountFilter);
                                    break;
                                case "AllHistoryScreen":
                                    GetAllHistory(AccountFilter);
                                    break;
                                case "FindHistoryScreen":
                                    GetFindHistory(AccountFilter);
                                    break;
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.EditTransferTransaction:
                        {
                            // Transfer edits are saved without a sign. The rate gets the same
                            // comma and sign handling as the amount, on its own screen.
                            string Value = CurrentTransactionValue.Replace(',', '.').Replace("-", "");
                            string Comment = CurrentTransactionComment;
                            string Rate = CurrentTransactionRate;
                            string DT = CurrentTransactionDT;

                            if (ActiveScreen.Name == "TransfersHistoryDigitsScreen")
                            {
                                Value = ActiveScreen.ScreenValue.Replace(',', '.').Replace("-", "");
                            }
                            if ((ActiveScreen.Name == "EnterTransfersCommentScreen"))
                            {
                                Comment = ActiveScreen.ScreenValue;
                            }
                            if ((ActiveScreen.Name == "TransfersHistoryChangeRateScreen"))
                            {
                                Rate = ActiveScreen.ScreenValue.Replace(',', '.').Replace("-", "");
                            }
                            if ((ActiveScreen.Name == "TransfersHistoryChangeDate") || (ActiveScreen.Name == "TransfersHistoryChangeTime"))
                            {
                                DT = CurrentTransactionYear.ToString() + "-" + CurrentTransactionMonth.ToString().PadLeft(2, '0') + "-" + CurrentTransactionDay.ToString().PadLeft(2, '0') + " " +
                                     CurrentTransactionHour.ToString().PadLeft(2, '0') + ":" + CurrentTransactionMinute.ToString().PadLeft(2, '0') + ":" + "00";
                            }

                            // EditTransferTransaction takes the rate where the other edit cases
                            // take an article.
                            EditTransferTransaction(CurrentTransactionAccount, Value, Comment, Rate, DT);
                            string AccountFilter = GetHistoryAccountString(System.Convert.ToInt32(CurrentAccount));
                            switch (HistoryReturnScreen)
                            {
                                case "IncomeHistoryScreen":
                                    GetIncomeHistory(AccountFilter);
                                    break;
                                case "ExpenseHistoryScreen":
                                    GetExpenseHistory(AccountFilter);
                                    break;
                                case "DepositeHistoryScreen":
                                    GetDepositeHistory(AccountFilter);
                                    break;
                                case "DebtsHistoryScreen":
                                    GetDebtsHistory(AccountFilter);
                                    break;
                                case "TransfersHistoryScreen":
                                    GetTransferHistory(AccountFilter);
                                    break;
                                case "AllHistoryScreen":
                                    GetAllHistory(AccountFilter);
                                    break;
                                case "FindHistoryScreen":
                                    GetFindHistory(AccountFilter);
                                    break;
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.EditDebtTransaction:
                        {
                            // Debt edits pass an empty article to EditCurrentTransaction. The
                            // stored ARTICLE only sets the sign.
                            string Value = CurrentTransactionValue.Replace(',', '.').Replace("-", "");
                            string Comment = CurrentTransactionComment;
                            string DT = CurrentTransactionDT;

                            if (ActiveScreen.Name == "DebtsHistoryDigitsScreen")
                            {
                                Value = ActiveScreen.ScreenValue.Replace(',', '.').Replace("-", "");
                            }
                            if ((ActiveScreen.Name == "EnterDebtsCommentScreen"))
                            {
                                Comment = ActiveScreen.ScreenValue;
                            }
                            if ((ActiveScreen.Name == "DebtsHistoryChangeDate") || (ActiveScreen.Name == "DebtsHistoryChangeTime"))
                            {
                                DT = CurrentTransactionYear.ToString() + "-" + CurrentTransactionMonth.ToString().PadLeft(2, '0') + "-" + CurrentTransactionDay.ToString().PadLeft(2, '0') + " " +
                                     CurrentTransactionHour.ToString().PadLeft(2, '0') + ":" + CurrentTransactionMinute.ToString().PadLeft(2, '0') + ":" + "00";
                            }
                            // ARTICLE "2" saves a negative amount, and any other article saves it
                            // unsigned.
                            if (CurrentTransactionArticle == "2")
                            {
                                Value = "-" + Value;
                            }

                            EditCurrentTransaction(CurrentTransactionAccount, Value, Comment, "", DT);
                            string AccountFilter = GetHistoryAccountString(System.Convert.ToInt32(CurrentAccount));
                            switch (HistoryReturnScreen)
                            {
                                case "IncomeHistoryScreen":
                                    GetIncomeHistory(AccountFilter);
                                    break;
                                case "ExpenseHistoryScreen":
                                    GetExpenseHistory(AccountFilter);
                                    break;
                                case "DepositeHistoryScreen":
                                    GetDepositeHistory(AccountFilter);
                                    break;
                                case "DebtsHistoryScreen":
                                    GetDebtsHistory(AccountFilter);
                                    break;
                                case "TransfersHistoryScreen":
                                    GetTransferHistory(AccountFilter);
                                    break;
                                case "AllHistoryScreen":
                                    GetAllHistory(AccountFilter);
                                    break;
                                case "FindHistoryScreen":
                                    GetFindHistory(AccountFilter);
                                    break;
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.EditDepositeTransaction:
                        {
                            // Deposit edits add "-" when saving, the same sign
                            // AddDepositeTransaction gives new deposits.
                            string Value = CurrentTransactionValue.Replace(',', '.').Replace("-", "");
                            string Comment = CurrentTransactionComment;
                            string DT = CurrentTransactionDT;

                            if (ActiveScreen.Name == "DepositeHistoryDigitsScreen")
                            {
                                Value = ActiveScreen.ScreenValue.Replace(',', '.').Replace("-", "");
                            }
                            if ((ActiveScreen.Name == "EnterDepositeCommentScreen"))
                            {
                                Comment = ActiveScreen.ScreenValue;
                            }
                            if ((ActiveScreen.Name == "DepositeHistoryChangeDate") || (ActiveScreen.Name == "DepositeHistoryChangeTime"))
                            {
                                DT = CurrentTransactionYear.ToString() + "-" + CurrentTransactionMonth.ToString().PadLeft(2, '0') + "-" + CurrentTransactionDay.ToString().PadLeft(2, '0') + " " +
                                     CurrentTransactionHour.ToString().PadLeft(2, '0') + ":" + CurrentTransactionMinute.ToString().PadLeft(2, '0') + ":" + "00";
                            }

                            EditCurrentTransaction(CurrentTransactionAccount, "-" + Value, Comment, "", DT);
                            string AccountFilter = GetHistoryAccountString(System.Convert.ToInt32(CurrentAccount));
                            switch (HistoryReturnScreen)
                            {
                                case "IncomeHistoryScreen":
                                    GetIncomeHistory(AccountFilter);
                                    break;
                                case "ExpenseHistoryScreen":
                                    GetExpenseHistory(AccountFilter);
                                    break;
                                case "DepositeHistoryScreen":
                                    GetDepositeHistory(AccountFilter);
                                    break;
                                case "DebtsHistoryScreen":
                                    GetDebtsHistory(AccountFilter);
                                    break;
                                case "TransfersHistoryScreen":
                                    GetTransferHistory(AccountFilter);
                                    break;
                                case "AllHistoryScreen":
                                    GetAllHistory(AccountFilter);
                                    break;
                                case "FindHistoryScreen":
                                    GetFindHistory(AccountFilter);
                                    break;
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.EditIncomeTransaction:
                        {
                            // Income edits start from the stored magnitude. A value typed on
                            // IncomeHistoryDigitsScreen has any "-" removed. No sign is added, so
                            // income is saved unsigned.
                            string Value = CurrentTransactionValue.Replace(',', '.');
                            string Comment = CurrentTransactionComment;
                            string Article = CurrentTransactionArticle;
                            string DT = CurrentTransactionDT;

                            if (ActiveScreen.Name == "IncomeHistoryDigitsScreen")
                            {
                                Value = ActiveScreen.ScreenValue.Replace(',', '.').Replace("-", "");
                            }
                            if ((ActiveScreen.Name == "EnterIncomeCommentScreen"))
                            {
                                Comment = ActiveScreen.ScreenValue;
                            }
                            // On an income category page, the tapped button's Name is the new
                            // article ID.
                            if (ActiveScreen.Name.StartsWith("IncomeArticles"))
                            {
                                Article = Button.Name;
                            }
                            if ((ActiveScreen.Name == "IncomeHistoryChangeDate") || (ActiveScreen.Name == "IncomeHistoryChangeTime"))
                            {
                                DT = CurrentTransactionYear.ToString() + "-" + CurrentTransactionMonth.ToString().PadLeft(2, '0') + "-" + CurrentTransactionDay.ToString().PadLeft(2, '0') + " " +
                                     CurrentTransactionHour.ToString().PadLeft(2, '0') + ":" + CurrentTransactionMinute.ToString().PadLeft(2, '0') + ":" + "00";
                            }

                            EditCurrentTransaction(CurrentTransactionAccount, Value, Comment, Article, DT);
                            string AccountFilter = GetHistoryAccountString(System.Convert.ToInt32(CurrentAccount));
                            switch (HistoryReturnScreen)
                            {
                                case "IncomeHistoryScreen":
                                    GetIncomeHistory(AccountFilter);
                                    break;
                                case "ExpenseHistoryScreen":
                                    GetExpenseHistory(AccountFilter);
                                    break;
                                case "DepositeHistoryScreen":
                                    GetDepositeHistory(AccountFilter);
                                    break;
                                case "DebtsHistoryScreen":
                                    GetDebtsHistory(AccountFilter);
                                    break;
                                case "TransfersHistoryScreen":
                                    GetTransferHistory(AccountFilter);
                                    break;
                                case "AllHistoryScreen":
                                    GetAllHistory(AccountFilter);
                                    break;
                                case "FindHistoryScreen":
                                    GetFindHistory(AccountFilter);
                                    break;
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.Digit:
                        {
                            // AddCharToValue runs first for every digit key, including a held "=",
                            // before UseCalcResult is reached.
                            AddCharToValue(ActiveScreen, Button, Button.Name);
                            // With IsShortTap false, "=" applies the calculator result and leaves.
                            // With IsShortTap true, "=" is treated as an ordinary key.
                            if ((IsShortTap == false) && (Button.Name == "="))
                            {
                                UseCalcResult();
                                return;
                            }
                            else
                            {
                                // On the startup PIN screen, the entry is checked as soon as it
                                // has four characters. The value from GetPassword is compared with
                                // MakePassword of the entry.
                                if (ActiveScreen.Name == "FirstPasswordScreen")
                                {
                                    if (ActiveScreen.ScreenValue.Length == 4)
                                    {
                                        string PWD = GetPassword();
                                        if (PWD == MakePassword(ActiveScreen.ScreenValue))
                                        {
                                            ScreenClass Scr = LoadScreen("MainMenuScreen");

                                            // On a match, the main menu is shown through HideTimer
                                            // with ScreenChangeMode -1 and SlideOffset at
                                            // full width. Nothing is added to the screen path
                                            // here.
                                            NextScreen = Scr;
                                            // NeedBotomPanelUpdate asks for the strip below the
                                            // screen to be rebuilt along with the main menu.
                                            NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); NeedBotomPanelUpdate = true;
                                            SlideOffset = ScreenWidth;
                                            ScreenChangeMode = -1;
                                            HideTimer.Enabled = true;
                                            return;
                                        }
                                        else
                                        {
                                            // Each mismatch decrements PasswordAttempCount and
                                            // clears the entry. When the count reaches 0 the form
                                            // closes. Example: starting from 3, the third wrong
                                            // PIN closes the form.
                                            PasswordAttempCount--;
                                            if (PasswordAttempCount == 0)
                                            {
                                                this.Close();
                                                return;
                                            }
                                            ActiveScreen.ScreenValue = "";

                                        }
                                    }
                                }
                            }
                            // Digits that do not leave the screen redraw it so the new value
                            // shows.
                            InvalidateScreen();
                        }
                        break;
                    case ActionTypes.Key:
                        {
                            // CurrentKeyIndex counts repeated presses of the same key made while
                            // MouseUpTimer is still enabled. AddKeyToValue receives it by ref and
                            // may change it. A different key, or the same key after the timer is
                            // off, starts again at 1.
                            if (OldKeyName != Button.Name)
                            {
                                // When switching to a different key with exactly one character
                                // entered and the timer still running, shift is turned off and the
                                // active screen rebuilt.
                                if ((ActiveScreen.ScreenValue.Length == 1) && (MouseUpTimer.Enabled == true))
                                {
                                    ShiftState = false;
                                    ActiveBitmap = ActiveScreen.GetScreen(); MakeContentScreen(ActiveBitmap, ActiveScreen);
                                    InvalidateScreen();
                                }
                                MouseUpTimer.Enabled = false;
                                CurrentKeyIndex = 1;
                                OldKeyName = Button.Name;
                            }
                            else
                            {
                                // Example: three quick taps on one key give indexes 1, 2 and 3. A
                                // tap after MouseUpTimer is disabled restarts at 1.
                                if (MouseUpTimer.Enabled == true)
                                {
                                    CurrentKeyIndex++;
                                }
                                else
                                {
                                    CurrentKeyIndex = 1;
                                }
                            }
                            AddKeyToValue(ActiveScreen, Button, ref CurrentKeyIndex);
                            // The timer is stopped and then restarted for 1000 ms after each key
                            // except Backspace. After a Backspace the next tap of any key starts
                            // at index 1.
                            MouseUpTimer.Enabled = false;
                            if (Button.Name != "Backspace")
                            {
                                MouseUpTimer.Interval = 1000;
                                MouseUpTimer.Enabled = true;
                            }
                            InvalidateScreen();
                        }
                        break;
                    case ActionTypes.UpDown:
                        {
                            // Button.Name holds a signed integer step. Convert.ToInt32 throws if
                            // it is not numeric. Each screen group below reads the step in its own
                            // way.
                            int Step = System.Convert.ToInt32(Button.Name);
                            if (ActiveScreen.Name == "DataRestoreScreen")
                            {
                                // The restore list scrolls by Step and clamps at 0 below. A step
                                // past the last index is undone rather than clamped, and lists
                                // shorter than five entries stay at 0. Example: size 12, index 10,
                                // step 5 gives 15, which is past 11, so the index returns to 10.
                                CurrentRestorePointIndex += Step;
                                if (CurrentRestorePointIndex < 0)
                                {
                                    CurrentRestorePointIndex = 0;
                                }
                                if (CurrentRestorePointIndex > CurrentRestorePointsSize - 1)
                                {
                                    CurrentRestorePointIndex -= Step;
                                }
                                if (CurrentRestorePointsSize < 5)
                                {
                                    CurrentRestorePointIndex = 0;
                                }
                                // GetRestoreInfo is called after the index changes, so the shown
                                // restore points follow CurrentRestorePointIndex.
                                GetRestoreInfo();
                            }
                            if ((ActiveScreen.Name == "ExpenseHistoryScreen") ||
                                (ActiveScreen.Name == "IncomeHistoryScreen") ||
                                (ActiveScreen.Name == "DepositeHistoryScreen") ||
                                (ActiveScreen.Name == "DebtsHistoryScreen") ||
                                (ActiveScreen.Name == "AllHistoryScreen") ||
                                (ActiveScreen.Name == "TransfersHistoryScreen") ||
                                (ActiveScreen.Name == "FindHistoryScreen")
                               )
                            {
                                // History lists scroll the same way: clamp at 0, undo an overshoot
                                // at the end, and stay at 0 when fewer than five rows exist.
                                CurrentHistoryIndex += Step;
                                if (CurrentHistoryIndex < 0)
                                {
                                    CurrentHistoryIndex = 0;
                                }
                                if (CurrentHistoryIndex > CurrentHistorySize - 1)
                                {
                                    CurrentHistoryIndex -= Step;
                                }
                                if (CurrentHistorySize < 5)
                                {
                                    CurrentHistoryIndex = 0;
                                }

                                // Only the row query for the active list reruns after scrolling.
                                // The size is unchanged by scrolling.
                                string AccountFilter = GetHistoryAccountString(System.Convert.ToInt32(CurrentAccount));

                                if (ActiveScreen.Name == "ExpenseHistoryScreen")
                                {
                                    GetExpenseHistory(AccountFilter);
                                }
                                if (ActiveScreen.Name == "TransfersHistoryScreen")
                                {
                                    GetTransferHistory(AccountFilter);
                                }
                                if (ActiveScreen.Name == "AllHistoryScreen")
                                {
                                    GetAllHistory(AccountFilter);
                                }
                                if (ActiveScreen.Name == "FindHistoryScreen")
                                {
                                    GetFindHistory(AccountFilter);
                                }
                                if (ActiveScreen.Name == "IncomeHistoryScreen")
                                {
                                    GetIncomeHistory(AccountFilter);
                                }
                                if (ActiveScreen.Name == "DepositeHistoryScreen")
                                {
                                    GetDepositeHistory(AccountFilter);
                                }
                                if (ActiveScreen.Name == "DebtsHistoryScreen")
                                {
                                    GetDebtsHistory(AccountFilter);
                                }
                            }
                            // On the three category editors, up and down reorder CurrentItem with
                            // MoveItem. The else chain means none of the later screen groups run
                            // for these screens.
                            if (ActiveScreen.Name == "IncomeArticleEditScreen")
                            {
                                MoveItem(CurrentItem, "Income", System.Convert.ToInt32(Button.Name));
                                InvalidateScreen();
                            }
                            else
                            {
                                if (ActiveScreen.Name == "ExpenseArticleEditScreen")
                                {
                                    MoveItem(CurrentItem, "Expense", System.Convert.ToInt32(Button.Name));
                                    InvalidateScreen();
                                }
                                else
                                {
                                    if (ActiveScreen.Name == "AccountEditScreen")
                                    {
                                        MoveItem(CurrentItem, "Account", System.Convert.ToInt32(Button.Name));
                                        InvalidateScreen();
                                    }
                                    else
                                    {
                                        if (
                                            (ActiveScreen.Name == "ExpenseHistoryChangeDate") ||
                                            (ActiveScreen.Name == "IncomeHistoryChangeDate") ||
                                            (ActiveScreen.Name == "DepositeHistoryChangeDate") ||
                                            (ActiveScreen.Name == "DebtsHistoryChangeDate") ||
                                            (ActiveScreen.Name == "TransfersHistoryChangeDate")
                                           )
                                        {
                                            // On date screens the button name picks the field: "1"
                                            // and "-1" move the month back and forward, and "100"
                                            // and "-100" move the day back and forward. Month
                                            // changes carry into the year.
                                            if (Button.Name == "1")
                                            {
                                                CurrentTransactionMonth--;
                                                if (CurrentTransactionMonth < 1)
                                                {
                                                    CurrentTransactionMonth = 12;
                                                    CurrentTransactionYear--;
                                                    if (CurrentTransactionYear < 0)
                                                    {
                                                        CurrentTransactionYear = (short)DateTime.Now.Year;
                                                    }
                                                }
                                                // After a month change the day is clamped to the new
                                                // month's length. Example: day 31 moved into a
                                                // 30-day month becomes 30.
                                                if (DateTime.DaysInMonth(CurrentTransactionYear, CurrentTransactionMonth) < CurrentTransactionDay)
                                                {
                                                    CurrentTransactionDay = (byte)DateTime.DaysInMonth(CurrentTransactionYear, CurrentTransactionMonth);
                                                }
                                            }
                                            if (Button.Name == "-1")
                                            {
                                                CurrentTransactionMonth++;
                                                if (CurrentTransactionMonth > 12)
                                                {
                                                    CurrentTransactionMonth = 1;
                                                    CurrentTransactionYear++;
                                                    if (CurrentTransactionYear > 32000)
                                                    {
                                                        CurrentTransactionYear = (short)DateTime.Now.Year;
                                                    }
                                                }
                                                if (DateTime.DaysInMonth(CurrentTransactionYear, CurrentTransactionMonth) < CurrentTransactionDay)
                                                {
                                                    CurrentTransactionDay = (byte)DateTime.DaysInMonth(CurrentTransactionYear, CurrentTransactionMonth);
                                                }
                                            }
                                            if (Button.Name == "-100")
                                            {
                                                // Moving the day past the month's last day wraps to
                                                // 1 and carries into the month, and from month 12
                                                // into the next year.
                                                CurrentTransactionDay++;
                                                if (CurrentTransactionDay > DateTime.DaysInMonth(CurrentTransactionYear, CurrentTransactionMonth))
                                                {
                                                    CurrentTransactionDay = 1;
                                                    CurrentTransactionMonth++;
                                                    if (CurrentTransactionMonth > 12)
                                                    {
                                                        CurrentTransactionMonth = 1;
                                                        CurrentTransactionYear++;
                                                        if (CurrentTransactionYear > 32000)
                                                        {
                                                            CurrentTransactionYear = (short)DateTime.Now.Year;
                                                        }
                                                    }
                                                }
                                            }
                                            if (Button.Name == "100")
                                            {
                                                // Moving back from day 1 lands on the last day of
                                                // the previous month, moving from January into
                                                // December of the previous year.
                                                CurrentTransactionDay--;
                                                if (CurrentTransactionDay < 1)
                                                {
                                                    CurrentTransactionMonth--;
                                                    if (CurrentTransactionMonth < 1)
                                                    {
                                                        CurrentTransactionMonth = 12;
                                                        CurrentTransactionYear--;
                                                        if (CurrentTransactionYear < 0)
                                                        {
                                                            CurrentTransactionYear = (short)DateTime.Now.Year;
                                                        }
                                                    }
                                                    CurrentTransactionDay = (byte)DateTime.DaysInMonth(CurrentTransactionYear, CurrentTransactionMonth);
                                                }
                                            }
                                        }
                                        if (
                                            (ActiveScreen.Name == "ExpenseHistoryChangeTime") ||
                                            (ActiveScreen.Name == "IncomeHistoryChangeTime") ||
                                            (ActiveScreen.Name == "DepositeHistoryChangeTime") ||
                                            (ActiveScreen.Name == "DebtsHistoryChangeTime") ||
                                            (ActiveScreen.Name == "TransfersHistoryChangeTime")
                                            )
                                        {
                                            // On time screens, "1" and "-1" move the hour back and
                                            // forward, and "100" and "-100" move the minute. Each
                                            // wraps on its own range, 0 to 23 or 0 to 59, without
                                            // carrying into the other field. Example: minute 59
                                            // stepped forward becomes 0 and the hour stays.
                                            if (Button.Name == "1")
                                            {
                                                if (CurrentTransactionHour > 0)
                                                {
                                                    CurrentTransactionHour--;
                                                }
                                                else
                                                {
                                                    CurrentTransactionHour = 23;
                                                }
                                            }
                                            if (Button.Name == "-1")
                                            {
                                                if (CurrentTransactionHour < 23)
                                                {
                                                    CurrentTransactionHour++;
                                                }
                                                else
                                                {
                                                    CurrentTransactionHour = 0;
                                                }
                                            }
                                            if (Button.Name == "100")
                                            {
                                                if (CurrentTransactionMinute > 0)
                                                {
                                                    CurrentTransactionMinute--;
                                                }
                                                else
                                                {
                                                    CurrentTransactionMinute = 59;
                                                }
                                            }
                                            if (Button.Name == "-100")
                                            {
                                                if (CurrentTransactionMinute < 59)
                                                {
                                                    CurrentTransactionMinute++;
                                                }
                                                else
                                                {
                                                    CurrentTransactionMinute = 0;
                                                }
                                            }
                                        }
                                        if ((ActiveScreen.Name == "Report1ExpenseScreen") ||
                                            (ActiveScreen.Name == "Report1IncomeScreen")
                                            )
                                        {
                                            // The tabular report views scroll like the history
                                            // lists, but the index stays at 0 below seven entries
                                            // rather than five.
                                            if ((reportType == ReportType.General) || (reportType == ReportType.ByPercent))
                                            {
                                                CurrentReportIndex += Step;
                                                if (CurrentReportIndex < 0)
                                                {
                                                    CurrentReportIndex = 0;
                                                }
                                                if (CurrentReportIndex > CurrentReportSize - 1)
                                                {
                                                    CurrentReportIndex -= Step;
                                                }
                                                if (CurrentReportSize < 7)
                                                {
                                                    CurrentReportIndex = 0;
                                                }
                                            }
                                            if ((reportType == ReportType.Pie) || (reportType == ReportType.Hystogramm))
                                            {
                                                // For charts, a step with IsShortTap false starts
                                                // auto-rotation in the step's direction. A step with
                                                // IsShortTap true moves one slice, wrapping at both
                                                // ends of ReportList.
                                                if (IsShortTap == false)
                                                {
                                                    if (Step > 0)
                                                        ChartAutoRotateValue = 1;
                                                    if (Step < 0)
                                                        ChartAutoRotateValue = -1;
                                                    ChartRotateTimer.Enabled = true;
                                                }
                                                else
                                                {
                                                    int CurrentDirection = 0;
                                                    if (Step > 0)
                                                        CurrentDirection = 1;
                                                    if (Step < 0)
                                                        CurrentDirection = -1;
                                                    // Only the sign of Step is used. Example: with 4
                                                    // entries in ReportList, stepping back from index 0
                                                    // goes to 3, and forward from 3 returns to 0. With
                                                    // an empty ReportList the index ends at -1.
                                                    CurrentChartIndex += CurrentDirection;
                                                    if (CurrentChartIndex < 0)
                                                    {
                                                        CurrentChartIndex = ReportList.Count - 1;
                                                    }
                                                    if (CurrentChartIndex > ReportList.Count - 1)
                                                    {
                                                        CurrentChartIndex = 0;
                                                    }
                                                }
                                            }

                                        }
                                        if ((ActiveScreen.Name == "Report2ExpenseScreen") ||
                                            (ActiveScreen.Name == "Report2IncomeScreen")
                                            )
                                        {
                                            // Comparison reports scroll with the same clamp and
                                            // undo rules and stay at 0 below eight entries. The
                                            // matching report query is then rerun for the new
                                            // index.
                                            CurrentReportIndex += Step;
                                            if (CurrentReportIndex < 0)
                                            {
                                                CurrentReportIndex = 0;
                                            }
                                            if (CurrentReportIndex > CurrentReportSize - 1)
                                            {
                                                CurrentReportIndex -= Step;
                                            }
                                            if (CurrentReportSize < 8)
                                            {
                                                CurrentReportIndex = 0;
                                            }
                                            if (ActiveScreen.Name == "Report2ExpenseScreen")
                                            {
                                                GetExpenseReport2(GetReportAccountString());
                                            }
                                            if (ActiveScreen.Name == "Report2IncomeScreen")
                                            {
                                                GetIncomeReport2(GetReportAccountString());
                                            }
                                        }
                                        if ((ActiveScreen.Name == "ExportDate1YearSelectScreen") ||
                                            (ActiveScreen.Name == "ExportDate2YearSelectScreen")
                                           )
                                        {
                                            // Export years are clamped to the range 2000 to 3000.
                                            ExportYear += Step;
                                            if (ExportYear < 2000)
                                            {
                                                ExportYear = 2000;
                                            }
                                            if (ExportYear > 3000)
                                            {
                                                ExportYear = 3000;
                                            }
                                        }
                                        if ((ActiveScreen.Name == "Report1ExpenseDate1YearSelectScreen") ||
                                            (ActiveScreen.Name == "Report1ExpenseDate2YearSelectScreen") ||
                                            (ActiveScreen.Name == "Report1IncomeDate1YearSelectScreen") ||
                                            (ActiveScreen.Name == "Report1IncomeDate2YearSelectScreen") ||
                                            (ActiveScreen.Name == "HistoryExpenseDate1YearSelectScreen") ||
                                            (ActiveScreen.Name == "HistoryExpenseDate2YearSelectScreen") ||
                                            (ActiveScreen.Name == "HistoryIncomeDate1YearSelectScreen") ||
                                            (ActiveScreen.Name == "HistoryIncomeDate2YearSelectScreen")
                                           )
                                        {
                                            // Report and history years share the same 2000 to 3000
                                            // clamp.
                                            ReportYear += Step;
                                            if (ReportYear < 2000)
                                            {
                                                ReportYear = 2000;
                                            }
                                            if (ReportYear > 3000)
                                            {
                                                ReportYear = 3000;
                                            }
                                        }
                                        if ((ActiveScreen.Name == "Report1ExpenseDate1DaySelectScreen") ||
                                            (ActiveScreen.Name == "Report1ExpenseDate2DaySelectScreen") ||
                                            (ActiveScreen.Name == "Report1IncomeDate1DaySelectScreen") ||
                                            (ActiveScreen.Name == "Report1IncomeDate2DaySelectScreen") ||
                                            (ActiveScreen.Name == "HistoryExpenseDate1DaySelectScreen") ||
                                            (ActiveScreen.Name == "HistoryExpenseDate2DaySelectScreen") ||
                                            (ActiveScreen.Name == "HistoryIncomeDate1DaySelectScreen") ||
                                            (ActiveScreen.Name == "HistoryIncomeDate2DaySelectScreen")
                                           )
                                        {
                                            // The day is clamped to 1 through the length of
                                            // ReportMonth in ReportYear, so overshooting stops at
                                            // the edge instead of being undone. ReportMonth must
                                            // be 1 to 12 here, or DaysInMonth throws.
                                            ReportDay += Step;
                                            if (ReportDay < 1)
                                            {
                                                ReportDay = 1;
                                            }
                                            int DaysInMonth = DateTime.DaysInMonth(ReportYear, ReportMonth);
                                            if (ReportDay > DaysInMonth)
                                            {
                                                ReportDay = DaysInMonth;
                                            }
                                        }
                                        if ((ActiveScreen.Name == "ExportDate1DaySelectScreen") ||
                                            (ActiveScreen.Name == "ExportDate2DaySelectScreen")
                                           )
                                        {
                                            // Export days are clamped the same way against
                                            // ExportMonth in ExportYear.
                                            ExportDay += Step;
                                            if (ExportDay < 1)
                                            {
                                                ExportDay = 1;
                                            }
                                            int DaysInMonth = DateTime.DaysInMonth(ExportYear, ExportMonth);
                                            if (ExportDay > DaysInMonth)
                                            {
                                                ExportDay = DaysInMonth;
                                            }
                                        }
                                        if (
                                            (ActiveScreen.Name == "ReportExpenseYearSelectScreen") || 
                                            (ActiveScreen.Name == "ReportIncomeYearSelectScreen") ||
                                            (ActiveScreen.Name == "HistoryExpenseYearSelectScreen") ||
                                            (ActiveScreen.Name == "HistoryIncomeYearSelectScreen")
                                           )
                                        {
                                            // Year-only pickers rebuild the whole period at once.
                                            // ReportMonth 0 or less selects the full year.
                                            // Otherwise the range is that month from day 1
                                            // 00:00:00 to its last day 23:59:59. Example:
                                            // ReportMonth 4 ends on day 30.
                                            ReportYear += Step;
                                            if (ReportYear < 2000)
                                            {
                                                ReportYear = 2000;
                                            }
                                            if (ReportYear > 3000)
                                            {
                                                ReportYear = 3000;
                                            }
                                            if (ReportMonth <= 0)
                                            {
                                                ReportDate1 = new DateTime(ReportYear, 1, 1, 0, 0, 0);
                                                ReportDate2 = new DateTime(ReportYear, 12, 31, 23, 59, 59);
                                            }
                                            else
                                            {
                                                int DaysInMonth = DateTime.DaysInMonth(ReportYear, ReportMonth);
                                                // ReportDay is clamped to the month's length even
                                                // though the range built below starts on day 1.
                                                if (ReportDay > DaysInMonth)
                                                {
                                                    ReportDay = DaysInMonth;
                                                }
                                                ReportDate1 = new DateTime(ReportYear, ReportMonth, 1, 0, 0, 0);
                                                ReportDate2 = new DateTime(ReportYear, ReportMonth, DaysInMonth, 23, 59, 59);
                                            }
                                        }
                                        // Every screen that reaches this final else is redrawn,
                                        // including screens that matched none of the groups above.
                                        InvalidateScreen();
                                    }
                                }
                            }
                        }
                        break;



                    case ActionTypes.SetupSound:
                        {
                            // Each Setup* action changes one option, saves it right away with
                            // SaveOptions, and redraws.
                            DoPlaySound = !DoPlaySound;
                            SaveOptions();
                            InvalidateScreen();
                        }
                        break;
                    case ActionTypes.SetupReturn:
                        {
                            // Return mode cycles Menu, then Account, then Category, then Menu
                            // again. AddExpenseTransaction and AddIncomeTransaction use it to
                            // choose where to return.
                            switch (returnType)
                            {
                                case ReturnType.rtMenu:
                                    returnType = ReturnType.rtAccount;
                                    break;
                                case ReturnType.rtAccount:
                                    returnType = ReturnType.rtCategory;
                                    break;
                                case ReturnType.rtCategory:
                                    returnType = ReturnType.rtMenu;
                                    break;

                            }
                            SaveOptions();
                            InvalidateScreen();
                        }
                        break;
                    case ActionTypes.SetupAnimate:
                        {
                            DoAnimate = !DoAnimate;
                            SaveOptions();
                            InvalidateScreen();
                        }
                        break;
                    case ActionTypes.SetupBacklight:
                        {
                            DoBacklight = !DoBacklight;
                            SaveOptions();
                            InvalidateScreen();
                        }
                        break;
                    case ActionTypes.SetupBackup:
                        {
                            // Backup frequency cycles Day, then Week, then Month, then Day again.
                            switch (backupType)
                            {
                                case BackupType.btDay:
                                    backupType = BackupType.btWeek;
                                    break;
                                case BackupType.btWeek:
                                    backupType = BackupType.btMonth;
                                    break;
                                case BackupType.btMonth:
                                    backupType = BackupType.btDay;
                                    break;

                            }
                            SaveOptions();
                            InvalidateScreen();
                        }
                        break;
                    case ActionTypes.SetupScreen:
                        {
                            // The balance strip option applies only when the form is taller than
                            // ScreenHeight. Otherwise it is forced to wstNone. wstWhite also goes
                            // to wstNone, so taps move only between None and Balance.
                            if (this.Height > ScreenHeight)
                            {
                                switch (wideScreenType)
                                {
                                    case WideScreenType.wstNone:
                                        wideScreenType = WideScreenType.wstBalance;
                                        break;
                                    case WideScreenType.wstBalance:
                                        wideScreenType = WideScreenType.wstNone;
                                        break;
                                    case WideScreenType.wstWhite:
                                        wideScreenType = WideScreenType.wstNone;
                                        break;
                                }
                            }
                            else
                            {
                                wideScreenType = WideScreenType.wstNone;
                            }
                            // The whole form is invalidated rather than only the screen, because
                            // the strip below the screen changes as well.
                            NeedBotomPanelUpdate = true;
                            SaveOptions();
                            this.Invalidate();
                        }
                        break;
                    case ActionTypes.SetupVibro:
                        {
                            DoVibrate = !DoVibrate;
                            SaveOptions();
                            InvalidateScreen();
                        }
                        break;



                    case ActionTypes.ChangeComparableReportView:
                        {
                            // Switching between month and year comparison resets the scroll index,
                            // then reruns both the Size and data queries for the open comparison
                            // report.
                            switch (comparableReportType)
                            {
                                case ComparableReportType.Month:
                                    CurrentReportIndex = 0;
                                    comparableReportType = ComparableReportType.Year;
                                    break;
                                case ComparableReportType.Year:
                                    CurrentReportIndex = 0;
                                    comparableReportType = ComparableReportType.Month;
                                    break;
                            }

                            if (ActiveScreen.Name == "Report2ExpenseScreen")
                            {
                                string AccountFilter = GetReportAccountString();
                                GetExpenseReport2Size(AccountFilter);
                                GetExpenseReport2(AccountFilter);
                            }
                            if (ActiveScreen.Name == "Report2IncomeScreen")
                            {
                                string AccountFilter = GetReportAccountString();
                                GetIncomeReport2Size(AccountFilter);
                                GetIncomeReport2(AccountFilter);
                            }

                            InvalidateScreen();
                        }
                        break;
                    case ActionTypes.ChangeReportView:
                        {
                            // With IsShortTap false, the same button expands or collapses the
                            // report list. With IsShortTap true, it cycles the view: General, then
                            // ByPercent, then Pie, then Hystogramm, then General again. Scroll or
                            // chart indexes are reset on the way.
                            if (IsShortTap == false)
                            {
                                // Only a change between Expanded and Collapsed rebuilds the list
                                // with MakeReportList. Cycling the view type only redraws.
                                switch (reportMode)
                                {
                                    case ReportMode.Expanded:
                                        CurrentReportIndex = 0;
                                        CurrentChartIndex = 0;
                                        reportMode = ReportMode.Collapsed;
                                        MakeReportList();
                                        break;
                                    case ReportMode.Collapsed:
                                        CurrentReportIndex = 0;
                                        CurrentChartIndex = 0;
                                        reportMode = ReportMode.Expanded;
                                        MakeReportList();
                                        break;
                                }
                            }
                            else
                            {
                                switch (reportType)
                                {
                                    case ReportType.General:
                                        CurrentReportIndex = 0;
                                        reportType = ReportType.ByPercent;
                                        break;
                                    case ReportType.ByPercent:
                                        CurrentChartIndex = 0;
                                        reportType = ReportType.Pie;
                                        break;
                                    case ReportType.Pie:
                                        CurrentChartIndex = 0;
                                        reportType = ReportType.Hystogramm;
                                        break;
                                    case ReportType.Hystogramm:
                                        CurrentReportIndex = 0;
                                        reportType = ReportType.General;
                                        break;
                                }
                            }
                            InvalidateScreen();
                        }
                        break;
                    case ActionTypes.ExportAccount:
                        {
                            // The export account is taken from the button's Name, and the period
                            // picker is replaced by Button.NextScreen.
                            ExportAccount = Button.Name;
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ExportCurrentMonth:
                        {
                            // The start is today moved back Day - 1 days, which gives the 1st at
                            // 00:00:00. The end adds one month and subtracts one second, which
                            // gives 23:59:59 on the month's last day.
                            ExportDate1 = DateTime.Today.AddDays(-DateTime.Today.Day + 1);
                            ExportDate2 = DateTime.Today.AddDays(-DateTime.Today.Day + 1).AddMonths(1).AddSeconds(-1);

                            // The return target is ScreenPath[Count - 3], two entries below the
                            // current screen, with no fallback. The path must hold at least three
                            // entries here, or the indexer throws.
                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ExportLastMonth:
                        {
                            // The same month arithmetic applied one month earlier. The first of
                            // this month is found before moving back a month, so a shorter
                            // previous month cannot clamp the day.
                            ExportDate1 = DateTime.Today.AddDays(-DateTime.Today.Day + 1).AddMonths(-1);
                            // The end is one month after the start, minus one second.
                            ExportDate2 = ExportDate1.AddMonths(1).AddSeconds(-1);

                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ExportCurrentYear:
                        {
                            // The start of the year moves back Month - 1 months, then Day - 1
                            // days. January has 31 days, so the month step never clamps the day,
                            // and the day step always reaches January 1 at 00:00:00.
                            ExportDate1 = DateTime.Today.AddMonths(-DateTime.Today.Month + 1).AddDays(-DateTime.Today.Day + 1);
                            // The end is one year after the start, minus one second, which gives
                            // 31 December 23:59:59.
                            ExportDate2 = ExportDate1.AddYears(1).AddSeconds(-1);

                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ExportLastYear:
                        {
                            // Last year's range is the current year's start moved back one year,
                            // ending one second before the current year begins.
                            ExportDate1 = DateTime.Today.AddMonths(-DateTime.Today.Month + 1).AddDays(-DateTime.Today.Day + 1).AddYears(-1);
                            ExportDate2 = ExportDate1.AddYears(1).AddSeconds(-1);

                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ExportAllPeriod:
                        {
                            // Both export bounds are set to DateTime.Today, which is midnight.
                            ExportDate1 = DateTime.Today;
                            ExportDate2 = ExportDate1;

                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;


                    // The Report* and History* period actions share one body, since the history
                    // period pickers write the same ReportDate1 and ReportDate2 fields.
                    case ActionTypes.ReportExpenseCurrentMonth:
                    case ActionTypes.ReportIncomeCurrentMonth:
                    case ActionTypes.HistoryExpenseCurrentMonth:
                    case ActionTypes.HistoryIncomeCurrentMonth:
                        {
                            // The same month arithmetic as ExportCurrentMonth, written to the
                            // report fields.
                            ReportDate1 = DateTime.Today.AddDays(-DateTime.Today.Day + 1);
                            ReportDate2 = DateTime.Today.AddDays(-DateTime.Today.Day + 1).AddMonths(1).AddSeconds(-1);

                            // The report and history period pickers also return to
                            // ScreenPath[Count - 3] without a length check.
                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ReportExpenseLastMonth:
                    case ActionTypes.ReportIncomeLastMonth:
                    case ActionTypes.HistoryExpenseLastMonth:
                    case ActionTypes.HistoryIncomeLastMonth:
                        {
                            // Last month starts from the 1st of this month moved back one month.
                            // The end is one month later minus one second.
                            ReportDate1 = DateTime.Today.AddDays(-DateTime.Today.Day + 1).AddMonths(-1);
                            ReportDate2 = ReportDate1.AddMonths(1).AddSeconds(-1);

                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ReportExpenseCurrentYear:
                    case ActionTypes.ReportIncomeCurrentYear:
                    case ActionTypes.HistoryExpenseCurrentYear:
                    case ActionTypes.HistoryIncomeCurrentYear:
                        {
                            // This is the same year-start arithmetic as ExportCurrentYear, applied
                            // to ReportDate1 and ReportDate2.
                            ReportDate1 = DateTime.Today.AddMonths(-DateTime.Today.Month + 1).AddDays(-DateTime.Today.Day + 1);
                            ReportDate2 = ReportDate1.AddYears(1).AddSeconds(-1);

                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ReportExpenseLastYear:
                    case ActionTypes.ReportIncomeLastYear:
                    case ActionTypes.HistoryExpenseLastYear:
                    case ActionTypes.HistoryIncomeLastYear:
                        {
                            // Last year's report range mirrors ExportLastYear.
                            ReportDate1 = DateTime.Today.AddMonths(-DateTime.Today.Month + 1).AddDays(-DateTime.Today.Day + 1).AddYears(-1);
                            ReportDate2 = ReportDate1.AddYears(1).AddSeconds(-1);

                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ReportExpenseAllPeriod:
                    case ActionTypes.ReportIncomeAllPeriod:
                    case ActionTypes.HistoryExpenseAllPeriod:
                    case ActionTypes.HistoryIncomeAllPeriod:
                        {
                            // Both report bounds become today at midnight.
                            ReportDate1 = DateTime.Today;
                            ReportDate2 = ReportDate1;

                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;

                    case ActionTypes.ReportExpenseToday:
                    case ActionTypes.ReportIncomeToday:
                    case ActionTypes.HistoryExpenseToday:
                    case ActionTypes.HistoryIncomeToday:
                        {
                            // The range runs from today at 00:00:00 to today at 23:59:59, one
                            // second before the next midnight.
                            ReportDate1 = DateTime.Today.AddHours(-DateTime.Today.Hour).AddMinutes(-DateTime.Today.Minute).AddSeconds(-DateTime.Today.Second);
                            ReportDate2 = ReportDate1.AddDays(1).AddSeconds(-1);

                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ExportToday:
                        {
                            // Export uses the same single-day range as the report Today actions.
                            ExportDate1 = DateTime.Today.AddHours(-DateTime.Today.Hour).AddMinutes(-DateTime.Today.Minute).AddSeconds(-DateTime.Today.Second);
                            ExportDate2 = ExportDate1.AddDays(1).AddSeconds(-1);

                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 3]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;

                    case ActionTypes.TransferAccount:
                        {
                            // The transfer target is the button's Name. When the next screen is
                            // TransferScreen, the account-picker state is reset to MakeScreen and
                            // OperationsScreen, as PreviousScreen does.
                            TransferAccount = Button.Name;
                            if (Button.NextScreen == "TransferScreen")
                            {
                                CurrentAccountActionType = ActionTypes.MakeScreen;
                                CurrentNextScreen = "OperationsScreen";
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.ReportAccount:
                        {
                            // The button named "0" selects every account in AccountsRootItem,
                            // replacing the list, and leaves the picker.
                            if (Button.Name == "0")
                            {
                                Accounts.Clear();
                                for (int i = 0; i < AccountsRootItem.Items.Count; i++)
                                {
                                    Accounts.Add(AccountsRootItem.Items[i].ID.ToString());
                                }
                                ScreenClass Scr = LoadScreen(Button.NextScreen);
                                if (Scr != null)
                                {
                                    DeleteScreenFromPath(ActiveScreen, Scr);
                                    NextScreen = Scr;
                                    NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                                }
                            }
                            else
                            {
                                // Other buttons toggle one account ID string in Accounts and mark
                                // the button Selected to match, staying on the picker. Example:
                                // tapping account 5 twice adds "5" and then removes it.
                                if (Accounts.IndexOf(Button.Name) != -1)
                                {
                                    Accounts.Remove(Button.Name);
                                    Button.Selected = false;
                                }
                                else
                                {
                                    Accounts.Add(Button.Name);
                                    Button.Selected = true;
                                }
                                // The picker is rebuilt in place so the selection marks redraw
                                // without a screen change.
                                ActiveBitmap = ActiveScreen.GetScreen(); MakeContentScreen(ActiveBitmap, ActiveScreen);
                                InvalidateScreen();
                            }
                        }
                        break;
                    case ActionTypes.SetDefaultAccount:
                        {
                            // Tapping the current default clears it to "0", and tapping another
                            // account makes that account the default.
                            if (DefaultAccount == Button.Name)
                            {
                                DefaultAccount = "0";
                            }
                            else
                            {
                                DefaultAccount = Button.Name;
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            // Options are saved whether or not the next screen loads.
                            SaveOptions();
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.TransferRate:
                        {
                            // The typed rate is stored as text in TransferRate. Once it differs
                            // from the "_Not_defined" word, TransferDigitsScreen and the Transfer
                            // action accept input.
                            TransferRate = ActiveScreen.ScreenValue;
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.Transfer:
                        {
                            // A transfer needs both a rate and a target account. MakeTransfer gets
                            // CurrentTransactionValue and the value on this screen. A false result
                            // leaves the screen as it is, with no message.
                            if ((TransferRate != GetWord("_Not_defined")) && (TransferAccount != ""))
                            {
                                if (MakeTransfer(CurrentTransactionValue, ActiveScreen.ScreenValue))
                                {
                                    ScreenClass Scr = LoadScreen(Button.NextScreen);
                                    if (Scr != null)
                                    {
                                        DeleteScreenFromPath(ActiveScreen, Scr);
                                        NextScreen = Scr;
                                        NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                                    }
                                }
                            }
                        }
                        break;
                    case ActionTypes.Backup:
                        {
                            // Backup, Restore and ExportToXML only flag the work here: DoWait is
                            // set, the kind of work is recorded in longOpertionType, and
                            // LongOperationTimer is started.
                            DoWait = true;
                            longOpertionType = LongOpertionType.lotBackup;
                            LongOperationTimer.Enabled = true;
                        }
                        break;
                    case ActionTypes.Restore:
                        {
                            // Restore uses the same timer hand-off as Backup, with lotRestore
                            // recorded.
                            DoWait = true;
                            longOpertionType = LongOpertionType.lotRestore;
                            LongOperationTimer.Enabled = true;
                        }
                        break;
                    case ActionTypes.DeleteRestorePoint:
                        {
                            // The screen changes only after a successful delete. On failure an
                            // error screen opens and the user stays on the current screen.
                            if (DeleteRestorePoint() == true)
                            {
                                ScreenClass Scr = LoadScreen(Button.NextScreen);
                                if (Scr != null)
                                {
                                    DeleteScreenFromPath(ActiveScreen, Scr);
                                    NextScreen = Scr;
                                    NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                                }
                            }
                            else
                            {
                                MakeMiscScreen(MiscScreenType.mstError, GetWord("_Restore_message3"));
                            }
                        }
                        break;

                    case ActionTypes.EmptyAccount:
                        {
                            // MakeEmpty gets CurrentAccount and the typed value, and the screen
                            // changes only when it returns true.
                            if (MakeEmpty(CurrentAccount, ActiveScreen.ScreenValue) == true)
                            {
                                ScreenClass Scr = LoadScreen(Button.NextScreen);
                                if (Scr != null)
                                {
                                    DeleteScreenFromPath(ActiveScreen, Scr);
                                    NextScreen = Scr;
                                    NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                                }
                            }
                        }
                        break;
                    case ActionTypes.Article:
                        {
                            // Category pickers for reports set the filter ID from the button's
                            // Name and the display name from GetCategoryName. IndexOf matches the
                            // text anywhere in the screen name, so any screen name containing
                            // "IncomeArticles" counts.
                            if (ActiveScreen.Name.IndexOf("IncomeArticles") != -1)
                            {
                                IncomeReportCategoryID = Button.Name;
                                IncomeReportCategory = GetCategoryName(IncomeReportCategoryID, "Income");
                            }
                            if (ActiveScreen.Name.IndexOf("ExpenseArticles") != -1)
                            {
                                ExpenseReportCategoryID = Button.Name;
                                ExpenseReportCategory = GetCategoryName(ExpenseReportCategoryID, "Expense");
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.Year:
                        {
                            // A year button only moves on to Button.NextScreen. The year value
                            // itself is changed by UpDown.
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.Day:
                        {
                            // The day screen writes the finished bound: start bounds at 00:00:00
                            // and end bounds at 23:59:59. The stored year, month and day must form
                            // a valid date, or the DateTime constructor throws.
                            if (Button.NextScreen == "ExportDate1DaySelectScreen")
                            {
                                ExportDate1 = new System.DateTime(ExportYear, ExportMonth, ExportDay, 0, 0, 0);
                            }
                            if (Button.NextScreen == "ExportDate2DaySelectScreen")
                            {
                                ExportDate2 = new System.DateTime(ExportYear, ExportMonth, ExportDay, 23, 59, 59);
                            }
                            if ((Button.NextScreen == "Report1ExpenseDate1DaySelectScreen") || (Button.NextScreen == "Report1IncomeDate1DaySelectScreen"))
                            {
                                ReportDate1 = new System.DateTime(ReportYear, ReportMonth, ReportDay, 0, 0, 0);
                            }
                            if ((Button.NextScreen == "Report1ExpenseDate2DaySelectScreen") || (Button.NextScreen == "Report1IncomeDate2DaySelectScreen"))
                            {
                                ReportDate2 = new System.DateTime(ReportYear, ReportMonth, ReportDay, 23, 59, 59);
                            }
                            if ((Button.NextScreen == "HistoryExpenseDate1DaySelectScreen") || (Button.NextScreen == "HistoryIncomeDate1DaySelectScreen"))
                            {
                                ReportDate1 = new System.DateTime(ReportYear, ReportMonth, ReportDay, 0, 0, 0);
                            }
                            if ((Button.NextScreen == "HistoryExpenseDate2DaySelectScreen") || (Button.NextScreen == "HistoryIncomeDate2DaySelectScreen"))
                            {
                                ReportDate2 = new System.DateTime(ReportYear, ReportMonth, ReportDay, 23, 59, 59);
                            }

                            // The return target is ScreenPath[Count - 4], read without a length
                            // check, so at least four entries must be on the path.
                            string ScreenName = ((ScreenPathItem)ScreenPath[ScreenPath.Count - 4]).ScreenName;
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.Month:
                        {
                            // The month number is the button's Name. For day pickers, the day is
                            // clamped to the new month and the day screen is pushed, with
                            // ScreenChangeMode 1. Example: day 31 with month 4 becomes 30.
                            if ((Button.NextScreen == "ExportDate1DaySelectScreen") || (Button.NextScreen == "ExportDate2DaySelectScreen"))
                            {
                                ExportMonth = System.Convert.ToInt32(Button.Name);
                                ScreenChangeMode = 1;
                                if (ExportDay > DateTime.DaysInMonth(ExportYear, ExportMonth))
                                {
                                    ExportDay = DateTime.DaysInMonth(ExportYear, ExportMonth);
                                }
                            }
                            if ((Button.NextScreen == "Report1ExpenseDate1DaySelectScreen") || (Button.NextScreen == "Report1ExpenseDate2DaySelectScreen") || (Button.NextScreen == "Report1IncomeDate1DaySelectScreen") || (Button.NextScreen == "Report1IncomeDate2DaySelectScreen") || (Button.NextScreen == "HistoryExpenseDate1DaySelectScreen") || (Button.NextScreen == "HistoryExpenseDate2DaySelectScreen") || (Button.NextScreen == "HistoryIncomeDate1DaySelectScreen") || (Button.NextScreen == "HistoryIncomeDate2DaySelectScreen"))
                            {
                                ReportMonth = System.Convert.ToInt32(Button.Name);
                                ScreenChangeMode = 1;
                                if (ReportDay > DateTime.DaysInMonth(ReportYear, ReportMonth))
                                {
                                    ReportDay = DateTime.DaysInMonth(ReportYear, ReportMonth);
                                }
                            }
                            // For setup screens, month 0 selects the whole of ReportYear. Any
                            // other month gives that month's full range. ScreenChangeMode is set
                            // to -1.
                            if ((Button.NextScreen == "Report1IncomeSetupScreen") || (Button.NextScreen == "Report1ExpenseSetupScreen") || (Button.NextScreen == "IncomeHistorySetupScreen") || (Button.NextScreen == "ExpenseHistorySetupScreen"))
                            {
                                ReportMonth = System.Convert.ToInt32(Button.Name);
                                if (ReportMonth == 0)
                                {
                                    ReportDate1 = new DateTime(ReportYear, 1, 1, 0, 0, 0);
                                    ReportDate2 = new DateTime(ReportYear, 12, 31, 23, 59, 59);
                                }
                                else
                                {
                                    int DaysInMonth = DateTime.DaysInMonth(ReportYear, ReportMonth);
                                    ReportDate1 = new DateTime(ReportYear, ReportMonth, 1, 0, 0, 0);
                                    ReportDate2 = new DateTime(ReportYear, ReportMonth, DaysInMonth, 23, 59, 59);
                                }
                                ScreenChangeMode = -1;
                            }
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                // Setup targets replace the month picker on the path, and day
                                // pickers are pushed. For any other target the path is left
                                // unchanged, and ScreenChangeMode keeps whatever value it had
                                // before.
                                if ((Button.NextScreen == "Report1IncomeSetupScreen") || (Button.NextScreen == "Report1ExpenseSetupScreen") || (Button.NextScreen == "IncomeHistorySetupScreen") || (Button.NextScreen == "ExpenseHistorySetupScreen"))
                                {
                                    DeleteScreenFromPath(ActiveScreen, Scr);
                                }
                                if ((Button.NextScreen == "ExportDate1DaySelectScreen") || (Button.NextScreen == "ExportDate2DaySelectScreen") || (Button.NextScreen == "Report1ExpenseDate1DaySelectScreen") || (Button.NextScreen == "Report1ExpenseDate2DaySelectScreen") || (Button.NextScreen == "Report1IncomeDate1DaySelectScreen") || (Button.NextScreen == "Report1IncomeDate2DaySelectScreen") || (Button.NextScreen == "HistoryExpenseDate1DaySelectScreen") || (Button.NextScreen == "HistoryExpenseDate2DaySelectScreen") || (Button.NextScreen == "HistoryIncomeDate1DaySelectScreen") || (Button.NextScreen == "HistoryIncomeDate2DaySelectScreen"))
                                {
                                    AddScreenToPath(Scr, Button);
                                }

                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen();
                                MakeContentScreen(NextBitmap, NextScreen);
                                OpenScreen(this.ScreenChangeMode);
                            }
                        }
                        break;
                    case ActionTypes.ExportToXML:
                        {
                            DoWait = true;
                            longOpertionType = LongOpertionType.lotExport;
                            LongOperationTimer.Enabled = true;
                        }
                        break;
                    case ActionTypes.AddExpenseTransaction:
                        {
                            // The amount captured when the comment screen opened is saved with a
                            // "-" in front, and the comment is the text on this screen.
                            AddTransaction(CurrentAccount, CurrentTransactionArticle, "-" + CurrentTransactionValue, ActiveScreen.ScreenValue, false);
                            string ScreenName = "";
                            // The return target follows returnType: the main menu, the expense
                            // account picker, or the root expense category page
                            // "ExpenseArticles0:0".
                            if (returnType == ReturnType.rtMenu)
                            {
                                ScreenName = "MainMenuScreen";
                            }
                            if (returnType == ReturnType.rtAccount)
                            {
                                ScreenName = "ExpenseAccountScreen";
                            }
                            if (returnType == ReturnType.rtCategory)
                            {
                                ScreenName = "ExpenseArticles0:0";
                            }
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.AddIncomeTransaction:
                        {
                            // Income is saved unsigned, with true as the last argument where
                            // expenses pass false.
                            AddTransaction(CurrentAccount, CurrentTransactionArticle, CurrentTransactionValue, ActiveScreen.ScreenValue, true);
                            string ScreenName = "";
                            if (returnType == ReturnType.rtMenu)
                            {
                                ScreenName = "MainMenuScreen";
                            }
                            if (returnType == ReturnType.rtAccount)
                            {
                                ScreenName = "IncomeAccountScreen";
                            }
                            if (returnType == ReturnType.rtCategory)
                            {
                                ScreenName = "IncomeArticles0:0";
                            }
                            // Article "0" always returns to the main menu, overriding returnType.
                            if (CurrentTransactionArticle == "0")
                            {
                                ScreenName = "MainMenuScreen";
                            }
                            ScreenClass Scr = LoadScreen(ScreenName);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.AddDepositeTransaction:
                        {
                            // Deposits are saved through AddDepositeTransaction with a "-" in
                            // front of the amount.
                            AddDepositeTransaction(CurrentAccount, CurrentTransactionArticle, "-" + CurrentTransactionValue, ActiveScreen.ScreenValue);
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                    case ActionTypes.AddDebtTransaction:
                        {
                            // Debt sign comes from the article: "2" is saved negative, "3"
                            // positive, and any other article saves "0".
                            string Value = "0";
                            if (CurrentTransactionArticle == "2")
                            {
                                Value = "-" + CurrentTransactionValue;
                            }
                            if (CurrentTransactionArticle == "3")
                            {
                                Value = "" + CurrentTransactionValue;
                            }

                            AddDepositeTransaction(CurrentAccount, CurrentTransactionArticle, Value, ActiveScreen.ScreenValue);
                            ScreenClass Scr = LoadScreen(Button.NextScreen);
                            if (Scr != null)
                            {
                                DeleteScreenFromPath(ActiveScreen, Scr);
                                NextScreen = Scr;
                                NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen); OpenScreen(-1);
                            }
                        }
                        break;
                }
                // Runs after the switch for every button on the calculator. With IsShortTap false,
                // "c" or "x" also clears the path and opens the main menu.
                if (ActiveScreen.Name == "CalcScreen")
                {
                    if ((Button.Name == "c") || (Button.Name == "x"))
                    {
                        if (IsShortTap == false)
                        {
                            ScreenPath.Clear();
                            NextScreen = LoadScreen("MainMenuScreen");
                            NextBitmap = NextScreen.GetScreen(); MakeContentScreen(NextBitmap, NextScreen);
                            OpenScreen(-1);
                        }
                    }
                }
                // A tap that hit a button never reaches the balance-strip check below.
                return;
            }
            // Only the wstBalance layout on a form taller than ScreenHeight has a strip to tap.
            if (wideScreenType == WideScreenType.wstBalance)
            {
                if (this.Height > ScreenHeight)
                {
                    // e.Y is multiplied by ScaleKoeff before it is compared with ScreenHeight.
                    // Example: with ScaleKoeff 2 and ScreenHeight 320, a Y above 160 counts as a
                    // strip tap.
                    if (e.Y * ScaleKoeff > ScreenHeight)
                    {
                        try
                        {
                            // The loop finds CurrentScreenAccountID in AccountsRootItem and moves
                            // to the next account, wrapping to the first. An ID that is not found
                            // starts from index 0, so the second account shows next. Example: IDs
                            // 3, 7, 9 with current 9 wrap to 3.
                            int Index = 0;
                            for (int i = 0; i < AccountsRootItem.Items.Count; i++)
                            {
                                if (AccountsRootItem.Items[i].ID == CurrentScreenAccountID)
                                {
                                    Index = i;
                                    break;
                                }
                            }
                            Index++;
                            if (Index > AccountsRootItem.Items.Count - 1)
                            {
                                Index = 0;
                            }
                            CurrentScreenAccountID = AccountsRootItem.Items[Index].ID;
                        }
                        catch
                        {
                            // With no accounts, reading Items[0] throws, and the catch sets the
                            // shown account to 0.
                            CurrentScreenAccountID = 0;
                        }
                        // The strip is marked for rebuild and the whole form invalidated, as
                        // SetupScreen does, since the strip lies below the screen area.
                        NeedBotomPanelUpdate = true;
                        this.Invalidate();
                    }
                }
            }
        }
    }
}
