/*
 * Holds fixed layout tables and returns positions from them by one-based count and index.
 * ButtonsSchemes gives the top-left corner of each of one to six buttons, laid out in one or two
 * rows. FixedButtonTop and FixedButtonsLeft give the row and the columns of fixed buttons.
 */
using System.Drawing;

namespace MobileEconomist
{
    internal class ScreenInfoClass
    {
        public ScreenInfoClass()
        {

        }
        /// <summary>
        /// Indexed by button count minus one; GetButtonPosition(5, 4) returns (88, 110).
        /// </summary>
        static readonly object[] ButtonsSchemes = new object[]
        { 
                                        new Point[] 
					{
						new Point(88,64)   //               1
					}, 
					new Point[] 
					{
						new Point(32,64),    //    1             2
						new Point(136,64)
					},
					new Point[] 
					{
						new Point(12,64),
						new Point(88,64),    //    1        2        3
						new Point(164,64)
					},
					new Point[] 
					{
						new Point(32,17),
						new Point(136,17),   //    1        2
						new Point(32,110),
						new Point(136,110)   //    3        4
					},
					new Point[] 
					{
						new Point(32,17),
						new Point(136,17),   //    1        2
						new Point(12,110),
						new Point(88,110),
						new Point(164,110)   //      3      4        5
					},
					new Point[] 
					{
						new Point(12,17),
						new Point(88,17),   //    1        2        3
						new Point(164,17),
						new Point(12,110),
						new Point(88,110),   //    4        5        6
						new Point(164,110)
					}                        
                                   };
         
        /// <summary>
        /// One to three buttons sit at 157, four to six at 203; GetFixedButtonTop has no guard, so
        /// a count outside 1 to 6 throws IndexOutOfRangeException.
        /// </summary>
        static readonly int[] FixedButtonTop = new int[]     {157,157,157,
			                                     203,203,203};
        static readonly object[] FixedButtonsLeft = new object[]
        {
            new int[] {88},
            new int[] {32,136},
            new int[] {12,88,164}
        };


        /// <summary>
        /// Counts or positions outside the tables are caught and give (0, 0).
        /// </summary>
        internal static Point GetButtonPosition(int ButtonsCount, int ButtonsNumber)
        {
            try
            {
                return ((Point[])ButtonsSchemes[ButtonsCount - 1])[ButtonsNumber - 1];
            }
            catch { return new Point(0, 0); }
        }

        internal static int GetFixedButtonTop(int ButtonsCount)
        {
            return FixedButtonTop[ButtonsCount - 1];
        }

        /// <summary>
        /// Only one to three fixed buttons have columns; any other count or position returns 0.
        /// </summary>
        internal static int GetFixedButtonLeft(int FixedButtonsCount, int FixedButtonNumber)
        {
            try
            {
                return ((int[])FixedButtonsLeft[FixedButtonsCount - 1])[FixedButtonNumber - 1];
            }
            catch { return 0; }
        }
    }
}
