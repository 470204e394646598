/*
 * Runs the form's paged history queries and report-size queries against the SQLite transactions
 * table through the shared Connection, and folds report rows into grouped totals. Each history
 * view comes as a pair: a ...Size method counts matching rows into CurrentHistorySize, and a fetch
 * method fills HistoryTable with at most five rows starting at CurrentHistoryIndex and then writes
 * a display name into each row's ARTICLE_NAME. Both methods of a pair use the same WHERE filter,
 * so the count and the pages agree. The Account argument and the article filter fields are spliced
 * into the SQL text as ready-made conditions; only the search text of the Find pair travels as a
 * parameter. The report methods set CurrentReportSize and, for the first report kind,
 * CurrentReportSum, while MakeReportList turns ReportTable into ReportList according to
 * reportMode. Every query method catches any exception and shows the localized database error
 * screen instead of letting it propagate.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SQLite;
namespace MobileEconomist
{
	/// <summary>
	/// Main application form.
	/// </summary>
	internal partial class MainForm : Form
	{
        /// <summary>
        /// Pads a one-character date or time part with a leading zero, so "7" becomes "07". Longer
        /// strings and the empty string come back unchanged, and a null value throws.
        /// </summary>
        private string NormaliseDateTimeItem(string value)
        {

            return value.Length == 1 ? "0" + value : value;

        }

        /// <summary>
        /// Counts the rows that GetDepositeHistory pages through, using the same filter, and stores
        /// the total in CurrentHistorySize.
        /// </summary>
        private void GetDepositeHistorySize(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                // Account is inserted between AND and "and", so it must be a complete boolean
                // condition on its own.
                SQLCommand.CommandText = "select count(*) from transactions where ((STATE=0) OR (STATE=1)) AND " + Account + " and ARTICLE='1'";
                // On failure this assignment is skipped, so CurrentHistorySize keeps its previous
                // value while the error screen is shown.
                CurrentHistorySize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Loads one page of rows with STATE 0 or 1 and ARTICLE '1' into HistoryTable and names
        /// each row from the "Deposite" category list.
        /// </summary>
        private void GetDepositeHistory(string Account)
        {
            try
            {
                // Clear drops the previous page's rows but keeps the columns, including
                // ARTICLE_NAME, which the query itself does not return and which must already
                // exist for the loop below.
                HistoryTable.Clear();
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                // LIMIT offset, count skips CurrentHistoryIndex rows and returns up to five, so an
                // index of 10 yields the 11th to 15th matches. STATE 0 rows come before STATE 1
                // rows, with the newest DT first inside each group, and abs() drops the sign of
                // VALUE.
                SQLCommand.CommandText = "select ID, ARTICLE, abs(VALUE) as VALUE, DT, STATE, COMMENT, TR_TYPE, ACCOUNT from transactions where ((STATE=0) OR (STATE=1)) and " + Account + " and ARTICLE='1' ORDER BY STATE ASC, DT DESC LIMIT " + CurrentHistoryIndex + ", 5";
                SQLiteDataAdapter Adapter = new SQLiteDataAdapter(SQLCommand);
                Adapter.Fill(HistoryTable);
                for (int i = 0; i < HistoryTable.Rows.Count; i++)
                {
                    // The ARTICLE code is turned into a readable name here, after the fill,
                    // because the name comes from GetCategoryName rather than from the database.
                    HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Deposite");
                }
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Counts rows with STATE 0 or 1 and ARTICLE '2' or '3', matching the filter of
        /// GetDebtsHistory, into CurrentHistorySize.
        /// </summary>
        private void GetDebtsHistorySize(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.CommandText = "select count(*) from transactions where ((STATE=0) OR (STATE=1)) AND " + Account + " and (ARTICLE='2' OR ARTICLE='3')";
                CurrentHistorySize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Finds the first ReportList entry whose name matches ri's name up to the first '-', or
        /// returns null when none does.
        /// </summary>
        private ReportItem GetReportItemByName(ReportItem ri)
        {
            for (int i = 0; i < ReportList.Count; i++)
            {
                // Split with no '-' present yields the whole name as part 0, so "Car" compares as
                // "Car", while "Food-Bread" compares as "Food".
                string[] listNameParts = ReportList[i].category_name.Split('-');
                string[] nameParts = ri.category_name.Split('-');
                // Only the leading part is compared, so "Food-Milk" matches an existing
                // "Food-Bread" entry and the two end up in one group.
                if (listNameParts[0] == nameParts[0])
                {
                    return ReportList[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Rebuilds ReportList from ReportTable and sets CurrentReportSize to the number of entries
        /// built.
        /// </summary>
        private void MakeReportList()
        {
            string[] nameParts;
            ReportItem reportItem;
            ReportItem existingGroup;

            // The list is emptied first, so an unknown reportMode leaves ReportList empty and
            // CurrentReportSize unchanged.
            ReportList.Clear();
            switch (reportMode)
            {
                case ReportMode.Collapsed:
                    for (int i = 0; i < ReportTable.Rows.Count; i++)
                    {
                        reportItem = new ReportItem();
                        reportItem.category_name = ReportTable.Rows[i]["ARTICLE_NAME"].ToString();
                        reportItem.value = Convert.ToDouble(ReportTable.Rows[i]["VALUE"]);
                        // The merge looks only at entries already in the list, so the first row of
                        // each group supplies the entry that later rows add into.
                        existingGroup = GetReportItemByName(reportItem);
                        if (existingGroup == null)
                        {
                            ReportList.Add(reportItem);
                        }
                        else
                        {
                            // existingGroup is the object held in ReportList, so adding to its
                            // value updates the list entry directly.
                            existingGroup.value += reportItem.value;
                        }
                    }
                    break;
                // Expanded mode keeps one entry per row with the full name and no sorting, and
                // returns early so the trimming and sorting below do not run.
                case ReportMode.Expanded:
                    for (int i = 0; i < ReportTable.Rows.Count; i++)
                    {
                        reportItem = new ReportItem();
                        reportItem.category_name = ReportTable.Rows[i]["ARTICLE_NAME"].ToString();
                        reportItem.value = Convert.ToDouble(ReportTable.Rows[i]["VALUE"]);
                        ReportList.Add(reportItem);
                    }
                    CurrentReportSize = ReportList.Count;
                    return;
                default:
                    return;
            }
            // Runs only after the Collapsed branch. It cuts each merged name back to its leading
            // part, so "Food-Bread" 15 becomes "Food" 15.
            for (int i = 0; i < ReportList.Count; i++)
            {
                reportItem = ReportList[i];
                nameParts = reportItem.category_name.Split('-');
                reportItem.category_name = nameParts[0];
            }
            // Ordering is decided by ReportItemComparer, which is applied only to collapsed lists.
            ReportList.Sort(new ReportItemComparer());
            CurrentReportSize = ReportList.Count;
        }
        /// <summary>
        /// Loads one page of rows with STATE 0 or 1 and ARTICLE '2' or '3', using the same paging
        /// and ordering as GetDepositeHistory.
        /// </summary>
        private void GetDebtsHistory(string Account)
        {
            try
            {
                HistoryTable.Clear();
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.CommandText = "select ID, ARTICLE, abs(VALUE) as VALUE, DT, STATE, COMMENT, TR_TYPE, ACCOUNT from transactions where ((STATE=0) OR (STATE=1)) AND " + Account + " and (ARTICLE='2' OR ARTICLE='3') ORDER BY STATE ASC, DT DESC LIMIT " + CurrentHistoryIndex + ", 5";
                SQLiteDataAdapter Adapter = new SQLiteDataAdapter(SQLCommand);
                Adapter.Fill(HistoryTable);
                for (int i = 0; i < HistoryTable.Rows.Count; i++)
                {
                    // Names for these rows are also taken from the "Deposite" category list.
                    HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Deposite");
                }
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Counts rows with STATE -1, TR_TYPE 0, a positive VALUE and a nonzero ARTICLE, further
        /// narrowed by CurrentReportArticleFilter1, into CurrentHistorySize.
        /// </summary>
        private void GetIncomeHistorySize(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                // CurrentReportArticleFilter1 follows the ARTICLE test directly, so it must carry
                // its own leading "and", or be empty to add no condition.
                SQLCommand.CommandText = "select count(*) from transactions where STATE=-1 AND TR_TYPE=0 and " + Account + " and VALUE>0 and ARTICLE<>'0'  " + CurrentReportArticleFilter1 + "";
                CurrentHistorySize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Loads one page of the rows that GetIncomeHistorySize counts, newest DT first, and names
        /// them from the "Income" category list.
        /// </summary>
        private void GetIncomeHistory(string Account)
        {
            try
            {
                HistoryTable.Clear();
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.CommandText = "select ID, ARTICLE, abs(VALUE) as VALUE, DT, COMMENT, STATE, TR_TYPE, ACCOUNT from transactions where STATE=-1 AND TR_TYPE=0 AND " + Account + " and VALUE>0 and ARTICLE<>'0'  " + CurrentReportArticleFilter1 + " ORDER BY DT DESC LIMIT " + CurrentHistoryIndex + ", 5";
                SQLiteDataAdapter Adapter = new SQLiteDataAdapter(SQLCommand);
                Adapter.Fill(HistoryTable);
                for (int i = 0; i < HistoryTable.Rows.Count; i++)
                {
                    HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Income");
                }
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Counts rows with STATE -1 and TR_TYPE 10 for the given Account into CurrentHistorySize;
        /// the outer select only wraps the inner count.
        /// </summary>
        private void GetTransferHistorySize(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.CommandText = "select (select count(*) from transactions where STATE=-1 AND TR_TYPE=10 and " + Account + ")";
                CurrentHistorySize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Loads one page of rows with STATE -1 and TR_TYPE 10, keeping the signed VALUE because
        /// its sign decides how each row is labelled.
        /// </summary>
        private void GetTransferHistory(string Account)
        {
            try
            {
                HistoryTable.Clear();
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                // VALUE is not wrapped in abs() here, unlike the income and expense queries, so a
                // leading '-' survives into the loop below.
                SQLCommand.CommandText = "select ID, ARTICLE, VALUE as VALUE, DT, TR_TYPE, COMMENT, RATE, ACCOUNT from transactions where STATE=-1 AND TR_TYPE=10 and " + Account + " ORDER BY DT DESC LIMIT " + CurrentHistoryIndex + ", 5";
                SQLiteDataAdapter Adapter = new SQLiteDataAdapter(SQLCommand);
                Adapter.Fill(HistoryTable);
                for (int i = 0; i < HistoryTable.Rows.Count; i++)
                {
                    // A value whose text starts with '-' is shown as the account name plus " <-"
                    // with its amount untouched. An empty VALUE string, as a DBNull gives, makes
                    // the index throw, and the outer catch turns that into the error screen.
                    if (HistoryTable.Rows[i]["VALUE"].ToString()[0] == '-')
                    {
                        HistoryTable.Rows[i]["ARTICLE_NAME"] = GetAccountName(HistoryTable.Rows[i]["ARTICLE"].ToString()) + " <-";
                    }
                    else
                    {
                        // Commas are turned into points before parsing with NumberFormat, so a
                        // stored "2,5" reads as 2.5.
                        double rate = Convert.ToDouble(HistoryTable.Rows[i]["RATE"].ToString().Replace(",", "."), NumberFormat);
                        double sum = Convert.ToDouble(HistoryTable.Rows[i]["VALUE"].ToString().Replace(",", "."), NumberFormat);
                        // The shown amount is VALUE divided by RATE: a VALUE of 15 with a RATE of
                        // 2 gives 7.5. Because these are doubles, a RATE of zero yields infinity
                        // rather than an exception.
                        sum /= rate;
                        // Any point in the formatted result becomes a comma, so 7.5 is written
                        // back as "7,5", the same form that the parse above accepts.
                        HistoryTable.Rows[i]["VALUE"] = sum.ToString(NumberFormat).Replace(".", ",");
                        HistoryTable.Rows[i]["ARTICLE_NAME"] = GetAccountName(HistoryTable.Rows[i]["ARTICLE"].ToString()) + " ->";
                    }
                }
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Counts rows with STATE -1, TR_TYPE 0, a negative VALUE and a nonzero ARTICLE, plus
        /// CurrentReportArticleFilter1, into CurrentHistorySize.
        /// </summary>
        private void GetExpenseHistorySize(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.CommandText = "select count(*) from transactions where STATE=-1 AND TR_TYPE=0 and " + Account + "and VALUE<0 and ARTICLE<>'0' " + CurrentReportArticleFilter1 + "";
                CurrentHistorySize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Loads one page of the rows that GetExpenseHistorySize counts, showing VALUE as its
        /// absolute amount, and names them from the "Expense" category list.
        /// </summary>
        private void GetExpenseHistory(string Account)
        {
            try
            {
                HistoryTable.Clear();
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.CommandText = "select ID, ARTICLE, abs(VALUE) as VALUE, DT, COMMENT, STATE, TR_TYPE, ACCOUNT from transactions where STATE=-1 AND TR_TYPE=0 and " + Account + "and VALUE<0 and ARTICLE<>'0' " + CurrentReportArticleFilter1 + " ORDER BY DT DESC LIMIT " + CurrentHistoryIndex + ", 5";
                SQLiteDataAdapter Adapter = new SQLiteDataAdapter(SQLCommand);
                Adapter.Fill(HistoryTable);
                for (int i = 0; i < HistoryTable.Rows.Count; i++)
                {
                    HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Expense");
                }
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Counts the rows for Account whose COMMENT contains FindString, excluding ARTICLE '0',
        /// into CurrentHistorySize.
        /// </summary>
        private void GetFindHistorySize(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.CommandText = "select (select count(*) from transactions where " + Account + " and ARTICLE<>'0' and COMMENT like @FindString)";
                // FindString is wrapped in '%' so LIKE matches it anywhere in COMMENT; SQLite's
                // LIKE ignores ASCII case, and any '%' or '_' typed into FindString also acts as a
                // wildcard.
                SQLCommand.Parameters.AddWithValue("@FindString", "%" + FindString + "%");
                CurrentHistorySize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Loads one page of the rows that GetFindHistorySize counts and labels each row according
        /// to its STATE and TR_TYPE, in the same way as GetAllHistory.
        /// </summary>
        private void GetFindHistory(string Account)
        {
            try
            {
                HistoryTable.Clear();
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.CommandText = "select ID, ARTICLE, VALUE as VALUE, DT, COMMENT, STATE, TR_TYPE, RATE, ACCOUNT from transactions where " + Account + " and ARTICLE<>'0' and COMMENT like @FindString ORDER BY DT DESC LIMIT " + CurrentHistoryIndex + ", 5";
                // The parameter is bound again because this is a new command; the count query's
                // binding does not carry over.
                SQLCommand.Parameters.AddWithValue("@FindString", "%" + FindString + "%");
                SQLiteDataAdapter Adapter = new SQLiteDataAdapter(SQLCommand);
                Adapter.Fill(HistoryTable);
                for (int i = 0; i < HistoryTable.Rows.Count; i++)
                {
                    // STATE and TR_TYPE are compared as text, so the integer -1 matches "-1". A
                    // STATE -1 row whose TR_TYPE is neither 10 nor 0 gets no ARTICLE_NAME.
                    if (HistoryTable.Rows[i]["STATE"].ToString() == "-1")
                    {
                        // TR_TYPE 10 rows take the same path as in GetTransferHistory: "<-" for a
                        // negative value, otherwise the amount is divided by RATE and the row gets
                        // "->".
                        if (HistoryTable.Rows[i]["TR_TYPE"].ToString() == "10")
                        {
                            if (HistoryTable.Rows[i]["VALUE"].ToString()[0] == '-')
                            {
                                HistoryTable.Rows[i]["ARTICLE_NAME"] = GetAccountName(HistoryTable.Rows[i]["ARTICLE"].ToString()) + " <-";
                            }
                            else
                            {
                                double rate=Convert.ToDouble(HistoryTable.Rows[i]["RATE"].ToString().Replace(",", "."), NumberFormat);
                                double sum = Convert.ToDouble(HistoryTable.Rows[i]["VALUE"].ToString().Replace(",", "."), NumberFormat);
                                sum /= rate;
                                HistoryTable.Rows[i]["VALUE"] = sum.ToString(NumberFormat).Replace(".", ",");
                                HistoryTable.Rows[i]["ARTICLE_NAME"] = GetAccountName(HistoryTable.Rows[i]["ARTICLE"].ToString()) + " ->";
                            }
                        }
                        else if (HistoryTable.Rows[i]["TR_TYPE"].ToString() == "0")
                        {
                            // For TR_TYPE 0, the sign of the stored VALUE picks the category list:
                            // a negative value uses "Expense", anything else uses "Income".
                            if (HistoryTable.Rows[i]["VALUE"].ToString()[0] == '-')
                            {
                                HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Expense");
                            }
                            else
                            {
                                HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Income");
                            }
                        }
                    }
                    else
                    {
                        // Both STATE 1 and any other state besides -1 resolve names through the
                        // "Deposite" category list.
                        if (HistoryTable.Rows[i]["STATE"].ToString() == "1")
                        {
                            HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Deposite");
                        }
                        else
                        {
                            HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Deposite");
                        }
                    }
                }
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Counts every row for Account with a nonzero ARTICLE into CurrentHistorySize, with no
        /// STATE or TR_TYPE filter.
        /// </summary>
        private void GetAllHistorySize(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.CommandText = "select (select count(*) from transactions where " + Account + " and ARTICLE<>'0')";
                CurrentHistorySize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Loads one page of all rows for Account with a nonzero ARTICLE, newest DT first, keeping
        /// the signed VALUE and the RATE needed for labelling.
        /// </summary>
        private void GetAllHistory(string Account)
        {
            try
            {
                HistoryTable.Clear();
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                SQLCommand.CommandText = "select ID, ARTICLE, VALUE as VALUE, DT, COMMENT, STATE, TR_TYPE, RATE, ACCOUNT from transactions where " + Account + " and ARTICLE<>'0'ORDER BY DT DESC LIMIT " + CurrentHistoryIndex + ", 5";
                SQLiteDataAdapter Adapter = new SQLiteDataAdapter(SQLCommand);
                Adapter.Fill(HistoryTable);
                for (int i = 0; i < HistoryTable.Rows.Count; i++)
                {
                    // The labelling rules match GetFindHistory: STATE -1 splits by TR_TYPE and by
                    // sign, and every other state uses the "Deposite" list.
                    if (HistoryTable.Rows[i]["STATE"].ToString() == "-1")
                    {
                        if (HistoryTable.Rows[i]["TR_TYPE"].ToString() == "10")
                        {
                            if (HistoryTable.Rows[i]["VALUE"].ToString()[0] == '-')
                            {
                                HistoryTable.Rows[i]["ARTICLE_NAME"] = GetAccountName(HistoryTable.Rows[i]["ARTICLE"].ToString()) + " <-";
                            }
                            else
                            {
                                double rate=Convert.ToDouble(HistoryTable.Rows[i]["RATE"].ToString().Replace(",", "."), NumberFormat);
                                double sum = Convert.ToDouble(HistoryTable.Rows[i]["VALUE"].ToString().Replace(",", "."), NumberFormat);
                                sum /= rate;
                                HistoryTable.Rows[i]["VALUE"] = sum.ToString(NumberFormat).Replace(".", ",");
                                HistoryTable.Rows[i]["ARTICLE_NAME"] = GetAccountName(HistoryTable.Rows[i]["ARTICLE"].ToString()) + " ->";
                            }
                        }
                        else if (HistoryTable.Rows[i]["TR_TYPE"].ToString() == "0")
                        {
                            if (HistoryTable.Rows[i]["VALUE"].ToString()[0] == '-')
                            {
                                HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Expense");
                            }
                            else
                            {
                                HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Income");
                            }
                        }
                    }
                    else
                    {
                        if (HistoryTable.Rows[i]["STATE"].ToString() == "1")
                        {
                            HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Deposite");
                        }
                        else
                        {
                            HistoryTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(HistoryTable.Rows[i]["ARTICLE"].ToString(), "Deposite");
                        }
                    }
                }
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Counts the distinct ARTICLE values among the matching rows into CurrentReportSize, then
        /// totals their absolute VALUE into CurrentReportSum.
        /// </summary>
        private void GetExpenseReport1Size(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                // Here Account follows "TR_TYPE=0 " with no connector, so it must start with its
                // own "and", or be empty to cover all accounts. Grouping by ARTICLE inside the
                // subquery makes the outer count the number of articles: rows with ARTICLE 5, 5
                // and 7 give 2.
                SQLCommand.CommandText = "select count(*) from (select ID from transactions where STATE=-1 AND TR_TYPE=0 " + Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter1 + " group by ARTICLE)";
                CurrentReportSize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                // The same command object is reused with new text; the first result has already
                // been read into CurrentReportSize.
                SQLCommand.CommandText = "select sum(abs(VALUE)) from transactions where STATE=-1 AND TR_TYPE=0 " + Account + " AND ARTICLE<>'0' " + CurrentReportArticleFilter1 + "";
                object res=SQLCommand.ExecuteScalar();
                try
                {
                    CurrentReportSum = Convert.ToDouble(res, NumberFormat);
                }
                catch
                {
                    CurrentReportSum = 0;
                }
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Counts how many periods the comparable report will have, one per distinct month or year
        /// of DT among the matching rows, into CurrentReportSize.
        /// </summary>
        private void GetExpenseReport2Size(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                // Only the Month and Year settings assign a query; with any other
                // comparableReportType the command text stays unset before ExecuteScalar runs.
                if (comparableReportType == ComparableReportType.Month)
                {
                    // strftime('%Y %m') turns each DT into a year-and-month key, so rows from the
                    // same month of the same year fall into one group; the per-group sum is
                    // computed but only the number of groups is used.
                    SQLCommand.CommandText = "select count(*) from (select strftime('%Y %m',DT) as MONTH, sum(abs(VALUE)) as VALUE from transactions where STATE=-1 AND TR_TYPE=0 " + Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter2 + " group by MONTH)";
                }
                if (comparableReportType == ComparableReportType.Year)
                {
                    SQLCommand.CommandText = "select count(*) from (select strftime('%Y',DT) as MONTH, sum(abs(VALUE)) as VALUE from transactions where STATE=-1 AND TR_TYPE=0 " + Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter2 + " group by MONTH)";
                }
                // CurrentReportArticleFilter2, not Filter1, narrows these period counts.
                CurrentReportSize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Works like GetExpenseReport1Size, setting CurrentReportSize to the number of distinct
        /// articles and CurrentReportSum to the total absolute value, with 0 when nothing matches.
        /// </summary>
        private void GetIncomeReport1Size(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                // The query carries no VALUE sign test, so which rows count depends entirely on
                // Account and CurrentReportArticleFilter1.
                SQLCommand.CommandText = "select count(*) from (select ID from transactions where STATE=-1 AND TR_TYPE=0 " + Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter1 + " group by ARTICLE)";
                CurrentReportSize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                SQLCommand.CommandText = "select sum(abs(VALUE)) from transactions where STATE=-1 AND TR_TYPE=0 " + Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter1 + "";
                object res = SQLCommand.ExecuteScalar();
                try
                {
                    CurrentReportSum = Convert.ToDouble(res, NumberFormat);
                }
                catch
                {
                    CurrentReportSum = 0;
                }
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
        /// <summary>
        /// Works like GetExpenseReport2Size, counting distinct months or years of DT under
        /// CurrentReportArticleFilter2 into CurrentReportSize.
        /// </summary>
        private void GetIncomeReport2Size(string Account)
        {
            try
            {
                SQLiteCommand SQLCommand = new SQLiteCommand(Connection);
                SQLCommand.CommandType = CommandType.Text;
                // As in the expense version, only the Month and Year report types set the command
                // text.
                if (comparableReportType == ComparableReportType.Month)
                {
                    SQLCommand.CommandText = "select count(*) from (select strftime('%Y %m',DT) as MONTH, sum(abs(VALUE)) as VALUE from transactions where STATE=-1 AND TR_TYPE=0 " + Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter2 + " group by MONTH)";
                }
                if (comparableReportType == ComparableReportType.Year)
                {
                    SQLCommand.CommandText = "select count(*) from (select strftime('%Y',DT) as MONTH, sum(abs(VALUE)) as VALUE from transactions where STATE=-1 AND TR_TYPE=0 " + Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter2 + " group by MONTH)";
                }
                CurrentReportSize = Convert.ToInt32(SQLCommand.ExecuteScalar());
                SQLCommand.Dispose();
            }
            catch
            {
                this.MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }
	}
}
