/*
 * Draws CircularProgressView as a horizontal Android ProgressBar, rotated and given two tinted
 * ring drawables. The remaining part is the background and the done part is the progress drawable.
 * On each new element a fresh bar is built and both tints and the progress are applied. Property
 * changes then retint a single drawable or animate the bar to the new value. At most one animator
 * runs at a time, and none are started once the renderer is disposed.
 */
using GardaRia.Screens.Shared;
using Xamarin.Forms.Platform.Android;
using AProgressBar = Android.Widget.ProgressBar;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.Core.Graphics.Drawable;
using Xamarin.Essentials;
using System.ComponentModel;
using Android.Views.Animations;
using Android.Animation;
using Android.Util;
using FFImageLoading.Extensions;

namespace GardaRia.Droid.Renderers
{
    public class CircularProgressViewRenderer : ViewRenderer<CircularProgressView, AProgressBar>
    {
        /// <summary>
        /// Length in milliseconds of each progress animation.
        /// </summary>
        private const long AnimationDuration = 250;
        
        /// <summary>
        /// Both drawables are loaded once per renderer and reused across elements, so a retint
        /// changes the same instance the bar already shows.
        /// </summary>
        private readonly Drawable _drawableBackground;
        private readonly Drawable _drawableForeground;

        private ObjectAnimator _lastAnimator;
        private bool _disposed;
        
        public CircularProgressViewRenderer(Context context) : base(context)
        {
            _drawableBackground = context.GetDrawable(Resource.Drawable.ShapeProgressRingCircle);
            // DrawableCompat.Wrap makes SetTint work on the drawable across API levels; the
            // wrapped copy replaces the loaded one.
            _drawableBackground = DrawableCompat.Wrap(_drawableBackground);
            _drawableForeground = context.GetDrawable(Resource.Drawable.ShapeProgressRingArc);
            _drawableForeground = DrawableCompat.Wrap(_drawableForeground);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The flag stops InvalidateProgress from starting new animators on a control that
                // is being torn down.
                _disposed = true;
                _lastAnimator?.Cancel();
                _lastAnimator = null;
            }

            base.Dispose(disposing);
        }

        protected override AProgressBar CreateNativeControl()
        {
            // Max of 100 pairs with the scaling in InvalidateProgress, where a 0..1 progress
            // becomes 0..100.
            var control = new AProgressBar(Context, null, Android.Resource.Attribute.ProgressBarStyleHorizontal)
                {
                    Indeterminate = false,
                    Max = 100,
                    ProgressDrawable = _drawableForeground
                };
            
            // The whole bar is turned a quarter turn counterclockwise about its centre, which also
            // moves where the drawn arc begins.
            control.Rotation = -90f;
            
            return control;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CircularProgressView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // A new bar is made for every attached element, and it must be set before the
                // updates below because they all read Control.
                SetNativeControl(CreateNativeControl());
                UpdateForeground();
                UpdateBackground();
                InvalidateProgress();
                
                // Size requests are in dp and become pixels. For example, 48 by 48 on a density of
                // 2 gives 96 by 96 px. If either request is unset (not above zero), the bar fills
                // its parent.
                if (Element.WidthRequest > 0 && Element.HeightRequest > 0)
                {
                    Control.LayoutParameters = new ViewGroup.LayoutParams(Element.WidthRequest.DpToPixels(), Element.HeightRequest.DpToPixels());
                }
                else
                {
                    Control.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the three properties below touch the native bar; every change, handled or not,
            // still reaches the base renderer afterwards.
            if (e.PropertyName == Xamarin.Forms.ProgressBar.ProgressColorProperty.PropertyName)
            {
                UpdateForeground();
            }
            else if (e.PropertyName == CircularProgressView.RemainingColorProperty.PropertyName)
            {
                UpdateBackground();
            }
            else if (e.PropertyName == Xamarin.Forms.ProgressBar.ProgressProperty.PropertyName)
            {
                InvalidateProgress();
            }
            
            base.OnElementPropertyChanged(sender, e);
        }

        private void UpdateForeground()
        {
            DrawableCompat.SetTint(_drawableForeground, Element.ProgressColor.ToAndroid());
            Control.ProgressDrawable = _drawableForeground;
        }

        private void UpdateBackground()
        {
            // The remaining color goes on the background ring, so the unfilled part of the circle
            // shows through where the progress arc is not drawn.
            DrawableCompat.SetTint(_drawableBackground, Element.RemainingColor.ToAndroid());
            Control.SetBackground(_drawableBackground);
        }

        private void InvalidateProgress()
        {
            if (_disposed)
            {
                return;
            }

            // An earlier animator still running is cancelled, so only the latest one writes
            // the progress.
            _lastAnimator?.Cancel();

            // The animation starts from whatever the bar shows now, which may be a midway value
            // from a cancelled animation.
            var start = Control.Progress;
            // The value is truncated, not rounded: 0.456 becomes 45 and 1.0 becomes 100.
            var end = (int)(Element.Progress * 100);
            
            // The animator sets the bar's "progress" property through its setter, stepping integer
            // values from start to end over 250 ms with a decelerating curve.
            var animator = ObjectAnimator.OfInt(Control, "progress", start, end);
            
            animator.SetDuration(AnimationDuration);
            animator.SetInterpolator(new DecelerateInterpolator());
            animator.Start();
            
            // Only the latest animator is kept; it is cancelled by the next one or on dispose.
            _lastAnimator = animator;
        }
    }
}
