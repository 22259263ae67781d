using System.Text;

namespace Falcon.Cockpits
{
    /// <summary>
    /// Prebakes the monospace string parse to reduce garbage collection.
    /// </summary>
    public static class FastFormattedString
    {
        private const int Capacity = 64;
        /// <summary>
        /// A single shared builder: calls must not overlap, and each result is copied out by
        /// ToString.
        /// </summary>
        private static StringBuilder builder = new StringBuilder(Capacity);

        public static string Build(string format, object value)
        {
            builder.Clear();
            // The monospace tag gives digits a fixed width so changing numbers do not jitter
            // sideways.
            builder.Append("<mspace=.55em>");
            builder.AppendFormat(format, value);
            return builder.ToString();
        }
    }
}
