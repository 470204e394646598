namespace MobileEconomist
{
    /// <summary>
    /// What a screen button does when it is tapped. The screen file names these values by their
    /// names (GetActionTypes); None, the first, is a button with no action.
    /// </summary>
    internal enum ActionTypes
    {
        None,
        Accounts,
        AddDebtTransaction,
        AddDepositeTransaction,
        AddExpenseTransaction,
        AddIncomeTransaction,
        Article,
        Backup,
        Cancel,
        ChangeComparableReportView,
        ChangeLanguage,
        ChangeReportView,
        CloseTransaction,
        CustomAction,
        Day,
        Delete,
        DeleteCategory,
        DeleteRestorePoint,
        Digit,
        EditAccount,
        EditDebtTransaction,
        EditDepositeTransaction,
        EditExpenseArticle,
        EditExpenseTransaction,
        EditIncomeArticle,
        EditIncomeTransaction,
        EditTransferTransaction,
        EmptyAccount,
        EnterExpense,
        EnterExpenseValue,
        EnterPassword1Value,
        EnterPassword2Value,
        ExportAccount,
        ExportAllPeriod,
        ExportCurrentMonth,
        ExportCurrentYear,
        ExportLastMonth,
        ExportLastYear,
        ExportToQIF,
        ExportToXML,
        ExportToday,
        FindInHistory,
        HistoryExpenseAllPeriod,
        HistoryExpenseCurrentMonth,
        HistoryExpenseCurrentYear,
        HistoryExpenseLastMonth,
        HistoryExpenseLastYear,
        HistoryExpenseToday,
        HistoryIncomeAllPeriod,
        HistoryIncomeCurrentMonth,
        HistoryIncomeCurrentYear,
        HistoryIncomeLastMonth,
        HistoryIncomeLastYear,
        HistoryIncomeToday,
        Key,
        MakeCategory,
        MakeScreen,
        Month,
        Ok,
        PreviousScreen,
        PreviousScreen2,
        ReportAccount,
        ReportExpenseAllPeriod,
        ReportExpenseCurrentMonth,
        ReportExpenseCurrentYear,
        ReportExpenseLastMonth,
        ReportExpenseLastYear,
        ReportExpenseToday,
        ReportIncomeAllPeriod,
        ReportIncomeCurrentMonth,
        ReportIncomeCurrentYear,
        ReportIncomeLastMonth,
        ReportIncomeLastYear,
        ReportIncomeToday,
        Restore,
        SetCategoryImage,
        SetCategoryText,
        SetCurrency,
        SetDefaultAccount,
        SetupAnimate,
        SetupBacklight,
        SetupBackup,
        SetupReturn,
        SetupScreen,
        SetupSound,
        SetupVibro,
        ShiftState,
        Transfer,
        TransferAccount,
        TransferRate,
        UpDown,
        UpdateCategory,
        Year,
        Expand
    }

    /// <summary>
    /// The screen type option: the screen alone, with the balance panel under it, or on white.
    /// </summary>
    internal enum WideScreenType { wstNone, wstBalance, wstWhite }

    internal enum BackupType { btDay, btWeek, btMonth }

    /// <summary>
    /// Where a new record returns to: the main menu, the account or the category.
    /// </summary>
    internal enum ReturnType { rtMenu, rtAccount, rtCategory }

    internal enum ReportType { General, ByPercent, Pie, Hystogramm }

    internal enum ReportMode { Expanded, Collapsed }

    internal enum ComparableReportType { Month, Year }
}
