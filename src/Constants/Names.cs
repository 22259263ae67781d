/*
 * Holds the single string constant kOperator for shared use.
 */
namespace Falcon.Constants
{
	public static class Names
	{
		public const string kOperator = "Overlord";
	}
}
