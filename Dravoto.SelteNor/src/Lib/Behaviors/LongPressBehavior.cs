using System;
using Xamarin.Forms;

namespace Dravoto.SelteNor.Lib.Behaviors
{
    /// <summary>
    /// Raises LongPressed when the button stays pressed for Duration milliseconds.
    /// </summary>
    public class LongPressBehavior : Behavior<Button>
    {
        /// <summary>
        /// A count of presses; each timer remembers its own number, so only the timer of the latest
        /// press can fire.
        /// </summary>
        private int _pressCount;
        private bool _isPressed;

        public event EventHandler LongPressed;

        /// <summary>
        /// The hold time in milliseconds; a change applies to presses that come after it.
        /// </summary>
        public int Duration { get; set; } = 1000;

        protected override void OnAttachedTo(Button bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.Pressed += Button_Pressed;
            bindable.Released += Button_Released;
        }

        protected override void OnDetachingFrom(Button bindable)
        {
            bindable.Pressed -= Button_Pressed;
            bindable.Released -= Button_Released;
            base.OnDetachingFrom(bindable);
        }

        private void Button_Pressed(object sender, EventArgs e)
        {
            _isPressed = true;
            // For example, press at 0 ms, release at 400, press again at 600: at 1000 ms the first
            // timer holds 1 while the count is 2, so it skips. The second timer fires at 1600 if
            // the button is still held.
            var press = ++_pressCount;
            Device.StartTimer(TimeSpan.FromMilliseconds(Duration), () =>
            {
                // Only the press still held since this timer started counts.
                if (_isPressed && press == _pressCount)
                    LongPressed?.Invoke(sender, EventArgs.Empty);
                // Returning false makes the timer one-shot.
                return false;
            });
        }

        private void Button_Released(object sender, EventArgs e)
        {
            // Only the flag is cleared; a pending timer checks it when it fires.
            _isPressed = false;
        }
    }
}
