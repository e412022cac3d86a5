/*
 * Ordered list of child AST nodes that also keeps the total Width of its children. The parser adds
 * children as tokens and sub-nodes match, and it uses Trim to drop the children added during a
 * failed attempt.
 */
using System;
using FastScript.Utils;

namespace FastScript.Ast
{
  /// <summary>Source code node</summary>
  public class AstNode : AstNodeBase
  {
    private Element[] _children;

    /// <summary>Children count.</summary>
    public int Count { get; private set; }

    /// <summary>Adds child.</summary>
    public void Add(AstNodeBase node)
    {
      // Storage is created on the first Add and doubles whenever it is full: 4, then 8, then 16
      // slots.
      if (_children == null)
        _children = new Element[4];

      if (Count >= _children.Length)
        Array.Resize(ref _children, _children.Length * 2);

      _children[Count++].Node = node;
      Width += node.Width;
    }

    /// <summary>
    /// Rolls back to an earlier Count and Width. Slots past Count are not cleared; later Add calls
    /// overwrite them.
    /// </summary>
    public void Trim(int count, int width)
    {
      Count = count;
      Width = width;
    }

    /// <summary>Element at given index.</summary>
    public AstNodeBase this[int index] => _children[index].Node;

    public override int GetHashCode()
    {
      return unchecked((((1903003160 * -1521134295 +
        Name?.GetHashCode()) ?? 0) * -1521134295 + Width) * -1521134295 + Count);
    }

    public override bool Equals(object obj)
    {
      var node = obj as AstNode;
      if (node != null)
      {
        if (Count != node.Count || Width != node.Width || Name != node.Name)
          return false;

        for (int i = 0; i < Count; i++)
        {
          if (_children[i].Node != node._children[i].Node)
            return false;
        }

        return true;
      }

      return base.Equals(obj);
    }

    public override XmlItem ToXmlItem(XmlItem item)
    {
      item.Name = Name ?? "";
      for (int i = 0; i < Count; i++)
        item.AddItem(this[i].ToXmlItem());
      return item;
    }

    private struct Element
    {
      public AstNodeBase Node;
    }
  }
}
