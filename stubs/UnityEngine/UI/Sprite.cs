// Stand-in for UnityEngine.Sprite: an image asset that an Image shows; no pixels.
namespace UnityEngine
{
    public sealed class Sprite : Object { }
}
