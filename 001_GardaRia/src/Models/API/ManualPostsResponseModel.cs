/*
 * Manual posting data made of configuration name/value items plus an Instagram posts section.
 */
namespace GardaRia.Models.API
{
	using System.Collections.Generic;

	public class ManualPostsResponseModel
	{
		public IList<UserConfigurationItemModel> Config { get; set; }
		public PostsResponseSectionModel Instagram { get; set; }
	}
}
