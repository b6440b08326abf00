/*
 * Device and screen metrics in points, orientation, and device and OS details. The push permission
 * inspector reads OSInfo.Version.Major to choose a help page.
 */
namespace GardaRia.Adapters
{
    public interface IDeviceInfoAdapter
    {
        float ScreenWidthInPoints { get; }
        float StatusBarHeightInPoints { get; }
        float SoftButtonsBarHeightInPoints { get; }
        float SoftButtonsBarWidthInPoints { get; }
        Thickness<float> SafeAreaInsets { get; }
        DeviceOrientation Orientation { get; }
        DeviceInfo DeviceInfo { get; }
        OSInfo OSInfo { get; }
    }
}
