/*
 * Slides a Frame in from above and out downwards, using half the screen height as the travel
 * distance. Open makes the frame visible and animates TranslationY from minus half the height to
 * zero. Close animates it down to plus half and hides it when that finishes. Each method aborts
 * the other's animation first so the two never run together.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CarRadar.Behaviors
{
    public class CarPopUpBehavior : OpenCloseBaseBehavior<Frame>
    {
        /// <summary>
        /// Read once when the behavior is created.
        /// </summary>
        private double _screenHeight = DeviceDisplay.ScreenMetrics.Height;

        public CarPopUpBehavior()
        {
        }

        protected override void Close()
        {
            View.AbortAnimation("Open");
            View.Animate("Close", v => View.TranslationY = v, 0, _screenHeight / 2, length: 250, easing: Easing.SinIn, finished: (d, b) => View.IsVisible = false);
        }

        protected override void Open()
        {
            View.AbortAnimation("Close");
            View.IsVisible = true;
            View.Animate("Open", v => View.TranslationY = v, -_screenHeight / 2, 0, length: 250, easing: Easing.SinOut);
        }

        protected override void InitializeView()
        {
            base.InitializeView();
            View.IsVisible = false;
        }

    }
}
