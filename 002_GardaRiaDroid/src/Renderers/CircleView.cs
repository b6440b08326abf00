/*
 * Draws the shared Circle element as a native Android view. Whoever creates it passes the screen
 * density and sets ShapeView. Each OnDraw then reads the element's colors and thickness afresh,
 * and draws nothing while ShapeView is null.
 */
using System;
using Android.Content;
using Android.Graphics;
using GardaRia.Screens.Shared;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace GardaRia.Droid.Renderers
{
    /// <summary>
    /// Draws the Forms Circle: filled, then outlined with its stroke thickness in dp.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CircleView : Android.Views.View
    {
        private readonly float _density;

        public CircleView(float density, Context context) : base(context)
        {
            _density = density;
        }

        public Circle ShapeView { get; set; }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            if (ShapeView == null)
            {
                return;
            }

            var strokeWidth = (float)ShapeView.StrokeThickness * _density;
            // Taking one stroke width off the diameter keeps the stroke, which is centered on the
            // radius, inside the view. Thickness 2 at density 3 gives 6 px, so a 100 by 80 px view
            // gets radius (80 - 6) / 2 = 37, and the stroke's outer edge reaches 40.
            var radius = (Math.Min(Width, Height) - strokeWidth) / 2f;

            using (var paint = new Paint { AntiAlias = true })
            {
                paint.SetStyle(Paint.Style.Fill);
                paint.Color = ShapeView.FillColor.ToAndroid();
                canvas.DrawCircle(Width / 2f, Height / 2f, radius, paint);

                if (strokeWidth > 0)
                {
                    paint.SetStyle(Paint.Style.Stroke);
                    paint.StrokeWidth = strokeWidth;
                    paint.Color = ShapeView.StrokeColor.ToAndroid();
                    canvas.DrawCircle(Width / 2f, Height / 2f, radius, paint);
                }
            }
        }
    }
}
