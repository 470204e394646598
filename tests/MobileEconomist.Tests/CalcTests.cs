/*
 * Each test opens the calculator from the expense amount screen, carrying an amount in, taps a
 * sequence of keys and checks the value shown or the screen that comes next.
 */
using Xunit;

namespace MobileEconomist.Tests
{
    public class CalcTests
    {
        /// <summary>
        /// The "2" picks a category before the amount's digits. The App is returned undisposed, and
        /// each test disposes of it with using.
        /// </summary>
        static App Calc(string amount)
        {
            var app = new App();
            app.Tap("Expense", "2002", "2");
            foreach (char c in amount)
                app.Tap(c.ToString());
            app.Tap("Calc");
            Assert.Equal("CalcScreen", app.ScreenName);
            Assert.Equal(amount, app.Screen.ScreenValue);
            return app;
        }

        [Fact]
        public void TheResultComesBackAsTheAmountOnALongPressOfEquals()
        {
            using (var app = Calc("12"))
            {
                // The keys are worked left to right: 12 * 3 = 36, then 36 - 6 = 30, and the long
                // press of = takes 30 back to the amount screen.
                app.Tap("*", "3", "-", "6").LongPress("=");

                Assert.Equal("ExpenseDigitsScreen", app.ScreenName);
                Assert.Equal("30", app.Screen.ScreenValue);
            }
        }

        [Fact]
        public void XOnZeroHandsBackTheLastResult()
        {
            using (var app = Calc("7"))
            {
                // 7 / 2 = 3.5, and the second = leaves 3.5 unchanged.
                app.Tap("/", "2", "=", "=");
                Assert.Equal("3.5", app.Screen.ScreenValue);

                app.Tap("c");
                Assert.Equal("0", app.Screen.ScreenValue);
                app.Tap("x");

                Assert.Equal("ExpenseDigitsScreen", app.ScreenName);
                Assert.Equal("3.5", app.Screen.ScreenValue);
            }
        }

        [Fact]
        public void ADotAfterAFractionalResultStartsTheNextNumber()
        {
            using (var app = Calc("7"))
            {
                // After the result 3.5, the + and then the dot begin a new number, so the display
                // shows 0.5 rather than adding to 3.5.
                app.Tap("/", "2", "=", "+", ".", "5");

                Assert.Equal("0.5", app.Screen.ScreenValue);
            }
        }

        [Fact]
        public void TheMemoryKeysAddSubtractRecallAndClear()
        {
            using (var app = Calc("5"))
            {
                // The memory goes 5, then 5 + 2 = 7, then 7 - 1 = 6, which mr shows; mc then
                // clears it to 0.
                app.Tap("m+", "c", "2", "m+", "c", "1", "m-", "c", "mr");
                Assert.Equal("6", app.Screen.ScreenValue);

                app.Tap("mc", "mr");
                Assert.Equal("0", app.Screen.ScreenValue);
            }
        }

        [Fact]
        public void ALongPressOfTheClearKeyLeavesForTheMainMenu()
        {
            using (var app = Calc("5"))
            {
                // A long press of x goes to the main menu, not back to the amount screen.
                app.LongPress("x");

                Assert.Equal("MainMenuScreen", app.ScreenName);
            }
        }
    }
}
