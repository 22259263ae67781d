/*
 * Five crater sizes, Small through Huge, plus a separate Aircraft size.
 */
namespace Falcon.World
{
	public enum CraterSize
	{
		Small,
		Medium,
		Large,
		Huge,
		Aircraft,
	}
}
