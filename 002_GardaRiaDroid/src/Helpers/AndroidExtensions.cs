/*
 * Converts density-independent pixels to physical pixels by the screen density, e.g. 10 dp at
 * density 2.5 gives 25 px.
 */
using Android.Content;

namespace GardaRia.Droid.Helpers
{
    public static class AndroidExtensions
    {
        public static float DpToPx(float dp, Context context)
        {
            return dp * context.Resources.DisplayMetrics.Density;
        }
    }
}
