/*
 * Four surface material types: road, sand, water, and grass.
 */
namespace Falcon.World
{
	public enum MaterialType
	{
        Road,
        Sand,
		Water,
		Grass
	}
}
