/*
 * Immutable record of a device's manufacturer, model and code name, set once through the
 * constructor, plus a fixed width constant of 320.
 */
namespace GardaRia.Adapters
{
    public sealed class DeviceInfo
    {
        public const double iPhone5PortraitWidth = 320d;

        public string CodeName { get; }

        public string Manufacturer { get; }

        public string Model { get; }

        public DeviceInfo(
            string manufacturer,
            string model,
            string codeName)
        {
            this.Manufacturer = manufacturer;
            this.Model = model;
            this.CodeName = codeName;
        }
    }
}
