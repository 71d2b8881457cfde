/*
 * Event data carrying the Button that raised a click, or null when built with the parameterless
 * constructor.
 */
using System;

using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib
{
    public class ButtonClickedEventArgs : EventArgs
    {
        public ButtonClickedEventArgs() { }
        public ButtonClickedEventArgs(Button button)
        {
            Button = button;
        }

        public Button   Button { get; private set; }
    }
}
