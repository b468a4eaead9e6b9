/*
 * Tree node that links to a parent and records its subtree size.
 */
using System.Collections.Generic;


namespace Delaunay
{
    public class Node
    {
        /// <summary>
        /// This one stack is shared by every Node.
        /// </summary>
        public static Stack<Node> pool = new Stack<Node>();

        public Node parent;
        public int treeSize;
    }
}
