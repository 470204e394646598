/*
 * Adds, edits and deletes expense and income categories through the settings screens, then checks
 * the saved en_<kind>_articles.xml files, the records and the painted pixels. Category finds an
 * item by its path of IDs, Pick pages through the pictures until it finds one, and Pixel samples
 * the form as it is drawn.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Xunit;

namespace MobileEconomist.Tests
{
    public class CategoryTests
    {
        /// <summary>The category with this path of IDs ("1", "1/3") in en_kind_articles.xml.</summary>
        static XmlElement Category(App app, string kind, string ids)
        {
            var doc = new XmlDocument();
            doc.Load(app.Dir + "languages/en/en_" + kind + "_articles.xml");
            string path = "/Item";
            // For example, "1/3" becomes /Item/Items/Item[@ID='1']/Items/Item[@ID='3']. When no
            // item matches, the result is null.
            foreach (string id in ids.Split('/'))
                path += "/Items/Item[@ID='" + id + "']";
            return (XmlElement)doc.SelectSingleNode(path);
        }

        /// <summary>Turns the picture pages until the picture is shown, and taps it.</summary>
        static void Pick(App app, string image)
        {
            for (;;)
            {
                foreach (ScreenButton b in app.Screen.Buttons)
                    if (b.Image == image)
                    {
                        app.Tap(b.Name);
                        return;
                    }
                // If a page has no More button, Button's assert fails the test.
                app.Tap("More");
            }
        }

        /// <summary>The colour of a point of the form as it is painted.</summary>
        static Color Pixel(App app, int x, int y)
        {
            using (var bmp = new Bitmap(app.Form.Width, app.Form.Height))
            {
                app.Form.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                return bmp.GetPixel(x, y);
            }
        }

        [Fact]
        public void ASubcategoryIsAddedWithAPictureAndTakesRecords()
        {
            using (var app = new App())
            {
                // "1" opens expense category 1, and "New" adds a subcategory under it.
                app.Tap("Settings", "Categories", "Expense", "1", "Actions", "New", "Name").Type("tea").Tap("Ok", "Picture");
                Pick(app, @"Images\user\Gifts.png");
                app.Tap("Ok");

                XmlElement tea = Category(app, "expense", "1/3");
                Assert.Equal("Tea", tea.GetAttribute("Text"));
                // The picture is saved relative to the Images folder and written with '\'.
                Assert.Equal(@"user\Gifts.png", tea.GetAttribute("Image"));
                Assert.Equal("ExpenseArticles1:0", app.ScreenName);

                app.LongPress("Back").Tap("Expense", "2002", "1", "1-3", "4", "Ok", "Ok");
                // The button "1-3" and the stored ARTICLE "1-3" both join the category ID and the
                // subcategory ID with '-'.
                Assert.Equal("1-3", app.Query("select ARTICLE from transactions where ARTICLE<>'0'").Rows[0][0]);
            }
        }

        [Fact]
        public void ANewCategoryNeedsAName()
        {
            using (var app = new App())
            {
                // Ok with no name leaves the program on the new category screen.
                app.Tap("Settings", "Categories", "Income", "Actions", "New", "Ok");
                Assert.Equal("NewIncomeArticleScreen", app.ScreenName);

                app.Tap("Name").Type("tip").Tap("Ok", "Ok");
                XmlElement tip = Category(app, "income", "5");
                Assert.Equal("Tip", tip.GetAttribute("Text"));
                Assert.Equal("IncomeArticles0:0", app.ScreenName);
            }
        }

        [Fact]
        public void ACategoryIsRenamedGivenAPackPictureAndMovedDown()
        {
            // The pictures in this folder appear on the picture pages, as Pick finding the red
            // file shows.
            string pack = Path.Combine(Path.GetTempPath(), "MobileEconomistImagesPack");
            string file = "me-test-" + Guid.NewGuid().ToString("N") + ".png";
            Directory.CreateDirectory(pack);
            using (var red = new Bitmap(48, 48))
            {
                Graphics.FromImage(red).Clear(Color.Red);
                red.Save(Path.Combine(pack, file), System.Drawing.Imaging.ImageFormat.Png);
            }
            try
            {
                using (var app = new App())
                {
                    app.Tap("Settings", "Categories", "Income", "3", "Actions", "Edit", "Name").Type("aid").Tap("Ok", "Picture");
                    Pick(app, @"MobileEconomistImagesPack\" + file);
                    Assert.Equal(Color.Red.ToArgb(), Pixel(app, 124, 171).ToArgb());
                    app.Tap("1", "Ok", "Back");

                    XmlElement aid = Category(app, "income", "3");
                    Assert.Equal("Aid", aid.GetAttribute("Text"));
                    Assert.Equal(@"MobileEconomistImagesPack\" + file, aid.GetAttribute("Image"));
                    // The ".." of the XPath stays unused here: NextSibling being null shows that
                    // category 3 is now the last of its siblings after the move down.
                    Assert.Null(aid.NextSibling);
                    ScreenButton tile = app.Button("3");
                    // The 26 matches the offset that App.MouseDown adds to a button's bounds, and
                    // 33 points into the middle of the tile.
                    Assert.Equal(Color.Red.ToArgb(), Pixel(app, tile.BoundsRect.X + 33, tile.BoundsRect.Y + 26 + 33).ToArgb());
                }
            }
            finally
            {
                File.Delete(Path.Combine(pack, file));
                // Directory.Delete throws IOException when the folder still holds other files, and
                // that case is ignored.
                try { Directory.Delete(pack); } catch (IOException) { }
            }
        }

        [Fact]
        public void DeletedCategoriesLeaveTheRecordScreens()
        {
            using (var app = new App())
            {
                app.Tap("Settings", "Categories", "Expense", "1", "1-2", "Delete");
                Assert.Equal("ExpenseArticles1:0", app.ScreenName);
                app.Tap("Back", "2", "Actions", "Delete");

                // A deleted category stays in the file and is marked Deleted="true".
                Assert.Equal("true", Category(app, "expense", "1/2").GetAttribute("Deleted"));
                Assert.Equal("true", Category(app, "expense", "2").GetAttribute("Deleted"));
                app.LongPress("Back").Tap("Expense", "2002");
                // GetButtonByName returns null here, where App.Button would fail its assert, so
                // this checks that the deleted categories are left off the record screens.
                Assert.Null(app.Screen.GetButtonByName("2"));
                app.Tap("1");
                Assert.Null(app.Screen.GetButtonByName("1-2"));
                app.Button("1-1");
            }
        }
    }
}
