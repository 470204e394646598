/*
 * Helpers for the main form's header drawing and startup. A breadcrumb title is built from the
 * screen path and drawn into a scaled header rectangle, where DrawMultiLineString splits text that
 * is too wide at a separator character onto a top and a bottom half. ScaleRect and the header
 * layout share the static ScaleKoeff factor. GetColorByNumber turns a palette index into a
 * semi-transparent chart color. ConnectToDatabase opens the SQLite connection and brings its
 * schema up to version 3.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MobileEconomist
{
    partial class MainForm : Form
    {
        #region Content screen


        /// <summary>
        /// Draws text on one centred line if it fits r.Width, otherwise on two lines that each take
        /// half of r. When DrawLastChar is false, the final character of the text is dropped before
        /// drawing.
        /// </summary>
        private void DrawMultiLineString(Graphics gr, string text, Rectangle r,
                                        Brush br, Font f, char Separator, StringAlignment sa, bool DrawLastChar)
        {
            if (text.Length == 0)
                return;

            StringFormat sf = new StringFormat();
            sf.FormatFlags |= StringFormatFlags.NoClip;
            sf.Alignment = sa;
            sf.LineAlignment = StringAlignment.Center;

            int stringLength = 0;
            stringLength = (int)gr.MeasureString(text, f).Width;

            // Text that fits is drawn vertically centred in the full rectangle.
            if (stringLength <= r.Width)
            {
                if (!DrawLastChar)
                    text = text.Substring(0, text.Length - 1);

                gr.DrawString(text, f, br, r, sf);
            }
            else
            {
                string remainingText = text;

                string firstLine = "";
                string chunk = "";

                int separatorIndex;

                // Each pass moves one chunk, up to and including the separator, from remainingText
                // to firstLine until firstLine measures at least r.Width.
                while (true)
                {
                    // Example with separator '-' and text "A - B - C". The chunks are "A -", " B
                    // -" and " C". If "A - B -" reaches the width, " B -" is taken back off, so
                    // the top line is "A -" and the bottom line is "B - C".
                    stringLength = (int)gr.MeasureString(firstLine, f).Width;
                    if (stringLength >= r.Width)
                    {
                        // Removes the chunk that pushed the line past the width, so the top line
                        // stays within it. The separator stays at the end of the top line.
                        firstLine = firstLine.Remove(firstLine.LastIndexOf(chunk), chunk.Length);
                        gr.DrawString(firstLine, f, br, new Rectangle(r.Left, r.Top, r.Width, (r.Height / 2)), sf);
                        remainingText = (chunk + remainingText).TrimStart(' ');
                        if (!DrawLastChar)
                            remainingText = remainingText.Substring(0, remainingText.Length - 1);
                        // The bottom half is drawn with NoWrap, which replaces the NoClip flag set
                        // earlier. Any text still too long stays on one line.
                        sf.FormatFlags = StringFormatFlags.NoWrap;
                        gr.DrawString(remainingText, f, br, new Rectangle(r.Left, r.Top + (r.Height/2), r.Width, (r.Height / 2)), sf);
                        break;
                    }

                    // Once the separator runs out, the whole rest of the text becomes the last
                    // chunk. Because the full text is wider than r, the next width check ends the
                    // loop.
                    separatorIndex = remainingText.IndexOf(Separator);

                    if (separatorIndex != -1)
                        chunk = remainingText.Substring(0, separatorIndex + 1);
                    else
                        chunk = remainingText;

                    firstLine += chunk;
                    remainingText = remainingText.Remove(0, chunk.Length);
                }
            }
            sf.Dispose();
        }

        private void MakeContentScreen(Bitmap bm, ScreenClass CurrentScreen)
        {
            Graphics gr = Graphics.FromImage(bm);
            string pathTitle = "";
            // Joins every non-empty ButtonText along the screen path with " - ". Steps without
            // button text are skipped.
            for (int i = 0; i < ScreenPath.Count; i++)
            {
                ScreenPathItem spi = (ScreenPathItem)ScreenPath[i];
                if (spi.ButtonText != "")
                {
                    
                    if (pathTitle != "")
                        pathTitle += " - ";


                    pathTitle += spi.ButtonText;

                }
            }

            if (pathTitle == "")
                pathTitle = GetWord("_Program_name");



            // Passing '-' as the separator means a two-line title breaks only after one of the " -
            // " joins.
            DrawMultiLineString(gr, pathTitle, new Rectangle((int)(12 * ScaleKoeff), 0, (int)(216 * ScaleKoeff), (int)(25 * ScaleKoeff)),
                                                       WhiteBrush, Font8, '-', StringAlignment.Near, true);

            gr.Dispose();


        }
        #endregion

        internal static Rectangle ScaleRect(Rectangle r)
        {
            // Each coordinate is multiplied and truncated toward zero. For example, with a factor
            // of 1.5, X = 10 becomes 15 and Width = 7 becomes 10.
            if (ScaleKoeff != 1)
            {
                r.X = (int)(r.X * ScaleKoeff);
                r.Y = (int)(r.Y * ScaleKoeff);
                r.Width = (int)(r.Width * ScaleKoeff);
                r.Height = (int)(r.Height * ScaleKoeff);
            }
            return r;
        }

        private Color GetColorByNumber(int i)
        {
            // Indices above 23 wrap around: 24 becomes 1 and 46 becomes 0. Index 23 itself is
            // kept.
            if (i > 23)
                i %= 23;

            int alpha = 0xB0;   // semi-transparent

            // Keeps the palette's RGB bits and replaces its alpha with 0xB0.
            return Color.FromArgb((alpha << 24) + (ChartColors[i].ToArgb() & 0x00FFFFFF));


        }

        private bool ConnectToDatabase(string ConnectionString)
        {
            try
            {
                Connection = new System.Data.SQLite.SQLiteConnection(ConnectionString);

                profiler.AddItem("Connection.Open - start");
                Connection.Open();
                profiler.AddItem("Connection.Open - close");


                System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(Connection);



                // If reading the version throws, for example because the misc table is missing,
                // the misc table is created and VERSION is set to '3'. VersionNumber stays 0, so
                // the migration below still adds both columns.
                int VersionNumber = 0;
                try
                {
                    command.CommandText = "select VALUE from misc where KEY='VERSION'";
                    VersionNumber = Convert.ToInt32(command.ExecuteScalar());
                }
                catch
                {

                    command.CommandText = "create table if not exists main.misc('KEY' TEXT,  'VALUE' TEXT)";
                    command.ExecuteNonQuery();
                    command.CommandText = "insert into misc (KEY, VALUE) values ('VERSION', '3')";
                    command.ExecuteNonQuery();
                }


                if (VersionNumber != 3)
                {
                    // Version 0 lacks both the COMMENT and RATE columns, while version 2 lacks
                    // only RATE. After either case, the stored version is set to 3.
                    if (VersionNumber == 0)
                    {
                        command.CommandText = "alter table transactions add column 'COMMENT' TEXT DEFAULT ''";
                        command.ExecuteNonQuery();

                        command.CommandText = "alter table transactions add column 'RATE' TEXT DEFAULT '1'";
                        command.ExecuteNonQuery();
                    }

                    if (VersionNumber == 2)
                    {
                        command.CommandText = "alter table transactions add column 'RATE' TEXT DEFAULT '1'";
                        command.ExecuteNonQuery();
                    }

                    command.CommandText = "update misc set VALUE=3 where KEY='VERSION'";
                    command.ExecuteNonQuery();
                }

                command.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while opening the connection or migrating the schema is reported
                // only through the false return value.
                return false;
            }
        }
    }
}
