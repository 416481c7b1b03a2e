using System;
using System.Collections.Generic;

namespace EB
{
    /// <summary>
    /// A list of named weak references, for finding objects that stay alive when they should be
    /// gone, and whether collecting them is switched on.
    /// </summary>
    public static class MemChecker
    {
        public class Node
        {
            public string name;
            public WeakReference weak;
        }

        public static List<Node> nodes = new List<Node>();

        private static bool _collecting;

        public static bool IsCollecting()
        {
            return _collecting;
        }

        public static void EnableCollecting(bool enable)
        {
            _collecting = enable;
        }

        /// <summary>
        /// Drops the nodes whose object has been collected.
        /// </summary>
        public static void RemoveStale()
        {
            nodes.RemoveAll(node => !node.weak.IsAlive);
        }
    }
}
