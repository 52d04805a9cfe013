// Stand-in of Android.Views window, input-event and drawing-surface types for the Android host
// stand-in: the activity's window (flags, token, display), key and touch events a run sends to a
// view, a gesture detector over those events, and a texture view that draws into a bitmap.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum SoftInput { StateHidden = 2, StateAlwaysHidden = 3 }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation180 = 2 }

    [Flags]
    public enum WindowManagerFlags { NotTouchable = 16 }

    public enum Keycode { Enter = 66 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    [Flags]
    public enum MetaKeyStates { None = 0 }

    public class Window : Java.Lang.Object
    {
        internal readonly Android.OS.IBinder Token = new WindowToken();
        internal WindowManagerFlags Flags;

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        sealed class WindowToken : Java.Lang.Object, Android.OS.IBinder { }
    }

    public interface IWindowManager { Display DefaultDisplay { get; } }

    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        internal Display() { }

        /// <summary>
        /// Always Rotation0 here; a phone reports the display's current rotation.
        /// </summary>
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;

        public void GetRealMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(Android.Content.Res.Resources.Instance.DisplayMetrics);
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            DownTime = downTime;
            EventTime = eventTime;
            Action = action;
            this.x = x;
            this.y = y;
        }

        readonly float x, y;

        /// <summary>
        /// The meta state is ignored here; Android keeps it on the event.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, [GeneratedEnum] MotionEventActions action, float x, float y, [GeneratedEnum] MetaKeyStates metaState) =>
            new MotionEvent(downTime, eventTime, action, x, y);

        public MotionEventActions Action { get; }
        public long DownTime { get; }
        public long EventTime { get; }
        public float RawX => x;
        public float RawY => y;
        public float GetX() => x;
        public float GetY() => y;
    }

    /// <summary>Turns a run of touch events into down, scroll, tap and fling callbacks.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        MotionEvent down, last;

        public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = last = e;
                    return listener.OnDown(e);
                case MotionEventActions.Move when down != null:
                    var handled = listener.OnScroll(down, e, last.RawX - e.RawX, last.RawY - e.RawY);
                    last = e;
                    return handled;
                case MotionEventActions.Up when down != null:
                    var start = down;
                    down = null;
                    float dx = e.RawX - start.RawX, dy = e.RawY - start.RawY;
                    // A fixed 10-pixel limit tells a tap from a fling, where Android uses the
                    // device's touch slop; OnShowPress and OnLongPress are never called here.
                    if (Math.Abs(dx) < 10 && Math.Abs(dy) < 10)
                        return listener.OnSingleTapUp(e);
                    // Velocity is averaged over the whole gesture in pixels per second (100 px in
                    // 200 ms gives 500), with no minimum speed; Android measures the recent
                    // movement and flings only above a minimum.
                    var seconds = Math.Max(1, e.EventTime - start.EventTime) / 1000f;
                    return listener.OnFling(start, e, dx / seconds, dy / seconds);
            }
            return false;
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }
    }

    /// <summary>Its surface is a bitmap of the view's size while the view is in a window.</summary>
    public class TextureView : View
    {
        Bitmap surface;

        public TextureView(Context context) : base(context) { }
        public TextureView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetWillNotDraw(bool willNotDraw) { }

        /// <summary>Null while the surface is not available (the view is not in a window or has no size).</summary>
        public Canvas LockCanvas()
        {
            if (!IsAttachedToWindow || Width <= 0 || Height <= 0)
                return null;
            if (surface == null || surface.Width != Width || surface.Height != Height)
                surface = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Rgb565);
            return new Canvas(surface);
        }

        public void UnlockCanvasAndPost(Canvas canvas) { }
    }
}
