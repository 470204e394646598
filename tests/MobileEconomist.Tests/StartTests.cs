/*
 * Tests that a fresh start opens the main menu with its eight buttons and loads the default
 * accounts and categories.
 */
using Xunit;

namespace MobileEconomist.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOpensTheMainMenuWithTheAccountsAndCategoriesLoaded()
        {
            using (var app = new App())
            {
                Assert.Equal("MainMenuScreen", app.ScreenName);
                foreach (string name in new[] { "Expense", "Income", "Operations", "History", "Reports", "Settings", "Info", "Exit" })
                    app.Button(name);
                // Counts of the default root items: two accounts, seven expense and four income
                // categories.
                Assert.Equal(2, ((Item)app.Get("AccountsRootItem")).Items.Count);
                Assert.Equal(7, ((Item)app.Get("ExpenseRootArticles")).Items.Count);
                Assert.Equal(4, ((Item)app.Get("IncomeRootArticles")).Items.Count);
            }
        }
    }
}
