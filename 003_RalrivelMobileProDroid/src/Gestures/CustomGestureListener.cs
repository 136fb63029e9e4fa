using System;
using Android.Views;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Droid.Gestures
{
    /// <summary>
    /// Raises OnSwipeLeft or OnSwipeRight for a fling that is mostly horizontal and passes both
    /// thresholds below. Vertical or short flings raise nothing.
    /// </summary>
    public class CustomGestureListener : GestureDetector.SimpleOnGestureListener
    {
        private const int SWIPE_THRESHOLD = 100;
        private const int SWIPE_VELOCITY_THRESHOLD = 100;
        private MotionEvent mandLastDownMotionEvent;

        public event EventHandler OnSwipeLeft;
        public event EventHandler OnSwipeRight;

        public override bool OnDown(MotionEvent e)
        {
            // Kept as a fallback start point for OnFling. Returning true claims the gesture so
            // that later fling callbacks arrive.
            mandLastDownMotionEvent = e;
            return true;
        }

        //Good Reference: https://code.tutsplus.com/tutorials/android-sdk-working-with-gestures-and-touch-events--mobile-19834
        public override bool OnFling(MotionEvent pandDownMotionEvent, MotionEvent pandUpMotionEvent, float velocityX, float velocityY)
        {
            try
            {
                //This was added due to a crash when the pandDownMotionEvent would sometime be null
                if (pandDownMotionEvent == null)
                {
                    // If no down event was ever stored, the GetY call below throws and the catch
                    // handles it.
                    pandDownMotionEvent = mandLastDownMotionEvent;
                }

                // Example: from (300,200) to (150,240) with velocityX -900 gives |diffX| 150,
                // which is above |diffY| 40 and above 100. diffX is negative, so OnSwipeLeft
                // fires.
                var diffY = pandUpMotionEvent.GetY() - pandDownMotionEvent.GetY();
                var diffX = pandUpMotionEvent.GetX() - pandDownMotionEvent.GetX();

                //If the finger movements are long enough and fast enough we assume user wants to swipe and not simply stumbled upon a pixel
                if (Math.Abs(diffX) > Math.Abs(diffY) && Math.Abs(diffX) > SWIPE_THRESHOLD && Math.Abs(velocityX) > SWIPE_VELOCITY_THRESHOLD)
                {
                    //Determine if the diff X is positive or negative (Left or Right)
                    if (diffX > 0)
                    {
                        if (OnSwipeRight != null)
                        {
                            OnSwipeRight(this, null);
                        }
                    }
                    else
                    {
                        if (OnSwipeLeft != null)
                        {
                            OnSwipeLeft(this, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Exceptions are thrown sometimes when there is no Client Profile active. This can happen when they are merging and there is no client active.
                if (MobileProApp.Instance != null && MobileProApp.Instance.HasActiveClientProfile())
                {
                    //Record Error if there is a crash
                    ErrorLogger.LogError(ErrorSeverity.Error, "App Crash. Swipe Operation Exception Encountered.", ex);
                }
            }

            // The base result is returned whether or not a swipe event fired.
            return base.OnFling(pandDownMotionEvent, pandUpMotionEvent, velocityX, velocityY);
        }
    }
}
