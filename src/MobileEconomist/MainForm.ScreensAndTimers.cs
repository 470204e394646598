/*
 * Builds screen objects from an XML layout and runs the main form's timer-driven behaviour.
 * LoadScreen sends special screen names to generator methods and sets the shared Current... fields
 * that later paged screens read. Any other name is looked up as an element in XMLDoc; its buttons
 * come from LoadButtonsFromNode, shared set first and then its own, and ArrangeButtons lays them
 * out. The timers handle eased scrolling, chart rotation, deferred restore, export and backup,
 * delayed press and release handling, and slide transitions that move NextBitmap and NextScreen
 * into the Active fields. InvalidateScreen and DrawListFromString repaint and draw into the screen
 * area.
 */
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using Microsoft.WindowsCE.Forms;

namespace MobileEconomist
{
	internal partial class MainForm : Form
	{
		/// <summary>
		/// Appends one ScreenButton per "Button" child to sc.Buttons, in document order. Name and
		/// Text attributes are required, because a missing attribute gives null and reading Value
		/// from it throws. Action_Type, NextScreen and DefaultActionButton are screen-level
		/// fallbacks for buttons whose own XML leaves these unset.
		/// </summary>
		private void LoadButtonsFromNode(ScreenClass sc,XmlNode ButtonsNode, string Action_Type,string NextScreen, string DefaultActionButton)
		{
			XmlNode buttonNode=null;
			for(int i=0;i<ButtonsNode.ChildNodes.Count;i++)
			{
				if(ButtonsNode.ChildNodes[i].Name=="Button")
				{
					buttonNode=ButtonsNode.ChildNodes[i];
					
					ScreenButton btn=new ScreenButton(sc);

					btn.Name=buttonNode.Attributes["Name"].Value;
					btn.Text=GetWord(buttonNode.Attributes["Text"].Value);
					// Only the exact value "0" means false, so "no" or "" also turns the flag on.
					if(buttonNode.Attributes["DigitDraw"]!=null) 
						btn.DigitDraw=(buttonNode.Attributes["DigitDraw"].Value=="0"?false:true);
					if(buttonNode.Attributes["KeyDraw"]!=null) 
						btn.KeyDraw=(buttonNode.Attributes["KeyDraw"].Value=="0"?false:true);
					if(buttonNode.Attributes["MonthDraw"]!=null) 
						btn.MonthDraw=(buttonNode.Attributes["MonthDraw"].Value=="0"?false:true);
					if(buttonNode.Attributes["DefaultButton"]!=null) 
						btn.DefaultActionButton=buttonNode.Attributes["DefaultButton"].Value;
					if(buttonNode.Attributes["Tag"]!=null) 
						btn.Tag=buttonNode.Attributes["Tag"].Value;
					// On screens whose action type is not "Article", a ShowOnArticlesSelect button
					// is dropped: continue skips it before sc.Buttons.Add, so it never appears.
					if(Action_Type!="Article")
						if(buttonNode.Attributes["Type"]!=null)
							if(buttonNode.Attributes["Type"].Value=="ShowOnArticlesSelect") continue;
					if(buttonNode.Attributes["AutoPosButton"]!=null) 
						btn.AutoPosButton=(buttonNode.Attributes["AutoPosButton"].Value=="0"?false:true);

					// Declared outside the child loop, so a later Action node without a Type
					// attribute keeps the type read from an earlier one instead of falling back.
					string Type="";
					for(int j=0;j<buttonNode.ChildNodes.Count;j++)
					{
						if(buttonNode.ChildNodes[j].Name=="Action")
						{
							XmlNode actionNode=buttonNode.ChildNodes[j];

							if(actionNode.Attributes["Type"]!=null)
							{
								Type=actionNode.Attributes["Type"].Value;

							}
							// With no type on the action, the screen-level Action_Type is used,
							// and the screen default button also applies if the button had none of
							// its own.
							if(Type=="")
							{
								if(btn.DefaultActionButton=="")
								{
									btn.DefaultActionButton=DefaultActionButton;
								}
								Type=Action_Type;
							}
							btn.ActionType=GetActionTypes(Type);

							// Only these action types, plus MakeScreen below, read NextScreen from
							// the action; for others it stays unset here and may be filled from
							// the screen-level fallback.
							if(btn.ActionType==ActionTypes.AddExpenseTransaction || btn.ActionType==ActionTypes.AddIncomeTransaction
								|| btn.ActionType==ActionTypes.AddDepositeTransaction
								|| btn.ActionType==ActionTypes.EditExpenseTransaction || btn.ActionType==ActionTypes.EditIncomeTransaction
								|| btn.ActionType==ActionTypes.EditDepositeTransaction
								|| btn.ActionType==ActionTypes.Delete || btn.ActionType==ActionTypes.DeleteRestorePoint
								|| btn.ActionType==ActionTypes.Month || btn.ActionType==ActionTypes.Year
								|| btn.ActionType==ActionTypes.Article || btn.ActionType==ActionTypes.TransferAccount
								|| btn.ActionType==ActionTypes.TransferRate || btn.ActionType==ActionTypes.Transfer
								|| btn.ActionType==ActionTypes.EmptyAccount 
								|| btn.ActionType==ActionTypes.SetCategoryImage || btn.ActionType==ActionTypes.SetCategoryText 
								|| btn.ActionType==ActionTypes.CloseTransaction 
								|| btn.ActionType==ActionTypes.FindInHistory)
							{
								if(actionNode.Attributes["NextScreen"]!=null)
								{
									btn.NextScreen=actionNode.Attributes["NextScreen"].Value;
								}
							}
							// Cancel buttons take PreviousScreen instead, which is a separate
							// field from NextScreen.
							if(btn.ActionType==ActionTypes.Cancel)
							{
								if(actionNode.Attributes["PreviousScreen"]!=null)
								{
									btn.PrevScreen=actionNode.Attributes["PreviousScreen"].Value;
								}
							}
							if(btn.ActionType==ActionTypes.MakeScreen)
							{
								if(actionNode.Attributes["NextScreen"]!=null)
								{
									btn.NextScreen=actionNode.Attributes["NextScreen"].Value;
								}
							}
						}
						if(buttonNode.ChildNodes[j].Name=="Image")
						{
							XmlNode imagesNode=buttonNode.ChildNodes[j];
							// The stored path is relative, but the existence check is made under
							// ExePath. On InfoScreen the language's about image replaces the XML
							// image whenever that file exists.
							btn.Image="Images\\"+imagesNode.Attributes["Name"].Value;
							if(sc.Name=="InfoScreen" &&  File.Exists(ExePath+"languages\\"+this.Language+"\\"+this.Language+"_about.png")) 
								btn.Image="languages\\"+this.Language+"\\"+this.Language+"_about.png";

							// X and Y are optional and are left unset so ArrangeButtons can place
							// the button. Width and Height are required, and non-numeric text
							// makes Convert.ToInt32 throw.
							if(imagesNode.Attributes["X"]!=null)
							{
								btn.BoundsRect.X=Convert.ToInt32(imagesNode.Attributes["X"].Value);							
							}
							if(imagesNode.Attributes["Y"]!=null)
							{
								btn.BoundsRect.Y=Convert.ToInt32(imagesNode.Attributes["Y"].Value);							
							}
							btn.BoundsRect.Width=Convert.ToInt32(imagesNode.Attributes["Width"].Value);
							btn.BoundsRect.Height=Convert.ToInt32(imagesNode.Attributes["Height"].Value);
						}
					}
					// The screen-level NextScreen is used when neither the action nor anything
					// earlier set one.
					if(btn.NextScreen=="")
					{
						btn.NextScreen=NextScreen;
					}
					sc.Buttons.Add(btn);
				}
			}
		}

		/// <summary>
		/// Returns null for an empty name, an unknown element, or a missing or empty shared button
		/// set. The order of checks matters: exact names come before the StartsWith branches
		/// because names such as "ExpenseArticlesRootScreen" also match the "ExpenseArticles"
		/// prefix and would otherwise reuse stale Current... values.
		/// </summary>
		private ScreenClass LoadScreen(string Name)
		{
			if(Name!="")
			{
				if(Name.StartsWith("LanguagesScreen"))
				{
					return MakeLanguagesScreen(Name);
				}
				if(Name=="PasswordScreen")
				{
					return MakePasswordScreen("FirstPasswordScreen",ActionTypes.None,"MainMenuScreen");
				}
				// Root entries store the action type and target screen in the Current... fields
				// before building page "IncomeArticles0:0". Later page names reach the prefix
				// branches below, which read those fields, so the root must be loaded first.
				if(Name=="IncomeArticlesRootScreen")
				{
					CurrentIncomeActionType=ActionTypes.MakeScreen;
					CurrentIncomeNextScreen="IncomeDigitsScreen";
					return MakeIncomeArticlesScreen("IncomeArticles0:0",CurrentIncomeActionType,CurrentIncomeNextScreen);
				}
				if(Name=="IncomeArticlesChangeRootScreen")
				{
					CurrentIncomeActionType=ActionTypes.EditIncomeTransaction;
					CurrentIncomeNextScreen="HistoryReturnScreen";
					return MakeIncomeArticlesScreen("IncomeArticles0:0",CurrentIncomeActionType,CurrentIncomeNextScreen);
				}
				if(Name=="ExpenseArticlesRootScreen")
				{
					CurrentExpenseActionType=ActionTypes.MakeScreen;
					CurrentExpenseNextScreen="ExpenseDigitsScreen";
					return MakeExpenseArticlesScreen("ExpenseArticles0:0",CurrentExpenseActionType,CurrentExpenseNextScreen);
				}
				if(Name=="ExpenseArticlesChangeRootScreen")
				{
					CurrentExpenseActionType=ActionTypes.EditExpenseTransaction;
					CurrentExpenseNextScreen="HistoryReturnScreen";
					return MakeExpenseArticlesScreen("ExpenseArticles0:0",CurrentExpenseActionType,CurrentExpenseNextScreen);
				}
				// Each image entry only changes where the shared ImagesScreen pages lead after a
				// choice is made.
				if(Name=="EnterNewExpenseArticleImageScreen")
				{
					CurrentImageNextScreen="NewExpenseArticleScreen";
					return MakeImageSelectScreen("ImagesScreen0",CurrentImageNextScreen);
				}
				if(Name=="EnterNewIncomeArticleImageScreen")
				{
					CurrentImageNextScreen="NewIncomeArticleScreen";
					return MakeImageSelectScreen("ImagesScreen0",CurrentImageNextScreen);
				}
				if(Name=="EnterIncomeArticleImageScreen")
				{
					CurrentImageNextScreen="IncomeArticleEditScreen";
					return MakeImageSelectScreen("ImagesScreen0",CurrentImageNextScreen);
				}
				if(Name=="EnterExpenseArticleImageScreen")
				{
					CurrentImageNextScreen="ExpenseArticleEditScreen";
					return MakeImageSelectScreen("ImagesScreen0",CurrentImageNextScreen);
				}
				if(Name=="ExpenseArticlesManagementScreen")
				{
					CurrentExpenseActionType=ActionTypes.MakeScreen;
					CurrentExpenseNextScreen="ExpenseArticleEditScreen";
					return MakeExpenseArticlesScreen("ExpenseArticles0:0",CurrentExpenseActionType,CurrentExpenseNextScreen);
				}
				if(Name=="IncomeArticlesManagementScreen")
				{
					CurrentIncomeActionType=ActionTypes.MakeScreen;
					CurrentIncomeNextScreen="IncomeArticleEditScreen";
					return MakeIncomeArticlesScreen("IncomeArticles0:0",CurrentIncomeActionType,CurrentIncomeNextScreen);
				}
				// Both currency entries build the same first page and differ only in the stored
				// follow-up screen.
				if(Name=="EnterCurrencyScreen")
				{
					CurrentCurrencyNextScreen="AccountEditScreen";
					return MakeCurrencyScreen("CurrencyScreen0",CurrentCurrencyNextScreen);
				}
				if(Name=="EnterNewCurrencyScreen")
				{
					CurrentCurrencyNextScreen="NewAccountScreen";
					return MakeCurrencyScreen("CurrencyScreen0",CurrentCurrencyNextScreen);
				}
				// Account screens keep CurrentAccountActionType and CurrentNextScreen for their
				// later "AccountsScreen..." pages.
				if(Name=="DefaultAccountSelectScreen")
				{
					CurrentAccountActionType=ActionTypes.SetDefaultAccount;
					CurrentNextScreen="AccountsSetupScreen";
					return MakeAccountsScreen("AccountsScreen0:0",CurrentAccountActionType,CurrentNextScreen);
				}
				if(Name=="AccountsManagmentScreen")
				{
					CurrentAccountActionType=ActionTypes.MakeScreen;
					CurrentNextScreen="AccountEditScreen";
					return MakeAccountsScreen("AccountsScreen0:0",CurrentAccountActionType,CurrentNextScreen);
				}
				if(Name=="OperationsAccountScreen")
				{
					CurrentAccountActionType=ActionTypes.MakeScreen;
					CurrentNextScreen="OperationsScreen";
					return MakeAccountsScreen("AccountsScreen0:0",CurrentAccountActionType,CurrentNextScreen);
				}
				if(Name=="HistoryAccountScreen")
				{
					CurrentAccountActionType=ActionTypes.MakeScreen;
					CurrentNextScreen="HistoryMainScreen";
					return MakeAccountsScreen("AccountsScreen0:0",CurrentAccountActionType,CurrentNextScreen);
				}
				if(Name=="ExpenseAccountScreen")
				{
					CurrentAccountActionType=ActionTypes.MakeScreen;
					CurrentNextScreen="ExpenseArticlesRootScreen";
					return MakeAccountsScreen("AccountsScreen0:0",CurrentAccountActionType,CurrentNextScreen);
				}
				if(Name=="IncomeAccountScreen")
				{
					CurrentAccountActionType=ActionTypes.MakeScreen;
					CurrentNextScreen="IncomeArticlesRootScreen";
					return MakeAccountsScreen("AccountsScreen0:0",CurrentAccountActionType,CurrentNextScreen);
				}
				
				if(Name=="TransferAccountScreen")
				{
					CurrentAccountActionType=ActionTypes.TransferAccount;
					CurrentNextScreen="TransferScreen";
					return MakeAccountsScreen("AccountsScreen0:0",CurrentAccountActionType,CurrentNextScreen);
				}
                if (Name == "ExportAccountScreen")
                {
                    CurrentAccountActionType = ActionTypes.ExportAccount;
                    CurrentNextScreen = "DataExportScreen";
                    return MakeAccountsScreen("AccountsScreen0:0", CurrentAccountActionType, CurrentNextScreen);
                }
				if(Name=="ReportsAccountScreen")
				{
					CurrentAccountActionType=ActionTypes.ReportAccount;
					CurrentNextScreen="ReportsMainScreen";                 
					return MakeAccountsScreen("AccountsScreen0:0",CurrentAccountActionType,CurrentNextScreen); 
				}
				// This exact name is checked before the "CurrencySelectScreen" prefix so it resets
				// the target to ReportsMainScreen; other pages keep the last target.
				if(Name=="CurrencySelectScreen0")
				{
					CurrentCurrencyNextScreen="ReportsMainScreen";
					return MakeCurrencySelectScreen("CurrencySelectScreen0",CurrentCurrencyNextScreen);
				}
				if(Name=="Report1ExpenseArticlesRootScreen")
				{
					CurrentExpenseActionType=ActionTypes.Article;
					CurrentExpenseNextScreen="Report1ExpenseSetupScreen";
					return MakeExpenseArticlesScreen("ExpenseArticles0:0",CurrentExpenseActionType,CurrentExpenseNextScreen);
				}
				if(Name=="Report1IncomeArticlesRootScreen")
				{
					CurrentIncomeActionType=ActionTypes.Article;
					CurrentIncomeNextScreen="Report1IncomeSetupScreen";
					return MakeIncomeArticlesScreen("IncomeArticles0:0",CurrentIncomeActionType,CurrentIncomeNextScreen);
				}
				if(Name=="Report2ExpenseArticlesRootScreen")
				{
					CurrentExpenseActionType=ActionTypes.Article;
					CurrentExpenseNextScreen="Report2ExpenseSetupScreen";
					return MakeExpenseArticlesScreen("ExpenseArticles0:0",CurrentExpenseActionType,CurrentExpenseNextScreen);
				}
				if(Name=="Report2IncomeArticlesRootScreen")
				{
					CurrentIncomeActionType=ActionTypes.Article;
					CurrentIncomeNextScreen="Report2IncomeSetupScreen";
					return MakeIncomeArticlesScreen("IncomeArticles0:0",CurrentIncomeActionType,CurrentIncomeNextScreen);
				}
				if (Name == "HistoryIncomeArticlesRootScreen")
				{
					CurrentIncomeActionType = ActionTypes.Article;
					CurrentIncomeNextScreen = "IncomeHistorySetupScreen";
					return MakeIncomeArticlesScreen("IncomeArticles0:0", CurrentIncomeActionType, CurrentIncomeNextScreen);
				}
				if (Name == "HistoryExpenseArticlesRootScreen")
				{
					CurrentExpenseActionType = ActionTypes.Article;
					CurrentExpenseNextScreen = "ExpenseHistorySetupScreen";
					return MakeExpenseArticlesScreen("ExpenseArticles0:0", CurrentExpenseActionType, CurrentExpenseNextScreen);
				}
				// Paging branches: the name carries the page, and the action and target come from
				// whichever root entry ran last.
				if(Name.StartsWith("ExpenseArticles"))
				{
					return MakeExpenseArticlesScreen(Name,CurrentExpenseActionType,CurrentExpenseNextScreen);
				}
				if(Name.StartsWith("IncomeArticles"))
				{
					return MakeIncomeArticlesScreen(Name,CurrentIncomeActionType,CurrentIncomeNextScreen);
				}
				if(Name.StartsWith("AccountsScreen"))
				{
					return MakeAccountsScreen(Name,CurrentAccountActionType,CurrentNextScreen);
				}
				// EnterExpenseScreen matches none of the prefixes above or below, so its position
				// among them does not matter.
				if(Name=="EnterExpenseScreen")
				{
					CurrentExpenseActionType=ActionTypes.MakeScreen;
					CurrentExpenseNextScreen="ExpenseArticleEditScreen";
					return MakeEnterExpenseScreen("EnterExpenseScreen",CurrentExpenseActionType,CurrentExpenseNextScreen);
				}
				if(Name.StartsWith("CurrencyScreen"))
				{
					return MakeCurrencyScreen(Name,CurrentCurrencyNextScreen);
				}
				if(Name.StartsWith("CurrencySelectScreen"))
				{
					return MakeCurrencySelectScreen(Name,CurrentCurrencyNextScreen);
				}
				if(Name.StartsWith("ImagesScreen"))
				{
					return MakeImageSelectScreen(Name,CurrentImageNextScreen);
				}
				// GetElementsByTagName searches the whole document, so the first element with this
				// tag in document order defines the screen.
				XmlNodeList nl=XMLDoc.GetElementsByTagName(Name);
				if(nl.Count==0) return null;
				ScreenClass sc=new ScreenClass(ExePath);
				XmlNode screenNode=nl[0];
				sc.Name=screenNode.Name;
				// These entry screens start with an empty value so typing starts from nothing; all
				// others start at "0".
				if(sc.Name=="EnterExpenseDigitsScreen" || sc.Name=="SetPassword1Screen"  || sc.Name=="SetPassword2Screen") 
					sc.ScreenValue="";
				else sc.ScreenValue="0";
				XmlNode ButtonsNode=null;
				for(int i=0;i<screenNode.ChildNodes.Count;i++)
				{
					if(screenNode.ChildNodes[i].Name=="Buttons")
					{
						ButtonsNode=screenNode.ChildNodes[i];
						break;
					}
				}

				// The MainNextScreen, MainDefaultActionButton and MainActionType fields are only
				// written when the Buttons attribute is present, and they persist between calls. A
				// screen without that attribute therefore inherits the values left by the last
				// screen that set them.
				if(screenNode.Attributes["Buttons"]!=null)
				{
					string sharedButtonsName=screenNode.Attributes["Buttons"].Value;
					if(screenNode.Attributes["NextScreen"]!=null)
					{
						MainNextScreen=screenNode.Attributes["NextScreen"].Value;
					}
					if(screenNode.Attributes["DefaultButton"]!=null)
					{
						MainDefaultActionButton=screenNode.Attributes["DefaultButton"].Value;
					}
					if(screenNode.Attributes["Action_Type"]!=null)
					{
						MainActionType=screenNode.Attributes["Action_Type"].Value;
					}
					if(sharedButtonsName!="")
					{
						nl=XMLDoc.GetElementsByTagName(sharedButtonsName);
						// A missing or childless shared element fails the whole screen with null,
						// even when the screen has its own Buttons node. The first child is
						// treated as the button container.
						if(nl.Count==0 || nl[0].ChildNodes.Count==0) return null;

						LoadButtonsFromNode(sc,nl[0].ChildNodes[0],MainActionType,MainNextScreen,MainDefaultActionButton);
					}
				}

				// Own buttons are added after the shared ones, so they follow them in sc.Buttons
				// and in auto-position order.
				if(ButtonsNode!=null)
				{
					LoadButtonsFromNode(sc,ButtonsNode,MainActionType,MainNextScreen,MainDefaultActionButton);
				}


				// Without a valid serial, the first button, which must exist, moves up to Y=54,
				// and a register button at a fixed 19,200 with size 72x90 is added, leading to
				// EnterExpenseScreen.
				if(Name=="InfoScreen") 
				{
					if(!CheckSerial())
					{
						((ScreenButton)sc.Buttons[0]).BoundsRect.Y=54;
						ScreenButton btn=new ScreenButton(sc);
						btn.ActionType=ActionTypes.MakeScreen;
						btn.Image="Images\\System\\Register.png";
						btn.NextScreen="EnterExpenseScreen";
						btn.Text=GetWord("_Register");
						btn.BoundsRect.X=19; btn.BoundsRect.Y=200; btn.BoundsRect.Width=72; btn.BoundsRect.Height=90;
						sc.Buttons.Add(btn);
					}
				}

				// Runs after the extra InfoScreen button so it is counted in the layout too.
				ArrangeButtons(sc);
				return sc;
			}
			return null;
		}

		/// <summary>
		/// Does nothing when no button is auto-positioned, so fully manual layouts keep their XML
		/// coordinates. Otherwise every button is moved. Manual buttons go on the fixed row with a
		/// 1-based row index, and auto buttons get a 1-based pos. With 3 auto and 1 manual, the
		/// manual button gets row 1 and the autos get positions 1, 2 and 3 out of 3.
		/// </summary>
		private void ArrangeButtons(ScreenClass sc)
		{
			int pos=1;
			int row=1;
			int AutoButtonCount=0;
			int ManualButtonCount=0;
			for(int i=0;i<sc.Buttons.Count;i++)
			{
				ScreenButton btn=(ScreenButton)sc.Buttons[i];
				if(btn.AutoPosButton) AutoButtonCount++;
				else ManualButtonCount++;
			}
			if(AutoButtonCount<=0) return;
			for(int i=0;i<sc.Buttons.Count;i++)
			{
				ScreenButton btn=(ScreenButton)sc.Buttons[i];
				// manual buttons go into a fixed row
				if(!btn.AutoPosButton)
				{
					btn.BoundsRect.Y=ScreenInfoClass.GetFixedButtonTop(AutoButtonCount);
					btn.BoundsRect.X=ScreenInfoClass.GetFixedButtonLeft(ManualButtonCount,row);
					row++;
					continue;
				}
				// calculating buttons position
				Point p=ScreenInfoClass.GetButtonPosition(AutoButtonCount,pos);
				btn.BoundsRect.X=p.X;
				btn.BoundsRect.Y=p.Y;
				pos++;
			}
		}

		/// <summary>
		/// Left empty without calling the base, so the form background is not erased before
		/// painting.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		
		/// <summary>
		/// Eased scroll: each tick moves ScrollOffset by Tag*count*2 while count drops. From 9 with
		/// Tag 1, the steps are 18, 16, …, 2, totalling 90, and the final -5 leaves a net 85. Tag
		/// must hold a boxed int or the cast throws.
		/// </summary>
		private void SlowTimer_Tick(object sender, System.EventArgs e)
		{
			ScrollOffset=ScrollOffset+(int)this.Tag*SlowTimerCount*2;
			InvalidateScreen();
			SlowTimerCount--;
			if(SlowTimerCount<=0)
			{
				ScrollOffset=ScrollOffset-(int)this.Tag*5;
				SlowTimerCount=9;
				SlowTimer.Enabled=false;
				InvalidateScreen();
			}
		}
		private void ChartRotateTimer_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// Wraps the chart index in both directions over the chart's items. With an empty
				// list the index ends at -1. Any exception in a tick is ignored.
				CurrentChartIndex+=ChartAutoRotateValue;
				// Example: with 4 items, index 3 plus 1 gives 4, which wraps to 0; index 0 minus 1
				// wraps to 3.
				if(CurrentChartIndex<0) CurrentChartIndex=ReportList.Count-1;
				if(CurrentChartIndex>ReportList.Count-1) CurrentChartIndex=0;

				InvalidateScreen();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Disabled first so the deferred operation runs only once. Each case shows an info or
		/// error screen and clears DoWait. Operation types not listed leave DoWait unchanged.
		/// </summary>
		private void LongOperationTimer_Tick(object sender, System.EventArgs e)
		{
			LongOperationTimer.Enabled=false;
			switch(longOpertionType)
			{
				case LongOpertionType.lotRestore:
				{
					if(MakeRestore())
					{
						this.MakeMiscScreen(MiscScreenType.mstInfo,GetWord("_Restore_message1"));
						// A successful restore sets this flag, which HideTimer_Tick checks to
						// repaint the whole form instead of only the screen area.
						NeedBotomPanelUpdate=true;
					}
					else
					{
						this.MakeMiscScreen(MiscScreenType.mstError,GetWord("_Restore_message2"));
					}
					DoWait=false;
					break;
				}
				case LongOpertionType.lotExport:
				{
					if(!GetXMLReport())
					{
						this.MakeMiscScreen(MiscScreenType.mstError,GetWord("_Export_message2"));
					}
					else
					{
						this.MakeMiscScreen(MiscScreenType.mstInfo,GetWord("_Export_message1"));
					}
					DoWait=false;
					break;
				}
				case LongOpertionType.lotBackup:
				{
					if(MakeBackup(""))
					{
						this.MakeMiscScreen(MiscScreenType.mstInfo,GetWord("_Backup_message1"));
					}
					else
					{
						this.MakeMiscScreen(MiscScreenType.mstError,GetWord("_Backup_message2"));
					}
					DoWait=false;
					break;
				}

			}
		}

		/// <summary>
		/// Delayed release handling: CurrentKeyIndex goes back to 1. When the screen value is a
		/// single character, shift is cleared and the active bitmap and content are rebuilt before
		/// repainting.
		/// </summary>
		private void MouseUpTimer_Tick(object sender, System.EventArgs e)
		{
			MouseUpTimer.Enabled=false;
			CurrentKeyIndex=1;
			if(ActiveScreen.ScreenValue.Length==1)
			{
				ShiftState=false;
				ActiveBitmap=ActiveScreen.GetScreen();
				MakeContentScreen(ActiveBitmap,ActiveScreen);
				InvalidateScreen();
			}
			else InvalidateScreen();
		}

		/// <summary>
		/// Future starts use a 300 ms delay. The timer stops before the delayed click so it fires
		/// once, at the stored MouseDownPos.
		/// </summary>
		private void MouseDownTimer_Tick(object sender, System.EventArgs e)
		{
			MouseDownTimer.Interval=300;
			MouseDownTimer.Enabled=false;
			OnScreenClick(MouseDownPos,false);
		}

		/// <summary>
		/// In wstNone the screen is vertically centred. Example: Height 320 and ScreenHeight 268
		/// give a top of 26 and a height of 294, covering down to the form's bottom. The wide modes
		/// repaint the top ScreenHeight rows, and any other mode repaints nothing.
		/// </summary>
		private void InvalidateScreen()
		{
			if(wideScreenType==WideScreenType.wstNone)
				this.Invalidate(new Rectangle(0,(this.Height-ScreenHeight)/2,this.Width,this.Height-(this.Height-ScreenHeight)/2));
			else if(wideScreenType==WideScreenType.wstBalance)
				this.Invalidate(new Rectangle(0,0,this.Width,MainForm.ScreenHeight));
			else if(wideScreenType==WideScreenType.wstWhite)
				this.Invalidate(new Rectangle(0,0,this.Width,MainForm.ScreenHeight));
		}

		/// <summary>
		/// Drives the screen change. ScreenStep uses integer division, so a width of 240 moves 8
		/// pixels per tick and 480 moves 16; at 240 the slide ends on tick 31, when 248 exceeds
		/// 240.
		/// </summary>
		private void HideTimer_Tick(object sender, System.EventArgs e)
		{
			bool finalReached=false;
			int ScreenStep=ScreenWidth/240;
			if(this.DoAnimate)
			{
				// Mode 1 slides in the negative direction and every other mode in the positive
				// one. Both finish the same way: the old bitmap is disposed, the next bitmap and
				// screen become active, the Next fields are cleared and the timer stops.
				if(ScreenChangeMode!=1) 
				{
					SlideOffset=SlideOffset+8*ScreenStep;
					if(SlideOffset>ScreenWidth)
					{
						SlideOffset=0;
						ActiveBitmap.Dispose();
						ActiveBitmap=NextBitmap;
						NextBitmap=null;
						ActiveScreen=NextScreen;
						NextScreen=null;
						HideTimer.Enabled=false;
						if(NeedBotomPanelUpdate) 
						{
							this.Invalidate();
						}
						InvalidateScreen();
						finalReached=true;
					}
				}
				if(ScreenChangeMode==1) 
				{
					SlideOffset=SlideOffset-8*ScreenStep;
					if(SlideOffset<-ScreenWidth)
					{
						SlideOffset=0;
						ActiveBitmap.Dispose();
						ActiveBitmap=NextBitmap;
						NextBitmap=null;
						ActiveScreen=NextScreen;
						NextScreen=null;
						HideTimer.Enabled=false;
						if(NeedBotomPanelUpdate) 
						{
							this.Invalidate();
						}
						InvalidateScreen();
						finalReached=true;
					}
				}
			}
			else
			{
				SlideOffset=0;
				ActiveBitmap.Dispose();
				ActiveBitmap=NextBitmap;
				NextBitmap=null;
				ActiveScreen=NextScreen;
				NextScreen=null;
				HideTimer.Enabled=false;
				if(NeedBotomPanelUpdate) 
				{
					this.Invalidate();
				}
				else InvalidateScreen();
				finalReached=true;
			}
			// Ticks in the middle of the slide only repaint the screen area.
			if(finalReached==false) InvalidateScreen();
		}

		/// <summary>
		/// Centring uses measured heights: each line's height plus 2*ScaleKoeff, summed, minus 2,
		/// and clamped so the offset is never negative. Lines are then drawn at a fixed
		/// 14*ScaleKoeff pitch, so the two can differ. Empty entries are skipped but keep their
		/// slot because i still advances.
		/// </summary>
		private void DrawListFromString(Graphics gr, string text, Rectangle r,Brush br, Font f, char Separator,StringAlignment sa)
		{
			string [] lines=text.Split(Separator);
			StringFormat strFormat=new StringFormat();
			strFormat.Alignment=sa;
			strFormat.LineAlignment=StringAlignment.Center;
			int total_height=0;
			for(int i=0;i<lines.Length;i++)
			{
				total_height=total_height+(int)(gr.MeasureString(lines[i],f).Height+2*MainForm.ScaleKoeff);
			}
			total_height=total_height-2;
			int y_displ=(r.Height-total_height)/2;
			if(y_displ<0) y_displ=0;

			for(int i=0;i<lines.Length;i=i+1)
			{
				if(lines[i]=="") continue;
				if(lines[i][0]==Separator) continue;

				// From the sixth line on (index above 4), a single "..." is drawn in that slot and
				// drawing stops. Empty entries are skipped before this test, so an empty sixth
				// entry lets the loop continue.
				if(i>4) 
				{
					gr.DrawString(
						"...",
						f,
						br,
						new Rectangle(r.Left,y_displ+r.Top+(int)(i*14*MainForm.ScaleKoeff),r.Width,(int)(14f*MainForm.ScaleKoeff)),
						strFormat
						);
					break;
				}
				gr.DrawString(
					lines[i],
					f,
					br,
					new Rectangle(r.Left,y_displ+r.Top+(int)(i*14*MainForm.ScaleKoeff),r.Width,(int)(14f*MainForm.ScaleKoeff)),
					strFormat
					);
			}
		}
	}
}
