/*
 * Three Unity tag name constants; each string must match a tag defined in the project.
 */
namespace Falcon.Constants
{
	public static class Tags
	{
		public const string Environment = "Environment";
		public const string MapCamera = "MapCamera";
		public const string CockpitCamera = "CockpitCamera";
	}
}
