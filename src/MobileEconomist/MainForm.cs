using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using OpenNETCF.Media;
using OpenNETCF.Drawing.Imaging;
using System.Xml;
using System.Data;
using System.Data.SQLite;
using System.Collections;
using System.Runtime.InteropServices;  // Call WinAPI
using System.Globalization;
using System.Text;
using System.IO;
using Support;
#if AUTHORIZATION_NEED
using ClientAllianceMsm;
#endif
#if STD_CRYPTO                  // Use std func
using System.Security.Cryptography;
#else
using SLCrypto;
#endif

namespace MobileEconomist
    {
    partial class MainForm : System.Windows.Forms.Form
        {
        private const uint SPI_SETFONTSMOOTHING = 75;
        private const uint SPI_GETFONTSMOOTHING = 74;
        private const uint SPIF_UPDATEINIFILE = 1;
        private const int SW_MINIMIZED = 6;

        internal Color[] ChartColors = { 
									   Color.Red,
									   Color.Coral,
									   Color.Yellow,
									   Color.PeachPuff, 
									   Color.Chocolate,
									   Color.SaddleBrown,
									   Color.Tan,
									   Color.PaleGoldenrod, 
									   Color.GreenYellow,
									   Color.Green,   
								       Color.Lime,  
									   Color.Turquoise,   
									   Color.PaleTurquoise,
									   Color.DeepSkyBlue,   
									   Color.Blue,   
									   Color.MediumPurple,    
								       Color.DarkViolet,    
									   Color.Magenta,  
									   Color.Gray,   
									   Color.Black,
									   Color.Red,   
									   Color.OrangeRed,  
									   Color.SaddleBrown,  
									   Color.Tan };
        // Profiler
        Profiler profiler = new Profiler(false);
        // Messages
        bool NeedBotomPanelUpdate = false;
        Rectangle PartUpdateRect = new Rectangle(0, 0, 0, 0);
        Rectangle RowUpdateRect = new Rectangle(0, 0, 0, 0);
        // Options
        WideScreenType wideScreenType = WideScreenType.wstNone;
        BackupType backupType = BackupType.btWeek;
        ReturnType returnType = ReturnType.rtCategory;
        ScreenButton DownButton = null; // Button which mouse has downed
        // Current options
        private int CurrentScreenAccountID = 1;
        private string BottomExpenseValue = "0";
        private string BottomIncomeValue = "0";
        private string BottomSumValue = "0";
        private Item IncomeRootArticles = null;
        private Item ExpenseRootArticles = null;
        private Item AccountsRootItem = null;
        private Item CurrentItem = null;
        private string CurrentItemText = "";
        private string CurrentItemImage = "";
        private string NewCurrency = "";
        private string NewItemText = "";
        private string NewItemImage = "";
        private string CurrentSerial = "";
        private string CurrentCurrency = "";
        private string CurrentNextScreen = "";
        private string CurrentImageNextScreen = "";
        private string CurrentIncomeNextScreen = "";
        private string CurrentExpenseNextScreen = "";
        private string CurrentCurrencyNextScreen = "";
        private ActionTypes CurrentAccountActionType;
        private ActionTypes CurrentIncomeActionType;
        private ActionTypes CurrentExpenseActionType;
        private enum LongOpertionType {lotExport,lotSetNewWeekPeriod,lotRestore,lotBackup};
        private LongOpertionType longOpertionType = LongOpertionType.lotExport;
        private string MainNextScreen = "";
        private string MainActionType = "";
        private string MainDefaultActionButton = "";
        private string Password = "";
        private int PasswordAttempCount = 3;
        private bool DoLoad = false;
        private bool DoUnloadLoad = false;
        private bool DoLoadUserData = false;
        static private string ExePath = Support.SupportUtilities.GetExePath();
        // Timers
        Timer HideTimer = new Timer();
        Timer MouseDownTimer = new Timer();
        Timer MouseUpTimer = new Timer();
        Timer ChartRotateTimer = new Timer();
        Timer LongOperationTimer = new Timer();
        int ChartAutoRotateValue = 0;
        int CurrentKeyIndex = 1;
        string OldKeyName = "";
        // Screen's manager
        Bitmap ActiveBitmap = null;
        Bitmap NextBitmap = null;
        ScreenClass ActiveScreen = null;
        ScreenClass NextScreen = null;
        ArrayList ScreenPath = new ArrayList();
        int SlideOffset = 0;
        int ScreenChangeMode = -1;
        Point MouseDownPos = new Point(0, 0);
        Point MouseMovePos = new Point(0, 0);
        DateTime MouseDownDateTime = DateTime.Now;
        // External File
        static private SQLiteConnection Connection = null;
        XmlDocument XMLDoc = new XmlDocument();
        XmlDocument Options = new XmlDocument();
        string MiscScreenText = "";
        enum MiscScreenType {mstInfo,mstWarning,mstError,mstReam};
        MiscScreenType miscScreenType = MiscScreenType.mstInfo;
        private Bitmap TemplateButtonBitmap = new Bitmap(70,70, PixelFormat.Format32bppRgb);
        static internal bool ShiftState = true;
        private bool ShowWaitingBar = false;

        // Dynamic Options
        string CurrentAccountID = "";
        string CurrentAccountCurrency = "";
        ReportType reportType = ReportType.General;
        ReportMode reportMode = ReportMode.Expanded;
        ComparableReportType comparableReportType = ComparableReportType.Month;
        string CurrentTransactionArticle = "";
        string IncomeSum = "0";
        string ExpenseSum = "0";
        string CurrentMonthBalance = "0";
        string LastMonthBalance = "0";
        string LastYearBalance = "0";
        string CurrentYearBalance = "0";
        RestorePoint CurrentRestorePoint = null;
        int CurrentRestorePointIndex = 0;
        int CurrentRestorePointsSize = 0;
        int CurrentHistoryIndex = 0;
        int CurrentHistorySize = 0;
        int CurrentTransactionID = 0;
        int CurrentChartIndex = 0;
        int CurrentReportIndex = 0;
        int CurrentReportSize = 0;
        double CurrentReportSum = 0.0;
        string CurrentTransactionArticleName = "";
        string CurrentTransactionDT = "";
        short CurrentTransactionYear = 0;
        byte CurrentTransactionMonth = 0;
        byte CurrentTransactionDay = 0;
        byte CurrentTransactionHour = 0;
        byte CurrentTransactionMinute = 0;
        string CurrentTransactionValue = "";
        string CurrentTransactionAccount = "";
        string CurrentTransactionRate = "";
        string CurrentTransactionComment = "";
        string CurrentReportArticleFilter1 = "";
        string CurrentReportArticleFilter2 = "";
        string IncomeReportCategory = "";
        string IncomeReportCategoryID = "0";
        string ExpenseReportCategory = "";
        string ExpenseReportCategoryID = "0";
        string DefaultAccount = "0";
        string TransferAccountID = "";
        string TransferAccountCurrency = "";
        string TransferRate = "1.00";
        string ExportAccount = "0";
        DateTime ExportDate1 = (DateTime.Today.AddDays(-DateTime.Today.Day+1));
        DateTime ExportDate2 = (DateTime.Today.AddDays(-DateTime.Today.Day+1)).AddMonths(1).AddSeconds(-1);
        DateTime ReportDate1 = (DateTime.Today.AddDays(-DateTime.Today.Day + 1));
        DateTime ReportDate2 = (DateTime.Today.AddDays(-DateTime.Today.Day + 1)).AddMonths(1).AddSeconds(-1);
        int ReportMonth = DateTime.Today.Month;
        int ReportYear = DateTime.Today.Year;
        int ReportDay = DateTime.Today.Day;
        int ExportYear = DateTime.Today.Year;
        int ExportMonth = DateTime.Today.Month;
        int ExportDay = DateTime.Today.Day;
        ArrayList RestorePoints = new ArrayList();
        DataTable ReportTable = new DataTable();
        DataTable HistoryTable = new DataTable();
        ArrayList ExpenseArticleTable = new ArrayList();
        ArrayList IncomeArticleTable = new ArrayList();
        ArrayList DepositeArticleTable = new ArrayList();
        NumberFormatInfo NumberFormat = new CultureInfo(CultureInfo.CurrentCulture.Name).NumberFormat;
        System.Collections.Generic.List<string> Accounts = new System.Collections.Generic.List<string>();
        bool DoPlaySound = true;
        bool DoVibrate = true;
        bool DoAnimate = false;
        bool DoBacklight = false;
        private string Language = "en";
        static private System.Collections.Generic.List<string> LanguageTable = new System.Collections.Generic.List<string>();
        static private System.Collections.Generic.List<string> CurrencyTable = new System.Collections.Generic.List<string>();
        static private string LookupKey = "";

        // Custom classes
        OpenNETCF.Media.SoundPlayer SoundOutput = new OpenNETCF.Media.SoundPlayer();

        // Calculator

        private decimal Operand1 = 0;
        private decimal Operand2 = 0;
        private bool IsNewOperand = false;
        private bool IsNewOperandEntered = false;
        private decimal Memory = 0;
        private string Operation = "";

        private ScreenOrientation OriginalOrientation = SystemSettings.ScreenOrientation;
        private int FontSmoothing = 0;

        private string CurrentValue = "";
        internal static Font Font8, Font10, Font12, Font14, Font16, Font19;
        internal static SolidBrush BlackBrush = new SolidBrush(Color.Black);
        internal static SolidBrush WhiteBrush = new SolidBrush(Color.White);
        internal static SolidBrush RedBrush = new SolidBrush(Color.Red);
        internal static SolidBrush OrangeBrush = new SolidBrush(Color.Orange);
        internal static SolidBrush GreenBrush = new SolidBrush(Color.Green);
        internal static SolidBrush GrayBrush = new SolidBrush(Color.Gray);
        internal static SolidBrush RowBrush = new SolidBrush(Color.FromArgb(211, 233, 254));
        internal static SolidBrush BlueBrush = new SolidBrush(Color.FromArgb(70, 174, 252));

        internal static string FontName = "Verdana";
        internal static int ScreenWidth = 0;
        internal static int ScreenHeight = 0;
        internal static float ScaleKoeff = 1f;

        internal static IImagingFactory PNGImageFactory = null;
        internal static IImage MainButtonImage = null;
        internal static IImage a_MainButtonImage = null;
        internal static IImage LongDigitButtonImage = null;
        internal static IImage a_LongDigitButtonImage = null;
        string Password1Value = "";
        int ScrollBarWidth = 9;
        int ScrolSpeed;
        bool StartDrag = false;
        int ItemSize = 18;
        int ScrollOffset = 0;
        Timer SlowTimer = new Timer();
        int SlowTimerCount = 9;
        ArrayList MouseMoveTicksList = new ArrayList(3);
        int MouseMoveTicksPos = 0;
        ArrayList MousePosList = new ArrayList(3);
        int MouseMoveCursorPos = 0;
        bool IsMouseDown = false;

        internal static string BlockedSerials = "_43535340643283244801_25189404505730646685_29863755030134158583_53524701831519029018_55143808052529733307_25504124109141324065_94001785234334658137_10961515031048205483_71232742920332403620_51612294231240715045_50105034572931048913_38321400258644950136_51187560563042772857_14516039523421157124_44492218110033171536_20323525320116350314_20643400337124378140_19214166724514908262_77136301543523850254_19505421324032600363_77234252382271704300_14550908543514315422_01654194406390761326_41080918806516507102_32380950528004320636_64842396614682180457_50051275367081578151_93441594041286120905_61854224127655075025_25142287094462695302_43519354802555990205_44863232358386702910_21221508022540724344_23444245201653504204_02874622014400878833_99180178084700050410_21373625519211241012_51719430363861045442_30007201445978012660_14994481120130313825_21351906074549635032_44921034805262413524_88784481132995026570_23450252103052003230_30043071802358093649_03770843634634945064_35083584553022516303_50928253284652222395_26543062229517646828_19435812713001195685_54287336549396024532_71322166035060952902_31123146211587362708_21243233203342125525_02046230043546543731_56429299123102050324_10601450846833780555_28291940594200670545_89205161881861509280_32022254003175048331_40663241420322582023_21000455250732809450_07909325359420056344_74020381311213038047_71200936381044230446_72431951493572530306_69714722552691161348_99932865252421065100_36205110454835372858_60002403356922510174_45920557051426426052_51472744458100233422_72000110269717495232_58349097042433491203_24139142876951591111_23543025857182286442_71464574193574410124_14521019024608032012_25648450230678024905_63123328838085327875";
        System.Collections.Generic.List<ReportItem> ReportList = new System.Collections.Generic.List<ReportItem>();
        string FindString = "";
        static string Serial = "";

        bool DrawRow = false;

        string HistoryReturnScreen = "";
        internal string[] MainImagesDir = null;
        private IContainer components = null;

        [DllImport("coredll.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref int pvParam, uint fWinIni);
        [DllImport("coredll.dll", EntryPoint = "ShowWindow")]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        public MainForm()
            {
            profiler.AddItem("MainForm create - Start");
            InitializeComponent();
            profiler.AddItem("MainForm create - InitializeComponent end");
            // The device maximizes the form at once; without a window manager Mono does not, so
            // the form takes the whole screen itself.
            this.StartPosition = FormStartPosition.Manual;
            this.Bounds = Screen.PrimaryScreen.Bounds;
            SoundOutput.SoundLocation = ExePath + "\\sounds\\sound1.wav";
            SystemSettings.ScreenOrientation = ScreenOrientation.Angle0;
            SystemParametersInfo(SPI_GETFONTSMOOTHING, 0, ref FontSmoothing, 0);
            int SmoothingParam = 0;
            SystemParametersInfo(SPI_SETFONTSMOOTHING, 1, ref SmoothingParam, 0);
            for (int i = 0; i < 3; i++) MouseMoveTicksList.Add(0);
            for (int i = 0; i < 3; i++) MousePosList.Add(0);
            profiler.AddItem("Timers create");
            ChartRotateTimer.Interval = 400;
            ChartRotateTimer.Enabled = false;
            ChartRotateTimer.Tick += new EventHandler(ChartRotateTimer_Tick);
            MouseUpTimer.Interval = 1000;
            MouseUpTimer.Enabled = false;
            MouseUpTimer.Tick += new EventHandler(MouseUpTimer_Tick);
            HideTimer.Interval = 5;
            HideTimer.Enabled = false;
            HideTimer.Tick += new EventHandler(HideTimer_Tick);
            SlowTimer.Interval = 100;
            SlowTimer.Enabled = false;
            SlowTimer.Tick += new EventHandler(SlowTimer_Tick);
            MouseDownTimer.Interval = 300;
            MouseDownTimer.Enabled = false;
            MouseDownTimer.Tick += new EventHandler(MouseDownTimer_Tick);
            LongOperationTimer.Interval = 200;
            LongOperationTimer.Enabled = false;
            LongOperationTimer.Tick += new EventHandler(LongOperationTimer_Tick);
            ScreenWidth = this.Width;
            ScreenHeight = this.Height;
            if (ScreenHeight == 480) ScreenHeight = 426;
            else if (ScreenHeight == 400) ScreenHeight = 320;
            else if (ScreenHeight >= 800) ScreenHeight = 640;
            ScaleKoeff = ScreenHeight / 320f;
            profiler.AddItem("UpdateFonts");
            UpdateFonts(FontName);
            profiler.AddItem("PNGImageFactory create");
            PNGImageFactory = new ImagingFactory();
            PNGImageFactory.CreateImageFromFile(ExePath + "\\Images\\System\\ButtonTemplate.png", out MainButtonImage);
            PNGImageFactory.CreateImageFromFile(ExePath + "\\Images\\System\\ActiveButtonTemplate.png", out a_MainButtonImage);
            PNGImageFactory.CreateImageFromFile(ExePath + "\\Images\\System\\Digit.png", out LongDigitButtonImage);
            PNGImageFactory.CreateImageFromFile(ExePath + "\\Images\\System\\ActiveDigit.png", out a_LongDigitButtonImage);
            profiler.AddItem("MainForm create - Load options - Start");
            LoadOptions();
            profiler.AddItem("MainForm create - Load options - End");
            profiler.AddItem("MainForm create - End");
            }

        #region Свойства
        private string CurrentAccount { get { return CurrentAccountID; } set { CurrentAccountID = value; CurrentAccountCurrency = this.GetAccountCurrency(CurrentAccountID); } }
        private bool DoWait { set { ShowWaitingBar = value; this.InvalidateScreen(); } }
        private string TransferAccount { get { return TransferAccountID; } set { TransferAccountID = value; TransferAccountCurrency = this.GetAccountCurrency(TransferAccountID); } }
        private int MaxAccountID { get { return this.GetMaxAccountID(); } }
        #endregion

        #region Вспомогательные функции

        private void MakeHistoryPeriod()
            {
            ReportDate1 = DateTime.Today.AddMonths(-1);
            ReportDate2 = (DateTime.Today.AddDays(1)).AddSeconds(-1);
            }
        private void MakeReportPeriod()
            {
            ReportDate1 = (DateTime.Today.AddDays(-DateTime.Today.Day + 1));
            ReportDate2 = (DateTime.Today.AddDays(-DateTime.Today.Day + 1)).AddMonths(1).AddSeconds(-1);
            }
        static private string GetDateTimePeriodString(int Year, int Month, string Language)
            {
            string monthName;
            if (Month != 0)
                {
                monthName = GetWord("_Month" + Month.ToString());
                return monthName[0].ToString().ToUpper() + monthName.Substring(1, monthName.Length - 1) + " " + Year.ToString();
                }
            else return Year.ToString();
            }
        private void MakeButton()
            {
            }
        private string GetAccountCurrency(string ID)
            {
            string currency = "";
            for (int i = 0; i < AccountsRootItem.Items.Count; i++)
                {
                if (AccountsRootItem.Items[i].ID.ToString() == ID)
                    {
                    currency = AccountsRootItem.Items[i].Tag;
                    break;
                    }
                }
            return currency;
            }
        private string GetAccountName(string ID)
            {
            string accountName = GetWord("_Not_defined");

            for (int i = 0; i < AccountsRootItem.Items.Count; i++)
                {
                if (AccountsRootItem.Items[i].ID.ToString() == ID)
                    {
                    accountName = AccountsRootItem.Items[i].Text;
                    break;
                    }
                }
            return accountName;
            }
        private string GetCategoryName(string ID, string Type)
            {
            string categoryName;
            if (ID == "0")
                {
                return GetWord("_All_categories");
                }
            else
                {
                categoryName = "";
                int dashIndex = ID.IndexOf("-");
                if (dashIndex != -1)
                    {
                    if (Type == "Expense")
                        {
                        categoryName = GetExpenseArticleName(ID.Substring(0, dashIndex));
                        if (ID.IndexOf("-0") == -1) categoryName = categoryName + "-" + GetExpenseArticleName(ID);
                        }
                    if (Type == "Income")
                        {
                        categoryName = GetIncomeArticleName(ID.Substring(0, dashIndex));
                        if (ID.IndexOf("-0") == -1) categoryName = categoryName + "-" + GetIncomeArticleName(ID);
                        }
                    if (Type == "Deposite")
                        {
                        categoryName = GetDepositeArticleName(ID.Substring(0, dashIndex));
                        if (ID.IndexOf("-0") == -1) categoryName = categoryName + "-" + GetDepositeArticleName(ID);
                        }
                    }
                else
                    {
                    if (Type == "Expense")
                        {
                        categoryName = GetExpenseArticleName(ID);
                        }
                    if (Type == "Income")
                        {
                        categoryName = GetIncomeArticleName(ID);
                        }
                    if (Type == "Deposite")
                        {
                        categoryName = GetDepositeArticleName(ID);
                        }
                    }
                }
            return categoryName;
            }
        private string GetPassword()
            {
            try
                {
                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("{2DF1C61F-434B-4985-A04A-4F990B1D3A64}");
                return registryKey.GetValue("{81718485-F4B0-46ad-8FF6-786FBE1EA98E}", "").ToString();
                }
            catch
                {
                return "";
                }
            }
        private string MakePassword(string value)
            {
            byte[] ms = MyCrypto1.Make(System.Text.Encoding.UTF8.GetBytes(value));
            string s = "";
            for (int i = 0; i < ms.Length; i++) s = s + string.Format("{0:X}", ms[i]);
            return s;
            }
        private void SetPassword(string value)
            {
            try
                {
                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKey("{2DF1C61F-434B-4985-A04A-4F990B1D3A64}", false);
                Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("{2DF1C61F-434B-4985-A04A-4F990B1D3A64}");

                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("{2DF1C61F-434B-4985-A04A-4F990B1D3A64}", true);
                string s = MakePassword(value);
                registryKey.SetValue("{81718485-F4B0-46ad-8FF6-786FBE1EA98E}", s);
                }
            catch
                {
                }
            }
        private void ClearPassword()
            {
            try
                {
                Password = "";
                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKey("{2DF1C61F-434B-4985-A04A-4F990B1D3A64}", false);
                }
            catch
                {
                }
            }
        private string GetDateTimeFilterStringForExport()
            {
            string filter = "";
            string beginDT;
            string endDT;
            if (ExportDate1 != ExportDate2)
                {
                beginDT = ExportDate1.Year + "-" +
                     ExportDate1.Month.ToString().PadLeft(2, '0')
                     + "-" + ExportDate1.Day.ToString().PadLeft(2, '0') + " " +
                     ExportDate1.Hour.ToString().PadLeft(2, '0') + ":" + ExportDate1.Minute.ToString().PadLeft(2, '0') + ":" + ExportDate1.Second.ToString().PadLeft(2, '0');
                endDT = ExportDate2.Year + "-" +
                     ExportDate2.Month.ToString().PadLeft(2, '0')
                     + "-" + ExportDate2.Day.ToString().PadLeft(2, '0') + " " +
                     ExportDate2.Hour.ToString().PadLeft(2, '0') + ":" + ExportDate2.Minute.ToString().PadLeft(2, '0') + ":" + ExportDate2.Second.ToString().PadLeft(2, '0');
                filter = " and DT>='" + beginDT + "' and DT<='" + endDT + "'";
                }
            else filter = "";
            return filter;
            }
        #endregion


        }
    }
