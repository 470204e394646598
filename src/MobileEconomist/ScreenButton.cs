/*
 * Holds the data for one button on a ScreenClass page: its label and image, optional loaded bitmap
 * and drawing-style flags, bounds, action type with the screens to move between, an optional Item,
 * and lock, enable and selection state. The constructor only links the button to its parent
 * screen.
 */
using System;
using System.Drawing;

namespace MobileEconomist
{
    class ScreenButton
    {
        internal ScreenClass Parent;
        internal String Name;
        internal String Text;
        internal String Image;

        internal Bitmap ActiveBitmap = null;

        /// <summary>
        /// Rectangle is a struct held in a field, so callers change Width, Height, X and Y directly
        /// on it, as the picker builders do.
        /// </summary>
        internal Rectangle BoundsRect = new Rectangle();

        internal ActionTypes ActionType = ActionTypes.None;

        internal String PrevScreen = "";
        internal String NextScreen = "";
        internal String DefaultActionButton = "";

        internal Boolean AutoPosButton = false;

        internal object Tag = null;

        internal Boolean DigitDraw = false;
        internal Boolean MonthDraw = false;
        internal Boolean KeyDraw = false;

        /// <summary>
        /// The Item this button stands for. It is null unless a caller sets it.
        /// </summary>
        internal Item item = null;
        internal Boolean Locked = false;
        internal Boolean Enabled = true;
        internal Boolean Selected = false;

        internal ScreenButton(ScreenClass parent)
        {
            this.Parent = parent;
        }
    }
}
