/*
 * Builds the form's menu screens as ScreenClass objects filled with ScreenButton entries, and
 * loads the list of selectable PNG images. The password and expense-entry screens use fixed
 * coordinates. The currency, account, expense-category and income-category screens read a page
 * number, and for the hierarchical lists a parent ID, from the screen name itself. They show six
 * entries per page and write the next parent and page into each drill-down or More button's
 * NextScreen, so any page can be rebuilt from its name alone. These list makers read the shared
 * account and category trees plus selection state such as CurrentAccount, DefaultAccount and
 * Accounts, and they call ArrangeButtons last. Every maker except MakeEnterExpenseScreen catches
 * any exception and returns null.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MobileEconomist
{
  internal partial class MainForm : System.Windows.Forms.Form
  {
    #region Screen Makers

    /// <summary>
    /// Builds a keypad screen with fixed coordinates and no call to ArrangeButtons. The digit keys
    /// form a three-column grid with 52 pixels between column starts (47, 99, 151) and 45 between
    /// row starts (83 to 218). The screen's value starts as an empty string.
    /// </summary>
    private ScreenClass MakePasswordScreen(string ScreenName, ActionTypes actionType, string NextScreen)
    {
      try
      {
        // ExePath is handed to every ScreenClass built in this file.
        ScreenClass screen = new ScreenClass(ExePath);
        screen.Name = ScreenName;
        screen.ScreenValue = "";

        // A disabled, unnamed background button covers the whole pad, from 33,24 to 206,269. It is
        // added first, so it is the first entry in Buttons.
        ScreenButton xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p.png";
        xButton.Text = "";
        xButton.Name = "";
        xButton.Enabled = false;
        xButton.DigitDraw = false;
        xButton.BoundsRect.X = 33;
        xButton.BoundsRect.Y = 24;
        xButton.BoundsRect.Width = 173;
        xButton.BoundsRect.Height = 245;
        xButton.ActionType = ActionTypes.None;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        // A disabled display strip named "Value" sits across the top of the pad at the full keypad
        // width (47 to 192). It is the only non-digit button given a name.
        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p0.png";
        xButton.Text = "";
        xButton.Name = "Value";
        xButton.Enabled = false;
        xButton.DigitDraw = false;
        xButton.BoundsRect.X = 47;
        xButton.BoundsRect.Y = 38;
        xButton.BoundsRect.Width = 145;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.None;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        // Every digit key gets the digit as both Name and Text, ActionType Digit and DigitDraw
        // true. Only its position changes from key to key.
        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p1.png";
        xButton.Text = @"1";
        xButton.Name = "1";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 47;
        xButton.BoundsRect.Y = 83;
        xButton.BoundsRect.Width = 41;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Digit;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p1.png";
        xButton.Text = @"2";
        xButton.Name = "2";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 99;
        xButton.BoundsRect.Y = 83;
        xButton.BoundsRect.Width = 41;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Digit;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p1.png";
        xButton.Text = @"3";
        xButton.Name = "3";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 151;
        xButton.BoundsRect.Y = 83;
        xButton.BoundsRect.Width = 41;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Digit;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p1.png";
        xButton.Text = @"4";
        xButton.Name = "4";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 47;
        xButton.BoundsRect.Y = 128;
        xButton.BoundsRect.Width = 41;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Digit;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p1.png";
        xButton.Text = @"5";
        xButton.Name = "5";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 99;
        xButton.BoundsRect.Y = 128;
        xButton.BoundsRect.Width = 41;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Digit;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p1.png";
        xButton.Text = @"6";
        xButton.Name = "6";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 151;
        xButton.BoundsRect.Y = 128;
        xButton.BoundsRect.Width = 41;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Digit;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p1.png";
        xButton.Text = @"7";
        xButton.Name = "7";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 47;
        xButton.BoundsRect.Y = 173;
        xButton.BoundsRect.Width = 41;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Digit;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p1.png";
        xButton.Text = @"8";
        xButton.Name = "8";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 99;
        xButton.BoundsRect.Y = 173;
        xButton.BoundsRect.Width = 41;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Digit;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p1.png";
        xButton.Text = @"9";
        xButton.Name = "9";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 151;
        xButton.BoundsRect.Y = 173;
        xButton.BoundsRect.Width = 41;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Digit;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        // Zero sits alone in the first column of the bottom row. The rest of that row is given to
        // the exit key.
        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p1.png";
        xButton.Text = @"0";
        xButton.Name = "0";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 47;
        xButton.BoundsRect.Y = 218;
        xButton.BoundsRect.Width = 41;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Digit;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);

        // The exit key is 93 wide starting at X 101, so it ends at 194 and spans the second and
        // third columns. Its caption comes from GetWord("_Exit"), and it uses ActionType Cancel
        // with no NextScreen.
        xButton = new ScreenButton(screen);
        xButton.Image = @"Images\System\p3.png";
        xButton.Text = GetWord("_Exit");
        xButton.Name = "";
        xButton.Enabled = true;
        xButton.DigitDraw = true;
        xButton.BoundsRect.X = 101;
        xButton.BoundsRect.Y = 218;
        xButton.BoundsRect.Width = 93;
        xButton.BoundsRect.Height = 37;
        xButton.ActionType = ActionTypes.Cancel;
        xButton.NextScreen = "";
        screen.Buttons.Add(xButton);
        return screen;
      }
      catch
      {
        // Any exception during construction produces null instead of a screen, so callers must
        // handle a null result.
        return null;
      }
    }

    /// <summary>
    /// Lists the distinct currency tags found on top-level accounts, six per page. The page comes
    /// from the number after "CurrencySelectScreen" in the name. For example,
    /// "CurrencySelectScreen1" gives page 1.
    /// </summary>
    private ScreenClass MakeCurrencySelectScreen(string ScreenName, string NextScreen)
    {
      try
      {
        ScreenClass screen = new ScreenClass(ExePath);
        screen.Name = ScreenName;
        // Only the direct children of AccountsRootItem are scanned, so tags on nested accounts are
        // not collected.
        ArrayList Currencies = new ArrayList();
        for (int i = 0; i < AccountsRootItem.Items.Count; i++)
        {
          Item item = AccountsRootItem.Items[i];
          // ArrayList.IndexOf compares with Equals, so a repeated tag is skipped and tags keep the
          // order in which they are first seen. If a tag is null, the ToString calls below throw,
          // and the catch returns null.
          if (Currencies.IndexOf(item.Tag) != -1)
            continue;
          Currencies.Add(item.Tag);
        }
        // If nothing numeric follows the prefix, including an empty remainder, Convert.ToInt32
        // throws and the method returns null.
        int page = Convert.ToInt32(ScreenName.Replace("CurrencySelectScreen", ""));
        int j = 0;
        for (int i = 0; i < Currencies.Count; i++)
        {
          // Keeps indices page*6 through page*6+5, which is six per page. For example, page 1 shows
          // currencies 6 to 11.
          if (i > (page * 6 - 1) && i <= (page * 6 - 1 + 6))
          {
            // Each currency button uses the tag text as both Name and Caption. Every currency
            // button leads to the same NextScreen supplied by the caller.
            ScreenButton xButton = new ScreenButton(screen);
            xButton.Name = Currencies[i].ToString();
            xButton.ActionType = ActionTypes.MakeScreen;
            xButton.AutoPosButton = false;
            xButton.Text = Currencies[i].ToString();
            xButton.Image = @"Images\System\ExitLogo.png";
            xButton.DigitDraw = false;
            // The last assignment wins, so these buttons are auto-positioned. Only their width and
            // height are set here, and no X or Y.
            xButton.AutoPosButton = true;
            xButton.NextScreen = NextScreen;
            xButton.BoundsRect.Width = 72;
            xButton.BoundsRect.Height = 90;
            screen.Buttons.Add(xButton);
            j++;
            continue;
          }
        }
        // Back is centred at X 88 when it is the only bottom button.
        ScreenButton zButton = new ScreenButton(screen);
        zButton.ActionType = ActionTypes.PreviousScreen;
        zButton.Image = @"Images\System\Back.png";
        zButton.Text = GetWord("_Back");
        zButton.BoundsRect.X = 88;
        zButton.BoundsRect.Y = 203;
        zButton.BoundsRect.Width = 72;
        zButton.BoundsRect.Height = 90;
        screen.Buttons.Add(zButton);
        // More appears only if some currency lies past index page*6+5. For example, with 13
        // currencies, page 1 shows indices 6 to 11, 12 < 13 holds, and More leads to
        // "CurrencySelectScreen2", which shows index 12.
        if ((page * 6 + 6) < Currencies.Count)
        {
          ScreenButton xButton = new ScreenButton(screen);
          xButton.ActionType = ActionTypes.MakeScreen;
          xButton.Image = @"Images\System\More.png";
          xButton.Text = GetWord("_More");
          // Once a More button is added, Back moves left to X 32 and More takes X 136 on the same
          // row.
          zButton.BoundsRect.X = 32;
          xButton.BoundsRect.X = 136;
          xButton.BoundsRect.Y = 203;
          xButton.BoundsRect.Width = 72;
          xButton.BoundsRect.Height = 90;
          xButton.NextScreen = "CurrencySelectScreen" + (page + 1).ToString();
          screen.Buttons.Add(xButton);
        }
        // ArrangeButtons runs after every button has been added, so buttons appended later would
        // be left out of its pass.
        ArrangeButtons(screen);
        return screen;
      }
      catch
      {
        return null;
      }

    }

    /// <summary>
    /// Lists the children of one account, or of the root, six per page. The name has the form
    /// "AccountsScreen&lt;parentId&gt;:&lt;page&gt;". For example, "AccountsScreen12:1" leaves
    /// "12:1", with the colon at 2, parentId 12 and page 1.
    /// </summary>
    private ScreenClass MakeAccountsScreen(string ScreenName, ActionTypes actionType, string NextScreen)
    {
      try
      {
        string parentAndPage = ScreenName.Replace("AccountsScreen", "");
        int page = 0, parentId=0;
        Item parentItem = null;
        // Without a colon, IndexOf returns -1, Substring(0, -1) throws, and the method returns
        // null.
        int colonPos = parentAndPage.IndexOf(":");
        parentId = Convert.ToInt32(parentAndPage.Substring(0, colonPos));
        if (parentId != 0)
        {
          // The lookup searches only the direct children of AccountsRootItem. A parentId of 0
          // skips the search and always selects the root.
          for (int i = 0; i < AccountsRootItem.Items.Count; i++)
          {
            if (AccountsRootItem.Items[i].ID == parentId)
            {
              parentItem = AccountsRootItem.Items[i];
              break;
            }
          }
          page = Convert.ToInt32(parentAndPage.Substring(colonPos + 1, parentAndPage.Length - colonPos - 1));
        }
        // If no top-level account has ID parentId, the root list is shown instead, but the page number
        // from the name is kept.
        if (parentItem == null)
        {
          parentItem = AccountsRootItem;
          page = Convert.ToInt32(parentAndPage.Substring(colonPos + 1, parentAndPage.Length - colonPos - 1));
        }
        ScreenClass AccountsScreen = new ScreenClass(ExePath);
        AccountsScreen.Name = ScreenName;
        // Paging here uses the raw child index with no Deleted check, unlike the category screens.
        for (int i = 0; i < parentItem.Items.Count; i++)
        {
          if (i > (page * 6 - 1) && i <= (page * 6 - 1 + 6))
          {
            ScreenButton xButton = new ScreenButton(AccountsScreen);
            xButton.AutoPosButton = true;
            // At the root a button's Name is just the child ID. Below a parent it is
            // "parentId-childId", for example "12-34".
            if (parentId == 0)
              xButton.Name = parentItem.Items[i].ID.ToString();
            else
              xButton.Name = parentId.ToString() + "-" + parentItem.Items[i].ID.ToString();
            // For the transfer flow, the child whose ID string equals CurrentAccount is shown
            // disabled.
            if (NextScreen == "TransferScreen")
            {
              if (CurrentAccount == parentItem.Items[i].ID.ToString())
                xButton.Enabled = false;
            }
            // When picking the default account, the button whose ID string equals DefaultAccount
            // starts selected.
            if (actionType == ActionTypes.SetDefaultAccount)
            {
              if (DefaultAccount == parentItem.Items[i].ID.ToString())
                xButton.Selected = true;
            }

            // For report selection, every child whose ID string is found in Accounts is marked
            // selected, so several buttons can be highlighted at once.
            if (actionType == ActionTypes.ReportAccount)
            {
              if (Accounts.IndexOf(parentItem.Items[i].ID.ToString()) != -1)
                xButton.Selected = true;
            }

            xButton.Text = parentItem.Items[i].Text;
            // Account images are always taken relative to the Images folder. Category images can
            // also come from the pack folder.
            xButton.Image = @"Images\" + parentItem.Items[i].Image;
            xButton.BoundsRect.Width = 72;
            xButton.BoundsRect.Height = 90;
            xButton.item = parentItem.Items[i];
            // A child with sub-accounts drills down to page 0 of its own list. Only childless
            // accounts carry the caller's actionType and NextScreen.
            if (parentItem.Items[i].Items.Count > 0)
            {
              xButton.ActionType = ActionTypes.MakeScreen;
              xButton.NextScreen = "AccountsScreen" + parentItem.Items[i].ID.ToString() + ":" + "0";
            }
            else
            {
              xButton.ActionType = actionType;
              xButton.NextScreen = NextScreen;
            }
            AccountsScreen.Buttons.Add(xButton);
            continue;
          }
        }
        // Back starts centred at X 88. Each branch below that adds a second bottom button first
        // moves Back to X 32.
        ScreenButton zButton = new ScreenButton(AccountsScreen);
        zButton.ActionType = ActionTypes.PreviousScreen;
        zButton.Image = @"Images\System\Back.png";
        zButton.Text = GetWord("_Back");
        zButton.BoundsRect.X = 88;
        zButton.BoundsRect.Y = 203;
        zButton.BoundsRect.Width = 72;
        zButton.BoundsRect.Height = 90;
        AccountsScreen.Buttons.Add(zButton);
        // Each of the following branches compares NextScreen with a different name, so at most one
        // of them runs. The All variants are added only when the parent has more than one child.
        if ((NextScreen == "ReportsMainScreen") && (parentItem.Items.Count > 1))
        {
          zButton.BoundsRect.X = 32;
          zButton.BoundsRect.X = 32;

          zButton = new ScreenButton(AccountsScreen);
          zButton.Image = @"Images\System\All.png";
          zButton.Text = GetWord("_All");
          // The All button uses the Name "0" with the caller's action, which stands apart from
          // every real child ID.
          zButton.Name = @"0";
          zButton.BoundsRect.X = 136;
          zButton.BoundsRect.Y = 203;
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          zButton.ActionType = actionType;
          zButton.NextScreen = NextScreen;
          AccountsScreen.Buttons.Add(zButton);

        }
        // The new-account button is added whatever the child count is. It carries the current
        // parent item to NewAccountScreen.
        if (NextScreen == "AccountEditScreen")
        {
          zButton.BoundsRect.X = 32;

          zButton = new ScreenButton(AccountsScreen);
          zButton.Image = @"Images\System\NewAccount.png";
          zButton.Text = GetWord("_NewAccount");
          zButton.BoundsRect.X = 136;
          zButton.BoundsRect.Y = 203;
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          zButton.item = parentItem;
          zButton.ActionType = ActionTypes.MakeScreen;
          zButton.NextScreen = "NewAccountScreen";
          AccountsScreen.Buttons.Add(zButton);

        }
        if ((NextScreen == "DataExportScreen") && (parentItem.Items.Count>1))
        {
          zButton.BoundsRect.X = 32;

          zButton = new ScreenButton(AccountsScreen);
          zButton.Image = @"Images\System\All.png";
          zButton.Text = GetWord("_All");
          zButton.Name = @"0";
          zButton.BoundsRect.X = 136;
          zButton.BoundsRect.Y = 203;
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          zButton.ActionType = actionType;
          zButton.NextScreen = NextScreen;
          AccountsScreen.Buttons.Add(zButton);

        }

        // This is the same All button as in the report and export branches, here for the history
        // flow.
        if ((NextScreen == "HistoryMainScreen") && (parentItem.Items.Count > 1))
        {
          zButton.BoundsRect.X = 32;

          zButton = new ScreenButton(AccountsScreen);
          zButton.Image = @"Images\System\All.png";
          zButton.Text = GetWord("_All");
          zButton.Name = @"0";
          zButton.BoundsRect.X = 136;
          zButton.BoundsRect.Y = 203;
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          zButton.ActionType = actionType;
          zButton.NextScreen = NextScreen;
          AccountsScreen.Buttons.Add(zButton);

        }

        // Same rule as the currency screen: More appears only when items remain beyond index
        // page*6+5. The next page keeps the same parentId.
        if ((page * 6 + 6) < parentItem.Items.Count)
        {
          // The More button sets no coordinates and leaves AutoPosButton unset. The next page
          // keeps parentId, so "AccountsScreen12:0" leads to "AccountsScreen12:1".
          zButton = new ScreenButton(AccountsScreen);
          zButton.ActionType = ActionTypes.MakeScreen;
          zButton.Image = @"Images\System\More.png";
          zButton.Text = GetWord("_More");
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          zButton.NextScreen = "AccountsScreen" + parentId.ToString() + ":" + (page + 1).ToString();
          AccountsScreen.Buttons.Add(zButton);
        }
        // ArrangeButtons runs last, after the optional All, New account and More buttons have been
        // added.
        ArrangeButtons(AccountsScreen);
        return AccountsScreen;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Lists expense categories in the same "ExpenseArticles&lt;parentId&gt;:&lt;page&gt;" name
    /// form as the account screen. The parent lookup searches only the top-level categories under
    /// ExpenseRootArticles.
    /// </summary>
    private ScreenClass MakeExpenseArticlesScreen(string ScreenName, ActionTypes actionType, string NextScreen)
    {
      try
      {
        string parentAndPage = ScreenName.Replace("ExpenseArticles", "");
        int page = 0, parentId=0;
        Item parentItem = null;
        int colonPos = parentAndPage.IndexOf(":");
        parentId = Convert.ToInt32(parentAndPage.Substring(0, colonPos));
        if (parentId != 0)
        {
          for (int i = 0; i < ExpenseRootArticles.Items.Count; i++)
          {
            if (ExpenseRootArticles.Items[i].ID == parentId)
            {
              parentItem = ExpenseRootArticles.Items[i];
              break;
            }
          }
          page = Convert.ToInt32(parentAndPage.Substring(colonPos + 1, parentAndPage.Length - colonPos - 1));
        }
        if (parentItem == null)
        {
          parentItem = ExpenseRootArticles;
          page = Convert.ToInt32(parentAndPage.Substring(colonPos + 1, parentAndPage.Length - colonPos - 1));
        }
        ScreenClass screen = new ScreenClass(ExePath);
        screen.Name = ScreenName;
        int activeIndex = 0;
        // activeIndex counts only non-deleted items, so pages hold six visible categories each. Deleted
        // entries do not leave gaps.
        for (int i = 0; i < parentItem.Items.Count; i++)
        {
          if (parentItem.Items[i].Deleted)
            continue;
          if (activeIndex > (page * 6 - 1) && activeIndex <= (page * 6 - 1 + 6))
          {
            ScreenButton xButton = new ScreenButton(screen);
            xButton.AutoPosButton = true;
            if (parentId == 0)
              xButton.Name = parentItem.Items[i].ID.ToString();
            else
              xButton.Name = parentId.ToString() + "-" + parentItem.Items[i].ID.ToString();
            xButton.Text = parentItem.Items[i].Text;
            // An image name that starts with the pack folder name is kept unchanged. Any other
            // name is taken as relative to the Images folder.
            if (parentItem.Items[i].Image.StartsWith("MobileEconomistImagesPack"))
              xButton.Image = parentItem.Items[i].Image;
            else
              xButton.Image = @"Images\" + parentItem.Items[i].Image;
            xButton.BoundsRect.Width = 72;
            xButton.BoundsRect.Height = 90;
            xButton.item = parentItem.Items[i];

            // In edit mode every top-level category drills down, even one with no active children,
            // so its (possibly empty) subcategory list can still be opened.
            if ((parentItem == ExpenseRootArticles) && (NextScreen == "ExpenseArticleEditScreen"))
            {
              xButton.ActionType = ActionTypes.MakeScreen;
              xButton.NextScreen = "ExpenseArticles" + parentItem.Items[i].ID.ToString() + ":" + "0";
            }
            else
            {
              // Otherwise a category with active children opens page 0 of its own list. A category
              // with none carries the caller's actionType and NextScreen.
              if(parentItem.Items[i].GetActiveCount() > 0)
              {
                xButton.ActionType = ActionTypes.MakeScreen;
                xButton.NextScreen = "ExpenseArticles" + parentItem.Items[i].ID.ToString() + ":" + "0";
              }
              else
              {
              xButton.ActionType = actionType;
              xButton.NextScreen = NextScreen;
            }
            }
            screen.Buttons.Add(xButton);
          }
          activeIndex++;
        }
        // Here Back is always at X 32, unlike the account screen, which starts it at the centre.
        ScreenButton zButton = new ScreenButton(screen);
        zButton.ActionType = ActionTypes.PreviousScreen;
        zButton.Image = @"Images\System\Back.png";
        zButton.Text = GetWord("_Back");
        zButton.BoundsRect.X = 32;
        zButton.BoundsRect.Y = 203;
        zButton.BoundsRect.Width = 72;
        zButton.BoundsRect.Height = 90;
        screen.Buttons.Add(zButton);
        // In Article mode, All selects the whole current parent, parentId. parentId is 0 at the root.
        if (CurrentExpenseActionType == ActionTypes.Article)
        {
          // The All button sets no coordinates, unlike Back and Actions.
          zButton = new ScreenButton(screen);
          zButton.ActionType = ActionTypes.Article;
          zButton.Image = @"Images\System\All.png";
          zButton.Name = parentId.ToString();
          zButton.Text = GetWord("_All");
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          zButton.NextScreen = NextScreen;
          screen.Buttons.Add(zButton);
        }
        // The Actions target depends on the level. The root gets Action1Screen, a parent with no
        // child entries gets Action3Screen, and any other parent gets Action2Screen.
        if(NextScreen == "ExpenseArticleEditScreen")
        {
          zButton = new ScreenButton(screen);
          zButton.ActionType = ActionTypes.MakeScreen;
          zButton.Image = @"Images\System\Actions.png"; 
          zButton.Name = parentId.ToString();
          zButton.item = parentItem;
          zButton.Text = GetWord("_Actions");
          zButton.BoundsRect.X = 136;
          zButton.BoundsRect.Y = 203;
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          if (parentItem == ExpenseRootArticles)
          {
            zButton.NextScreen = "ExpenseArticleAction1Screen";
          }
          else
          {
            // Items.Count here includes deleted entries, unlike the Deleted-filtered loop above. A
            // category whose children are all deleted therefore still gets Action2Screen.
            if (parentItem.Items.Count == 0)
            {
              zButton.NextScreen = "ExpenseArticleAction3Screen";
            }
            else
            {
              zButton.NextScreen = "ExpenseArticleAction2Screen";
            }
          }
          screen.Buttons.Add(zButton);
        }
        // The More test uses the active count, which agrees with the activeIndex-based paging above.
        if ((page * 6 + 6) < parentItem.GetActiveCount())
        {
          // For example, with 8 active categories, page 0 shows 6, 6 < 8 holds, and More leads to
          // page 1 with the remaining 2.
          zButton = new ScreenButton(screen);
          zButton.ActionType = ActionTypes.MakeScreen;
          zButton.Image = @"Images\System\More.png";
          zButton.Text = GetWord("_More");
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          zButton.NextScreen = "ExpenseArticles" + parentId.ToString() + ":" + (page + 1).ToString();
          screen.Buttons.Add(zButton);
        }
        ArrangeButtons(screen);
        return screen;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Builds the same layout as MakeExpenseArticlesScreen, but from IncomeRootArticles, with the
    /// "IncomeArticles" prefix, the IncomeArticleEditScreen edit mode and the
    /// CurrentIncomeActionType flag.
    /// </summary>
    private ScreenClass MakeIncomeArticlesScreen(string ScreenName, ActionTypes actionType, string NextScreen)
    {
      try
      {
        string parentAndPage = ScreenName.Replace("IncomeArticles", "");
        int page = 0, parentId=0;
        Item parentItem = null;
        int colonPos = parentAndPage.IndexOf(":");
        parentId = Convert.ToInt32(parentAndPage.Substring(0, colonPos));
        if (parentId != 0)
        {
          for (int i = 0; i < IncomeRootArticles.Items.Count; i++)
          {
            if (IncomeRootArticles.Items[i].ID == parentId)
            {
              parentItem = IncomeRootArticles.Items[i];
              break;
            }
          }
          page = Convert.ToInt32(parentAndPage.Substring(colonPos + 1, parentAndPage.Length - colonPos - 1));
        }
        if (parentItem == null)
        {
          parentItem = IncomeRootArticles;
          page = Convert.ToInt32(parentAndPage.Substring(colonPos + 1, parentAndPage.Length - colonPos - 1));
        }
        ScreenClass screen = new ScreenClass(ExePath);
        screen.Name = ScreenName;
        int activeIndex = 0;
        for (int i = 0; i < parentItem.Items.Count; i++)
        {
          if (parentItem.Items[i].Deleted)
            continue;
          // activeIndex skips deleted items, so a page shows the active categories page*6 to page*6+5.
          if (activeIndex >(page * 6 - 1) && activeIndex <= (page * 6 - 1 + 6))
          {
            ScreenButton xButton = new ScreenButton(screen);
            xButton.AutoPosButton = true;
            if (parentId == 0)
              xButton.Name = parentItem.Items[i].ID.ToString();
            else
              xButton.Name = parentId.ToString() + "-" + parentItem.Items[i].ID.ToString();
            xButton.Text = parentItem.Items[i].Text;
            // Pack images keep their stored name, and all others are prefixed with the Images
            // folder, matching the expense screen.
            if (parentItem.Items[i].Image.StartsWith("MobileEconomistImagesPack"))
              xButton.Image = parentItem.Items[i].Image;
            else
              xButton.Image = @"Images\" + parentItem.Items[i].Image;
            xButton.BoundsRect.Width = 72;
            xButton.BoundsRect.Height = 90;
            xButton.item = parentItem.Items[i];
            // In edit mode at the root every category drills down, whatever its active child
            // count.
            if ((parentItem == IncomeRootArticles) && (NextScreen == "IncomeArticleEditScreen"))
            {
              xButton.ActionType = ActionTypes.MakeScreen;
              xButton.NextScreen = "IncomeArticles" + parentItem.Items[i].ID.ToString() + ":" + "0";
            }
            else
            {
              if(parentItem.Items[i].GetActiveCount() > 0)
              {
                xButton.ActionType = ActionTypes.MakeScreen;
                xButton.NextScreen = "IncomeArticles" + parentItem.Items[i].ID.ToString() + ":" + "0";
              }
              else
              {
              xButton.ActionType = actionType;
              xButton.NextScreen = NextScreen;
              }
            }
            screen.Buttons.Add(xButton);
          }
          activeIndex++;
        }
        ScreenButton zButton = new ScreenButton(screen);
        zButton.ActionType = ActionTypes.PreviousScreen;
        zButton.Image = @"Images\System\Back.png";
        zButton.Text = GetWord("_Back");
        zButton.BoundsRect.X = 32;
        zButton.BoundsRect.Y = 203;
        zButton.BoundsRect.Width = 72;
        zButton.BoundsRect.Height = 90;
        screen.Buttons.Add(zButton);
        // All appears only when the income flow is in Article mode. Its Name is parentId, which is
        // 0 at the root.
        if (CurrentIncomeActionType == ActionTypes.Article)
        {
          zButton = new ScreenButton(screen);
          zButton.ActionType = ActionTypes.Article;
          zButton.Image = @"Images\System\All.png";
          zButton.Name = parentId.ToString();
          zButton.Text = GetWord("_All");
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          zButton.NextScreen = NextScreen;
          screen.Buttons.Add(zButton);
        }
        if(NextScreen == "IncomeArticleEditScreen")
        {
          zButton = new ScreenButton(screen);
          zButton.ActionType = ActionTypes.MakeScreen;
          zButton.Image = @"Images\System\Actions.png";
          zButton.item = parentItem;
          zButton.Name = parentId.ToString();
          zButton.Text = GetWord("_Actions");
          zButton.BoundsRect.X = 136;
          zButton.BoundsRect.Y = 203;
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          if (parentItem == IncomeRootArticles)
          {
            zButton.NextScreen = "IncomeArticleAction1Screen";
          }
          else
          {
            // As on the expense screen, this test counts deleted children as well.
            if (parentItem.Items.Count == 0)
            {
              zButton.NextScreen = "IncomeArticleAction3Screen";
            }
            else
            {
              zButton.NextScreen = "IncomeArticleAction2Screen";
            }
          }
          screen.Buttons.Add(zButton);
        }
        // Counts only active categories, consistent with the activeIndex-based paging.
        if ((page * 6 + 6) < parentItem.GetActiveCount())
        {
          zButton = new ScreenButton(screen);
          zButton.ActionType = ActionTypes.MakeScreen;
          zButton.Image = @"Images\System\More.png";
          zButton.Text = GetWord("_More");
          zButton.BoundsRect.Width = 72;
          zButton.BoundsRect.Height = 90;
          zButton.NextScreen = "IncomeArticles" + parentId.ToString() + ":" + (page + 1).ToString();
          screen.Buttons.Add(zButton);
        }
        // ArrangeButtons runs after every optional button has been added.
        ArrangeButtons(screen);
        return screen;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Builds a fixed three-button screen with no try/catch, so any exception reaches the caller
    /// instead of producing null. Serial sits in the middle at 88,110, with Back at 32 and Register
    /// at 136 on the bottom row.
    /// </summary>
    private ScreenClass MakeEnterExpenseScreen(string ScreenName, ActionTypes actionType, string NextScreen)
    {
      ScreenClass AccountsScreen = new ScreenClass(ExePath);
      AccountsScreen.Name = ScreenName;

      ScreenButton xButton = new ScreenButton(AccountsScreen);
      xButton = new ScreenButton(AccountsScreen);
      xButton.ActionType = ActionTypes.MakeScreen;
      xButton.NextScreen = "EnterExpenseDigitsScreen";
      xButton.Image = @"Images\System\Key.png";
      xButton.Text = GetWord("_Serial");
      xButton.BoundsRect.X = 88;
      xButton.BoundsRect.Y = 110;
      xButton.BoundsRect.Width = 72;
      xButton.BoundsRect.Height = 90;
      AccountsScreen.Buttons.Add(xButton);

      xButton = new ScreenButton(AccountsScreen);
      xButton.ActionType = ActionTypes.PreviousScreen;
      xButton.Image = @"Images\System\Back.png";
      xButton.Text = GetWord("_Back");
      xButton.BoundsRect.X = 32;
      xButton.BoundsRect.Y = 203;
      xButton.BoundsRect.Width = 72;
      xButton.BoundsRect.Height = 90;
      AccountsScreen.Buttons.Add(xButton);

      // Register uses the EnterExpense action and then moves to InfoScreen.
      xButton = new ScreenButton(AccountsScreen);
      xButton.ActionType = ActionTypes.EnterExpense;
      xButton.Image = @"Images\System\Register.png";
      xButton.Text = GetWord("_Register");
      xButton.BoundsRect.X = 136;
      xButton.BoundsRect.Y = 203;
      xButton.BoundsRect.Width = 72;
      xButton.BoundsRect.Height = 90;
      xButton.NextScreen = "InfoScreen";
      AccountsScreen.Buttons.Add(xButton);

      return AccountsScreen;
    }
    #endregion
    private void LoadImagesList()
    {
      string[] packImages = new string[0];
      string[] userImages = new string[0];
      // MainImagesDir is reset first. If the call below throws, it stays an empty array rather
      // than keeping the old list.
      MainImagesDir = new string[0];

      userImages = Directory.GetFiles(ExePath + "Images\\user", "*.png");

      // ExePath is expected to end with a separator. Trimming it and cutting at the last separator
      // gives the parent folder. For example, "\Program Files\ME\" becomes "\Program Files".
      string path = ExePath.Substring(0, ExePath.Length - 1);
      path = path.Substring(0, path.LastIndexOfAny(new char[] { '\\', '/' }));

      // The pack folder is optional. Without it only user images are listed.
      if (Directory.Exists(path + "\\MobileEconomistImagesPack"))
      {
        packImages = Directory.GetFiles(path + "\\MobileEconomistImagesPack", "*.png");
      }

      // User images fill the start of the array and pack images follow them. For example, 3 user
      // and 5 pack files give a length of 8, with pack files starting at index 3.
      MainImagesDir = new string[userImages.Length + packImages.Length];
      userImages.CopyTo(MainImagesDir, 0);
      if (packImages.Length > 0)
      {
        packImages.CopyTo(MainImagesDir, userImages.Length);
      }
    }


  }
}
