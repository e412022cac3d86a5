using System.Collections.Generic;

namespace FastScript.Utils
{
  /// <summary>XML element: name, properties (attributes) and child items.</summary>
  public class XmlItem
  {
    private readonly List<XmlItem> _items = new List<XmlItem>();
    private readonly List<KeyValuePair<string, string>> _props = new List<KeyValuePair<string, string>>();

    /// <summary>Name.</summary>
    public string Name { get; set; } = "";

    /// <summary>Parent item (null if the item was not added to another item).</summary>
    public XmlItem Parent { get; private set; }

    /// <summary>Child items count.</summary>
    public int Count => _items.Count;

    /// <summary>Child item at given index.</summary>
    public XmlItem this[int index] => _items[index];

    /// <summary>Properties in document order.</summary>
    public IEnumerable<KeyValuePair<string, string>> Properties => _props;

    /// <summary>Adds child item.</summary>
    /// <param name="item">Item.</param>
    public void AddItem(XmlItem item)
    {
      item.Parent = this;
      _items.Add(item);
    }

    /// <summary>Finds first child item with given name.</summary>
    /// <param name="name">Name.</param>
    /// <returns>Item or null.</returns>
    public XmlItem FindItem(string name)
    {
      foreach (var item in _items)
        if (item.Name == name)
          return item;
      return null;
    }

    /// <summary>Gets property value.</summary>
    /// <param name="name">Property name.</param>
    /// <returns>Value or "" if not found.</returns>
    public string GetProp(string name)
    {
      return GetPropOrNull(name) ?? "";
    }

    /// <summary>Gets property value.</summary>
    /// <param name="name">Property name.</param>
    /// <returns>Value or null if not found.</returns>
    public string GetPropOrNull(string name)
    {
      foreach (var prop in _props)
        if (prop.Key == name)
          return prop.Value;
      return null;
    }

    /// <summary>Sets property value.</summary>
    /// <param name="name">Property name.</param>
    /// <param name="value">Value.</param>
    public void SetProp(string name, string value)
    {
      for (int i = 0; i < _props.Count; i++)
      {
        if (_props[i].Key == name)
        {
          _props[i] = new KeyValuePair<string, string>(name, value);
          return;
        }
      }

      _props.Add(new KeyValuePair<string, string>(name, value));
    }

    /// <summary>Copies properties to another item.</summary>
    /// <param name="item">Destination item.</param>
    public void CopyPropsTo(XmlItem item)
    {
      foreach (var prop in _props)
        item.SetProp(prop.Key, prop.Value);
    }
  }
}
