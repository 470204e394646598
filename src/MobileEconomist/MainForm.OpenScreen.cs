/*
 * Soft-deletes an income or expense category, or removes an account, by searching the form's item
 * trees by type name. It also starts a screen change by setting a slide offset and mode and then
 * enabling HideTimer.
 */
using System.Windows.Forms;

namespace MobileEconomist
{
    internal partial class MainForm : Form
    {
        /// <summary>
        /// Returns true at the first match. An unknown type string or an item not found returns
        /// false. Only root entries and their direct children are searched, so a deeper item is
        /// never matched.
        /// </summary>
        private bool DeleteCategory(Item item, string type)
        {
            if (type == "Income")
            {
                for (int Index = 0; Index < IncomeRootArticles.Items.Count; Index++)
                {
                    Item Parent = IncomeRootArticles.Items[Index];
                    // A match on a root entry ends the search before that entry's children are
                    // checked.
                    if (Parent == item)
                    {
                        // Income and expense entries stay in their lists with Deleted set, while
                        // accounts are removed from theirs.
                        IncomeRootArticles.Items[Index].Deleted = true;
                        return true;
                    }
                    for (int SubIndex = 0; SubIndex < Parent.Items.Count; SubIndex++)
                    {
                        if (Parent.Items[SubIndex] == item)
                        {
                            Parent.Items[SubIndex].Deleted = true;
                            return true;
                        }
                    }
                }
            }
            if (type == "Expense")
            {
                for (int Index = 0; Index < ExpenseRootArticles.Items.Count; Index++)
                {
                    Item Parent = ExpenseRootArticles.Items[Index];
                    if (Parent == item)
                    {
                        ExpenseRootArticles.Items[Index].Deleted = true;
                        return true;
                    }
                    for (int SubIndex = 0; SubIndex < Parent.Items.Count; SubIndex++)
                    {
                        if (Parent.Items[SubIndex] == item)
                        {
                            Parent.Items[SubIndex].Deleted = true;
                            return true;
                        }
                    }
                }
            }
            if (type == "Account")
            {
                // Accounts are searched one level deep, with no child lists.
                for (int Index = 0; Index < AccountsRootItem.Items.Count; Index++)
                {
                    if (AccountsRootItem.Items[Index] == item)
                    {
                        // Returning right after RemoveAt keeps the shifted indexes from ever
                        // reaching the loop.
                        AccountsRootItem.Items.RemoveAt(Index);
                        return true;
                    }
                }
            }
            return false;
        }

        private void OpenScreen(int OpenType)
        {
            // OpenType 1 slides by a negative third of ScreenWidth and any other value by a
            // positive third. With ScreenWidth 480 these give -160 and 160.
            if (OpenType == 1)
            {
                SlideOffset = -ScreenWidth / 3;
            }
            else
            {
                SlideOffset = ScreenWidth / 3;
            }
            ScreenChangeMode = OpenType;
            // Offset and mode are both assigned before HideTimer is enabled, so they are already
            // set when the timer starts.
            HideTimer.Enabled = true;
        }
    }
}
