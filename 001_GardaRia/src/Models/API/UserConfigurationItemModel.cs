/*
 * One configuration entry as a name/value string pair, built empty or from both values.
 */
namespace GardaRia.Models.API
{
	public class UserConfigurationItemModel
	{
		public string Name { get; set; }
		public string Value { get; set; }


		public UserConfigurationItemModel() { }

		public UserConfigurationItemModel(string name, string value)
		{
			Name = name;
			Value = value;
		}
	}
}
