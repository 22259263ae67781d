// Stand-in for the namespace Cysharp.Threading.Tasks.Linq (UniTask's async LINQ): src/ imports it and
// calls nothing from it.
namespace Cysharp.Threading.Tasks.Linq
{
    internal static class AsyncEnumerable
    {
    }
}
