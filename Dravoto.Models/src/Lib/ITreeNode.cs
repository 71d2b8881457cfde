/*
 * Tree node with a title, a key, any payload object in Item, a parent link and child nodes.
 */
using System.Collections.Generic;

namespace Dravoto.Models.Lib
{
    public interface ITreeNode
    {
        string Title { get; set; }
        string Key { get; set; }
        object Item { get; set; }
        ITreeNode Parent { get; set; }
        IEnumerable<ITreeNode> Children { get; set; }
    }
}
