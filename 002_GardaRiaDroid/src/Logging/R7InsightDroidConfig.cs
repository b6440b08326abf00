/*
 * Supplies the Android R7Insight logging configuration by overriding Token with a fixed string.
 */
using GardaRia.Logging;
using Xamarin.Forms.Internals;

namespace GardaRia.Droid.Logging
{
    [Preserve(AllMembers= true)]
    public class R7InsightDroidConfig : R7InsightConfig
    {
        public R7InsightDroidConfig() { }

        public override string Token => "YOUR_R7INSIGHT_TOKEN";
    }
}
