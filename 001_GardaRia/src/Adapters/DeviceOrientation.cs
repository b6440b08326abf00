/*
 * Two-value orientation type returned by the device info adapter's Orientation property.
 */
namespace GardaRia.Adapters
{
    public enum DeviceOrientation
    {
        Portrait,
        Landscape
    }
}
