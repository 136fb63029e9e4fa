// Stand-in for Android.Views (View, ViewGroup, ViewStates, GravityFlags, GestureDetector, MotionEvent),
// Android.Widget.EditText and Android.Text (SpannableString, SpanTypes, Style.ForegroundColorSpan) of Mono.Android.
using System;
using System.Collections.Generic;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterVertical = 16, CenterHorizontal = 1, Center = 17, Fill = 119 }

    /// <summary>A native view: what the device draws for a Xamarin.Forms element.</summary>
    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context pandContext) { Context = pandContext; }

        public Android.Content.Context Context { get; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public ViewStates Visibility { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public bool LongClickable { get; set; }

        public event EventHandler<LongClickEventArgs> LongClick;

        /// <summary>The person holds a finger on the view; true when a handler took it.</summary>
        public bool PerformLongClick()
        {
            if (!LongClickable || LongClick == null) return false;
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool pblnHandled) { Handled = pblnHandled; }
            public bool Handled { get; set; }
        }
    }

    /// <summary>A view that holds and lays out child views.</summary>
    public class ViewGroup : View
    {
        readonly List<View> mlstChildren = new List<View>();

        public ViewGroup(Android.Content.Context pandContext) : base(pandContext) { }

        public int ChildCount => mlstChildren.Count;
        public View GetChildAt(int pintIndex) => pintIndex >= 0 && pintIndex < mlstChildren.Count ? mlstChildren[pintIndex] : null;
        public void AddView(View pandChild) => mlstChildren.Add(pandChild);

        /// <summary>Places the view at left, top, right, bottom and lays out its children (OnLayout).</summary>
        public void Layout(int l, int t, int r, int b) => OnLayout(true, l, t, r, b);

        /// <summary>Places the children within left, top, right, bottom.</summary>
        protected virtual void OnLayout(bool pblnChanged, int l, int t, int r, int b)
        {
        }
    }

    /// <summary>A touch on the screen.</summary>
    public class MotionEvent : Java.Lang.Object
    {
        readonly float mfltX, mfltY;
        MotionEvent(float pfltX, float pfltY) { mfltX = pfltX; mfltY = pfltY; }

        public static MotionEvent Obtain(long plngDownTime, long plngEventTime, int pintAction, float pfltX, float pfltY, int pintMetaState) => new MotionEvent(pfltX, pfltY);
        public float GetX() => mfltX;
        public float GetY() => mfltY;
    }

    public class GestureDetector : Java.Lang.Object
    {
        /// <summary>Takes the gestures a detector finds; each returns true when it took the gesture.</summary>
        public class SimpleOnGestureListener : Java.Lang.Object
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
        }
    }
}

namespace Android.Widget
{
    /// <summary>A text field.</summary>
    public class EditText : Android.Views.View
    {
        public EditText(Android.Content.Context pandContext) : base(pandContext) { }
        public string Text { get; set; }
    }
}

namespace Android.Text
{
    public enum SpanTypes { ExclusiveExclusive = 33, ExclusiveInclusive = 34, InclusiveExclusive = 17, InclusiveInclusive = 18 }

    /// <summary>Text with marked-up ranges (a coloured title).</summary>
    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        readonly string mstrText;
        readonly List<Tuple<Java.Lang.Object, int, int>> mlstSpans = new List<Tuple<Java.Lang.Object, int, int>>();

        public SpannableString(string pstrText) { mstrText = pstrText; }

        public int Length() => mstrText.Length;
        public void SetSpan(Java.Lang.Object pobjWhat, int pintStart, int pintEnd, SpanTypes penmFlags)
        {
            if (pintStart < 0 || pintEnd > mstrText.Length || pintStart > pintEnd) throw new IndexOutOfRangeException("setSpan (" + pintStart + " ... " + pintEnd + ") ends beyond length " + mstrText.Length);
            mlstSpans.Add(Tuple.Create(pobjWhat, pintStart, pintEnd));
        }
        public override string ToString() => mstrText;
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Android.Graphics.Color pandColor) { ForegroundColor = pandColor; }
        public Android.Graphics.Color ForegroundColor { get; }
    }
}
