/*
 * Three update kinds: Update, Fixed, and Late; Update is the default.
 */
namespace Falcon.Utilities
{
	public enum UpdateType
	{
		Update,
		Fixed,
		Late
	}
}
