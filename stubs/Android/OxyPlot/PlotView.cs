// Stand-in of OxyPlot.Xamarin.Android's PlotView for the Android host stand-in (that package targets
// Android only): the view holds its model and lays it out at its own size with OxyPlot.Core's SVG
// exporter, as drawing it on a phone does, so that a touch the view hands to the model finds the
// series and points under it.
using Android.Content;
using Android.Util;
using Android.Views;

namespace OxyPlot.Xamarin.Android
{
    public class PlotView : View
    {
        PlotModel model;
        ScreenPoint lastTouch;

        public PlotView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PlotModel Model
        {
            get => model;
            set { model = value; Draw(); }
        }

        /// <summary>Updates the model and renders it at the view's size, once the view has one.</summary>
        void Draw()
        {
            if (model != null && Width > 0 && Height > 0)
                SvgExporter.ExportToString(model, Width, Height, false);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom) => Draw();

        /// <summary>
        /// A touch goes down at its point, moves by the distance from the last point, and goes up:
        /// the model's touch starts, changes, then completes.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (model == null)
                return false;
            var args = new OxyTouchEventArgs { Position = new ScreenPoint(e.GetX(), e.GetY()) };
            if (e.Action == MotionEventActions.Down)
                model.HandleTouchStarted(this, args);
            else if (e.Action == MotionEventActions.Move)
            {
                args.DeltaTranslation = args.Position - lastTouch;
                model.HandleTouchDelta(this, args);
            }
            else if (e.Action == MotionEventActions.Up)
                model.HandleTouchCompleted(this, args);
            lastTouch = args.Position;
            return true;
        }
    }
}
