/*
 * Builds report data and edits transactions in the SQLite "transactions" table through the form's
 * shared Connection. Query methods clear the shared ReportTable, fill it through a
 * SQLiteDataAdapter, then replace IDs with display text via GetCategoryName, GetAccountName and
 * GetWord. Each account's running balance lives in its row with ARTICLE='0'. The edit, delete and
 * deposit-closing methods change that balance row and the transaction row inside one serializable
 * SQLite transaction, so both changes commit or roll back together. Failures are caught and shown
 * through MakeMiscScreen, or returned as false.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Xml;
using System.Data.SQLite;
using System.Data;
using System.IO;


namespace MobileEconomist
{
    partial class MainForm : Form
    {
        /// <summary>
        /// Writes posted transactions (STATE=-1) to an XML file under ExePath's export folder,
        /// grouped into one Account element per account, and returns false on any exception instead
        /// of showing an error screen.
        /// </summary>
        bool GetXMLReport()
        {
            try
            {
                ReportTable.Clear();
                SQLiteCommand cmd = new SQLiteCommand(Connection);
                cmd.CommandType = CommandType.Text;

                string Account = "";

                // ExportAccount "0" exports every account; any other value limits the export to
                // that account ID, bound as a parameter.
                if (ExportAccount != "0")
                {
                    Account = "AND ACCOUNT=@Export ";
                    cmd.Parameters.Add(new SQLiteParameter("@Export", ExportAccount));
                }


                // The second half of the UNION lists each transfer (TR_TYPE=10) a second time from
                // the receiving side: ACCOUNT and ARTICLE are swapped and the amount made
                // positive. The filter is rewritten to ARTICLE=@Export, so a one-account export
                // also picks up transfers into that account. UNION, not UNION ALL, merges rows
                // that are identical in all six columns.
                cmd.CommandText = "select ACCOUNT, ARTICLE, VALUE, DT, TR_TYPE, COMMENT from " +
                                    "(select ACCOUNT, ARTICLE, VALUE, DT, TR_TYPE, COMMENT from transactions where STATE=-1 "+
                                        Account + "AND ARTICLE<>'0' " + GetDateTimeFilterStringForExport() + 
                                            " union select ARTICLE as ACCOUNT, ACCOUNT as ARTICLE,  abs(VALUE) as VALUE, DT, TR_TYPE, COMMENT from transactions where TR_TYPE=10 " +
                                                           Account.Replace("ACCOUNT", "ARTICLE") + GetDateTimeFilterStringForExport() + " ) ORDER BY ACCOUNT, DT";

                SQLiteDataAdapter dap = new SQLiteDataAdapter(cmd);
                dap.Fill(ReportTable);

                // Account is reused here to hold the name of the last account written. A new
                // Account element starts only when the name changes, which groups rows correctly
                // because the query orders them by ACCOUNT.
                Account = "";
                XmlDocument xdoc = new XmlDocument();
                XmlNode accountNode = null;
                XmlNode transactionNode = null;
                XmlAttribute att = null;
                string Category = "";
                string AccountName = "";
                string Currency = "";
                XmlNode RootNode = xdoc.CreateNode(XmlNodeType.Element, "MobileEconomist", "");
                xdoc.AppendChild(RootNode);

                for (int i = 0; i < ReportTable.Rows.Count; i++)
                {
                    AccountName = GetAccountName(ReportTable.Rows[i]["ACCOUNT"].ToString());
                    if (Account != AccountName)
                    {
                        Currency = GetAccountCurrency(ReportTable.Rows[i]["ACCOUNT"].ToString());
                        accountNode = xdoc.CreateNode(XmlNodeType.Element, "Account", "");
                        att = xdoc.CreateAttribute("Name");
                        att.Value = AccountName;
                        accountNode.Attributes.Append(att);

                        att = xdoc.CreateAttribute("Currency");
                        att.Value = Currency;
                        accountNode.Attributes.Append(att);
                        RootNode.AppendChild(accountNode);
                        Account = AccountName;
                    }

                    // The category label depends on the row kind. A transfer gets "Transfer -
                    // <other account>". Any other row is looked up among expense categories when
                    // negative and among income categories when zero or positive.
                    double value = Convert.ToDouble(ReportTable.Rows[i]["VALUE"]);
                    if (ReportTable.Rows[i]["TR_TYPE"].ToString() == "10")
                    {
                        // On a mirrored transfer row ARTICLE holds the sending account. For a
                        // transfer from account 3 to account 5, the row listed under 5 is labelled
                        // with account 3's name.
                        Category = GetWord("_Transfer") + " - " + GetAccountName(ReportTable.Rows[i]["ARTICLE"].ToString());
                    }
                    else
                    {
                        if (value < 0)
                        {
                            Category = GetCategoryName(ReportTable.Rows[i]["ARTICLE"].ToString(), "Expense");
                        }
                        if (value >= 0)
                        {
                            Category = GetCategoryName(ReportTable.Rows[i]["ARTICLE"].ToString(), "Income");
                        }
                    }

                    transactionNode = xdoc.CreateNode(XmlNodeType.Element, "Transaction", "");
                    att = xdoc.CreateAttribute("Category");
                    att.Value = Category;
                    transactionNode.Attributes.Append(att);

                    att = xdoc.CreateAttribute("Amount");
                    // Amount is the raw VALUE text from the table, not the double parsed above, so
                    // it keeps the stored sign and formatting.
                    att.Value = ReportTable.Rows[i]["VALUE"].ToString();
                    transactionNode.Attributes.Append(att);

                    att = xdoc.CreateAttribute("Date");
                    att.Value = ReportTable.Rows[i]["DT"].ToString();
                    transactionNode.Attributes.Append(att);

                    att = xdoc.CreateAttribute("Comment");
                    att.Value = ReportTable.Rows[i]["COMMENT"].ToString();
                    transactionNode.Attributes.Append(att);

                    accountNode.AppendChild(transactionNode);
                }

                // The export folder is created on first use, so Save below does not fail on a
                // missing directory.
                if (!Directory.Exists(ExePath + "export"))
                {
                    Directory.CreateDirectory(ExePath + "export");
                }

                string DateExtender = "";
                // Equal start and end dates add no date range to the file name. Otherwise the
                // range is written as "from YYYY-MM-DD to YYYY-MM-DD", with month and day padded
                // to two digits.
                if (ExportDate1 == ExportDate2)
                {
                    DateExtender = "";
                }
                else
                {
                    DateExtender = "from " + ExportDate1.Year.ToString() + "-" + ExportDate1.Month.ToString().PadLeft(2, '0') + "-" + ExportDate1.Day.ToString().PadLeft(2, '0') +
                                    " to " + ExportDate2.Year.ToString() + "-" + ExportDate2.Month.ToString().PadLeft(2, '0') + "-" + ExportDate2.Day.ToString().PadLeft(2, '0');

                }

                // Example: exporting account "Cash" over a range gives "Data [Cash from … to
                // …].xml". "Cash" with equal dates gives "Data [Cash ].xml", and all accounts with
                // equal dates gives "Data.xml".
                string Postfix = "";
                if (ExportAccount != "0")
                {
                    Postfix = GetAccountName(ExportAccount) + " ";
                }
                if (Postfix.Length + DateExtender.Length > 0)
                {
                    Postfix = " [" + Postfix + DateExtender + "]";
                }

                // XmlDocument.Save replaces any existing file with the same name.
                xdoc.Save(ExePath + "export\\Data" + Postfix + ".xml");
                ReportTable.Clear();
                xdoc = null;
                cmd.Dispose();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fills ReportTable with one row per category of posted regular transactions (TR_TYPE=0),
        /// totalled as absolute values and sorted largest first. Account is an SQL fragment that is
        /// pasted into the WHERE clause as given. A value of "-1" leaves the command text unset.
        /// </summary>
        void GetExpenseReport1(string Account)
        {
            try
            {
                ReportTable.Clear();
                SQLiteCommand cmd = new SQLiteCommand(Connection);
                cmd.CommandType = CommandType.Text;

                if (Account != "-1")
                {
                    cmd.CommandText = "select ARTICLE, sum(abs(VALUE)) as VALUE from transactions where STATE=-1 AND TR_TYPE=0 " +
                                                Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter1 + " group by ARTICLE ORDER BY VALUE DESC";
                }

                SQLiteDataAdapter dap = new SQLiteDataAdapter(cmd);
                dap.Fill(ReportTable);

                for (int i = 0; i < ReportTable.Rows.Count; i++)
                {
                    // ARTICLE_NAME is not returned by the query, so ReportTable must already
                    // define that column before this is called.
                    ReportTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(ReportTable.Rows[i]["ARTICLE"].ToString(), "Expense");
                }
                cmd.Dispose();
            }
            catch
            {
                MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }

        /// <summary>
        /// Fills ReportTable with absolute expense totals per month or per year, newest first. It
        /// returns one page of up to 9 periods, starting at offset CurrentReportIndex, so paging is
        /// done by moving that index in steps.
        /// </summary>
        void GetExpenseReport2(string Account)
        {
            try
            {
                ReportTable.Clear();
                SQLiteCommand cmd = new SQLiteCommand(Connection);
                cmd.CommandType = CommandType.Text;

                if (comparableReportType == ComparableReportType.Month)
                {
                    // strftime('%Y %m') produces keys such as "2024 03", so grouping and
                    // descending order by that text also sort by date.
                    cmd.CommandText = "select strftime('%Y %m',DT) as MONTH, sum(abs(VALUE)) as VALUE from transactions where STATE=-1 AND TR_TYPE=0 " +
                                                Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter2 + " group by MONTH order by MONTH DESC LIMIT " + CurrentReportIndex+ ", 9";

                    SQLiteDataAdapter dap = new SQLiteDataAdapter(cmd);
                    dap.Fill(ReportTable);

                    for (int i = 0; i < ReportTable.Rows.Count; i++)
                    {
                        // The year is the first four characters and the month is everything after
                        // the space. TrimStart turns "03" into "3", so the localized name is
                        // looked up as "_Month3".
                        string y = ReportTable.Rows[i]["MONTH"].ToString().Substring(0, 4);
                        string m = ReportTable.Rows[i]["MONTH"].ToString().Substring(5, ReportTable.Rows[i]["MONTH"].ToString().Length - 5);
                        m = GetWord("_Month" + m.TrimStart('0'));
                        // For Hebrew the month name goes before the year; every other language
                        // shows the year first.
                        if (Language == "he")
                        {
                            ReportTable.Rows[i]["MONTH"] = m + " " + y;
                        }
                        else
                        {
                            ReportTable.Rows[i]["MONTH"] = y + " " + m;
                        }
                    }
                }

                if (comparableReportType == ComparableReportType.Year)
                {
                    // The year total is still aliased MONTH, so both modes give ReportTable the
                    // same columns. Year rows keep their plain numeric label.
                    cmd.CommandText = "select strftime('%Y',DT) as MONTH, sum(abs(VALUE)) as VALUE from transactions where STATE=-1 AND TR_TYPE=0 " +
                                                Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter2 + " group by MONTH order by MONTH DESC LIMIT " + CurrentReportIndex + ", 9";

                    SQLiteDataAdapter dap = new SQLiteDataAdapter(cmd);
                    dap.Fill(ReportTable);
                }

                cmd.Dispose();
            }
            catch
            {
                MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }

        /// <summary>
        /// Same per-category total as GetExpenseReport1, with names looked up among income
        /// categories. Account is again an SQL fragment, and ARTICLE_NAME must already exist in
        /// ReportTable.
        /// </summary>
        void GetIncomeReport1(string Account)
        {
            try
            {
                ReportTable.Clear();
                SQLiteCommand cmd = new SQLiteCommand(Connection);
                cmd.CommandType = CommandType.Text;

                cmd.CommandText = "select ARTICLE, sum(abs(VALUE)) as VALUE from transactions where STATE=-1 AND TR_TYPE=0 " +
                                                Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter1 + " group by ARTICLE ORDER BY VALUE DESC";

                SQLiteDataAdapter dap = new SQLiteDataAdapter(cmd);
                dap.Fill(ReportTable);
                
                for(int i = 0; i < ReportTable.Rows.Count; i++)
                {
                    ReportTable.Rows[i]["ARTICLE_NAME"] = GetCategoryName(ReportTable.Rows[i]["ARTICLE"].ToString(), "Income");
                }
                cmd.Dispose();
            }
            catch
            {
                MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }

        /// <summary>
        /// Income version of the monthly/yearly paged totals. It uses the same query, the same
        /// 9-row paging by CurrentReportIndex and the same localized month labels as
        /// GetExpenseReport2.
        /// </summary>
        void GetIncomeReport2(string Account)
        {
            try
            {
                ReportTable.Clear();
                SQLiteCommand cmd = new SQLiteCommand(Connection);
                cmd.CommandType = CommandType.Text;

                if (comparableReportType == ComparableReportType.Month)
                {
                    cmd.CommandText = "select strftime('%Y %m',DT) as MONTH, sum(abs(VALUE)) as VALUE from transactions where STATE=-1 AND TR_TYPE=0 " +
                                                Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter2 + " group by MONTH order by MONTH DESC LIMIT " + CurrentReportIndex + ", 9";

                    SQLiteDataAdapter dap = new SQLiteDataAdapter(cmd);
                    dap.Fill(ReportTable);

                    for (int i = 0; i < ReportTable.Rows.Count; i++)
                    {
                        string y = ReportTable.Rows[i]["MONTH"].ToString().Substring(0, 4);
                        string m = ReportTable.Rows[i]["MONTH"].ToString().Substring(5, ReportTable.Rows[i]["MONTH"].ToString().Length - 5);
                        m = GetWord("_Month" + m.TrimStart('0'));

                        if (Language == "he")
                        {
                            ReportTable.Rows[i]["MONTH"] = m + " " + y;
                        }
                        else
                        {
                            ReportTable.Rows[i]["MONTH"] = y + " " + m;
                        }
                    }
                }

                if (comparableReportType == ComparableReportType.Year)
                {
                    cmd.CommandText = "select strftime('%Y',DT) as MONTH, sum(abs(VALUE)) as VALUE from transactions where STATE=-1 AND TR_TYPE=0 " +
                                                Account + " and ARTICLE<>'0' " + CurrentReportArticleFilter2 + " group by MONTH order by MONTH DESC LIMIT " + CurrentReportIndex + ", 9";

                    SQLiteDataAdapter dap = new SQLiteDataAdapter(cmd);
                    dap.Fill(ReportTable);
                }


                cmd.Dispose();
            }
            catch
            {
                MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }

        /// <summary>
        /// Replaces the value, comment, date and optionally the category of the row
        /// CurrentTransactionID, and moves the account's balance row by the change in value.
        /// Account is an account ID bound as a parameter.
        /// </summary>
        void EditCurrentTransaction(string Account, string NewValue, string Comment, string Article, string DT)
        {
            SQLiteTransaction transaction = null;
            try
            {
                transaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                SQLiteCommand cmd = new SQLiteCommand(transaction.Connection);

                cmd.Transaction = transaction;
                cmd.Parameters.Add(new SQLiteParameter("@Account", Account));
                cmd.CommandText = "select VALUE from transactions where ACCOUNT=@Account and ARTICLE='0'";
                object Sum = cmd.ExecuteScalar();
                cmd.CommandText = "select VALUE from transactions where ID=" + CurrentTransactionID;
                object Value = cmd.ExecuteScalar();
                // New balance = balance − old value + new value. Example: a balance of 100, an old
                // value of −20 and a new value of −35 give 100 + 20 − 35 = 85. Total is formatted
                // with NumberFormat so it can be pasted into the SQL as a number.
                double dSum = Convert.ToDouble(Sum, NumberFormat) - Convert.ToDouble(Value, NumberFormat) + Convert.ToDouble(NewValue, NumberFormat);
                string Total = dSum.ToString(NumberFormat);

                cmd.CommandText = "update transactions SET VALUE=" + Total + " where ACCOUNT=@Account and ARTICLE='0'";

                cmd.ExecuteNonQuery();

                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SQLiteParameter("@Comment", Comment));
                cmd.Parameters.Add(new SQLiteParameter("@DT", DT));
                // An empty Article keeps the row's current category, and only value, comment and
                // date are updated.
                if (Article != "")
                {
                    // A category without subcategories is stored as "root-0", as AddTransaction does.
                    if (Article.IndexOf("-") == -1) Article = Article + "-0";
                    cmd.Parameters.Add(new SQLiteParameter("@Article", Article));
                    cmd.CommandText = "update transactions SET VALUE=" + NewValue + ", COMMENT=@Comment, ARTICLE = @Article, DT=@DT where ID=" + CurrentTransactionID;
                }
                else
                {
                    cmd.CommandText = "update transactions SET VALUE=" + NewValue + ", COMMENT=@Comment, DT=@DT where ID=" + CurrentTransactionID;
                }
                cmd.ExecuteNonQuery();
                // Tells the form to redraw the bottom panel, which shows data affected by the new
                // balance.
                NeedBotomPanelUpdate = true;

                transaction.Commit();
                transaction.Dispose();
                cmd.Dispose();
            }
            catch
            {
                // Any failure rolls back both the balance update and the row update.
                transaction.Rollback();
                transaction.Dispose();
                MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }

        /// <summary>
        /// Deletes the row CurrentTransactionID and reverses its effect on balance rows inside one
        /// transaction. A transfer changes two accounts; other rows change only Account's balance,
        /// and only when their STATE counts toward it.
        /// </summary>
        void DeleteCurrentTransaction(string Account)
        {
            SQLiteTransaction transaction = null;
            try
            {
                transaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                SQLiteCommand cmd = new SQLiteCommand(transaction.Connection);

                cmd.Transaction = transaction;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SQLiteParameter("@Account", Account));
                cmd.CommandText = "select VALUE from transactions where ACCOUNT=@Account and ARTICLE='0'";
                object Sum = cmd.ExecuteScalar();
                cmd.CommandText = "select VALUE from transactions where ID=" + CurrentTransactionID;
                object Value = cmd.ExecuteScalar();

                cmd.CommandText = "select TR_TYPE from transactions where ID=" + CurrentTransactionID;
                object Type = cmd.ExecuteScalar();
                // A transfer row stores the receiving account ID in ARTICLE and a conversion RATE.
                // The receiving balance loses |VALUE| / RATE and the sending balance gets |VALUE|
                // back. Example: a VALUE of −100 with a RATE of 2 lowers the receiver by 50 and
                // raises Account by 100.
                if (Type.ToString() == "10") //Proces transfer
                {
                    cmd.CommandText = "select RATE from transactions where ID=" + CurrentTransactionID;
                    object rate = cmd.ExecuteScalar();

                    cmd.CommandText = "select ARTICLE from transactions where ID=" + CurrentTransactionID;
                    object dest = cmd.ExecuteScalar();
                    string sourceValue = (Math.Abs(Convert.ToDouble(Value, NumberFormat)) / (Convert.ToDouble(rate, NumberFormat))).ToString(NumberFormat); 
                    string destValue = Math.Abs(Convert.ToDouble(Value, NumberFormat)).ToString(NumberFormat);

                    cmd.Parameters.Add(new SQLiteParameter("@Dest", Convert.ToString(dest)));
                    cmd.CommandText = "update transactions SET VALUE=VALUE-" + sourceValue + " where ACCOUNT=@Dest and ARTICLE='0'";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "update transactions SET VALUE=VALUE+" + destValue + " where ACCOUNT=@Account and ARTICLE='0'";
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    cmd.CommandText = "select STATE from transactions where ID=" + CurrentTransactionID;
                    object State = cmd.ExecuteScalar();
                    // Only rows with STATE -1 or 0 are taken out of the balance. A row with STATE
                    // 1 had its value removed when CloseDepositeTransaction closed it, so deleting
                    // it must not change the balance again.
                    if (State.ToString() == "-1" || State.ToString() == "0")
                    {
                        string Total = (Convert.ToDouble(Sum, NumberFormat) - Convert.ToDouble(Value, NumberFormat)).ToString(NumberFormat);
                        cmd.CommandText = "update transactions SET VALUE=" + Total + " where ACCOUNT=@Account and ARTICLE='0'";
                        cmd.ExecuteNonQuery();
                    }
                }

                // The row is deleted in every branch, and only after the balance rows are updated.
                cmd.CommandText = "delete from transactions where ID=" + CurrentTransactionID;
                cmd.ExecuteNonQuery();
                NeedBotomPanelUpdate = true;

                transaction.Commit();
                transaction.Dispose();
                cmd.Dispose();
            }
            catch
            {
                transaction.Rollback();
                transaction.Dispose();
                MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }

        /// <summary>
        /// Closes a deposit row: removes its value from the account balance and sets its STATE to
        /// 1. A row already in STATE 1 is left untouched and the empty transaction is committed, so
        /// calling this twice does not change the balance twice.
        /// </summary>
        void CloseDepositeTransaction(string Account)
        {
            SQLiteTransaction transaction = null;
            try
            {
                transaction = Connection.BeginTransaction(IsolationLevel.Serializable);
                SQLiteCommand cmd = new SQLiteCommand(transaction.Connection);

                cmd.Transaction = transaction;
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SQLiteParameter("@Account", Account));

                cmd.CommandText = "select STATE from transactions where ID=" + CurrentTransactionID;
                object state = cmd.ExecuteScalar();

                if (state.ToString() == "1")
                {
                    transaction.Commit();
                    transaction.Dispose();
                    cmd.Dispose();
                    return;
                }

                cmd.CommandText = "select VALUE from transactions where ACCOUNT=@Account and ARTICLE='0'";
                object Sum = cmd.ExecuteScalar();

                cmd.CommandText = "select VALUE from transactions where ID=" + CurrentTransactionID;
                object Value = cmd.ExecuteScalar();
                // Example: a balance of 500 and a deposit row of −200 give 500 − (−200) = 700.
                string Total = (Convert.ToDouble(Sum, NumberFormat) - Convert.ToDouble(Value, NumberFormat)).ToString(NumberFormat);

                cmd.CommandText = "update transactions SET VALUE=" + Total + " where ACCOUNT=@Account and ARTICLE='0'";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "update transactions set STATE=1 where ID=" + CurrentTransactionID;
                cmd.ExecuteNonQuery();
                NeedBotomPanelUpdate = true;

                transaction.Commit();
                transaction.Dispose();
                cmd.Dispose();
                return;

            }
            catch
            {
                transaction.Rollback();
                transaction.Dispose();
                MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
                return;
            }
        }


        /// <summary>
        /// Returns, as text, the current calendar month's posted income and expense for one account
        /// and that account's balance. An empty Account covers every account selected by
        /// GetReportAccountString. Returns false only if setting up the command throws.
        /// </summary>
        bool GetAccountMonthSum(string Account, out string Income, out string Expense, out string Sum)
        {
            Income = "0";
            Expense = "0";
            Sum = "0";
            // The original ID is kept because Account is overwritten with an SQL fragment. The
            // parameter is added even when the fragment from GetReportAccountString does not use
            // it.
            string AccountID = Account;
            if (Account == "")
            {
                Account = GetReportAccountString();
            }
            else
            {
                Account = "and ACCOUNT=@Account";
            }
            try
            {
                DateTime monthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
                // The month ends at 23:59:59 on its last day, so every timestamp in the month
                // falls inside the filter.
                DateTime monthEnd = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 23, 59, 59);
                SQLiteCommand cmd = new SQLiteCommand(Connection);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SQLiteParameter("@Account", AccountID));
                string sumText = "";

                cmd.CommandText = "select sum(value) as V from transactions where STATE=-1 AND TR_TYPE=0 AND value>0 "+
                                    Account + " and ARTICLE<>'0' " + GetDateTimeFilterStringForReport(monthStart, monthEnd);
                try
                {
                    // An exception here, including a null result, falls back to "0". A SUM over no
                    // rows gives a database NULL, whose text is empty and is caught by the check
                    // below.
                    sumText = cmd.ExecuteScalar().ToString();
                }
                catch
                {
                    sumText = "0";
                }
                if (sumText == "")
                {
                    sumText = "0";
                }

                // Commas become dots, so the result uses a dot as decimal separator whatever the
                // current culture's number format.
                Income = sumText.Replace(',', '.');


                cmd.CommandText = "select sum(value) as V from transactions where STATE=-1 AND TR_TYPE=0 AND value<0 " +
                                    Account + " and ARTICLE<>'0' " + GetDateTimeFilterStringForReport(monthStart, monthEnd);
                try
                {
                    sumText = cmd.ExecuteScalar().ToString();
                }
                catch
                {
                    sumText = "0";
                }
                if (sumText == "")
                {
                    sumText = "0";
                }
                // Expense is the sum of negative values, so it is zero or a negative number.
                Expense = sumText.Replace(',', '.');

                // The balance has no date filter: it sums the ARTICLE='0' rows that also have
                // STATE=-1 and TR_TYPE=0. Adding 0 makes the result numeric.
                cmd.CommandText = "select sum(value)+0 from transactions where STATE=-1 AND TR_TYPE=0 "+
                                    Account+" and ARTICLE='0'";
                try
                {
                    sumText = cmd.ExecuteScalar().ToString();
                }
                catch
                {
                    sumText = "0";
                }
                if (sumText == "")
                {
                    sumText = "0";
                }
                
                Sum = sumText.Replace(',', '.');

                cmd.Dispose();

                return true;

            }
            catch
            {
                MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
                return false;
            }

        }

        /// <summary>
        /// Fills ReportTable with deposit and debt totals per account, and each account's balance
        /// row. Rows with STATE=0 and ARTICLE 1, 2 or 3 are summed per account as absolute values.
        /// ARTICLE 3 rows are labelled as debts with KIND '-'. TYPE labels come from GetWord and
        /// are bound as parameters.
        /// </summary>
        void GetCompositeReport()
        {
            try
            {
                ReportTable.Clear();
                SQLiteCommand cmd = new SQLiteCommand(Connection);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SQLiteParameter("@Deposites", GetWord("_Deposites")));
                cmd.Parameters.Add(new SQLiteParameter("@Debts", GetWord("_Debts")));
                cmd.Parameters.Add(new SQLiteParameter("@Sum", GetWord("_Sum")));

                cmd.CommandText = "select [TYPE], [VALUE], [ACCOUNT], [KIND] from " +

                                  "( select @Deposites as [TYPE], abs(sum(value)) as [VALUE], ACCOUNT as [ACCOUNT], '' as [KIND] "+
                                  "from transactions where STATE=0 AND ARTICLE=1 GROUP BY ACCOUNT "+

                                  "union "+

                                  "select @Debts as [TYPE], abs(sum(value)) as [VALUE], ACCOUNT as [ACCOUNT], '' as [KIND] "+
                                  "from transactions where STATE=0 AND ARTICLE=2 GROUP BY ACCOUNT "+

                                  "union "+

                                  "select @Debts as [TYPE], abs(sum(value)) as [VALUE], ACCOUNT as [ACCOUNT], '-' as [KIND] "+
                                  "from transactions where STATE=0 AND ARTICLE=3 GROUP BY ACCOUNT "+
                                  
                                  "union "+

                                  "select @Sum as [TYPE], value+0 as [VALUE], ACCOUNT as [ACCOUNT], '' as [KIND] "+
                                  "from transactions where ARTICLE=0 AND TR_TYPE=0 ) order by [ACCOUNT]";

                SQLiteDataAdapter dap = new SQLiteDataAdapter(cmd);
                dap.Fill(ReportTable);


                // Walks backwards so RemoveAt does not shift rows that are still to be visited.
                // Rows whose account name resolves to "_Not_defined" are dropped. The rest get
                // ACCOUNT_NAME, which must already be a column of ReportTable.
                for (int i = ReportTable.Rows.Count - 1; i > -1; i--)
                {
                    string AccountName = GetAccountName(ReportTable.Rows[i]["ACCOUNT"].ToString());
                    if (AccountName != GetWord("_Not_defined"))
                    {
                        ReportTable.Rows[i]["ACCOUNT_NAME"] = AccountName;
                    }
                    else
                    {
                        ReportTable.Rows.RemoveAt(i);
                    }

                }

                cmd.Dispose();
            }
            catch
            {
                MakeMiscScreen(MiscScreenType.mstError, GetWord("_Database_error"));
            }
        }

        /// <summary>
        /// Returns the net sum of posted regular rows between DT1 and DT2, as dot-decimal text, or
        /// "0" when none match. The caller supplies the command, its parameters and an Account
        /// fragment that starts with its own AND. The command's text is overwritten.
        /// </summary>
        private string GetBalance(SQLiteCommand cmd, string Account, DateTime DT1, DateTime DT2)
        {
            string result;

            cmd.CommandText = "select sum(value) as _value from transactions where STATE=-1 AND TR_TYPE=0 AND ARTICLE<>'0' " +  Account + GetDateTimeFilterStringForReport(DT1, DT2);
            string sumText = cmd.ExecuteScalar().ToString();
            if (sumText != "")
            {
                result = sumText.Replace(',', '.');
            }
            else
            {
                result = "0";
            }
            return result;
        }
    }
}
