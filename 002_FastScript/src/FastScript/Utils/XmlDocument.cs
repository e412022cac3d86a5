/*
 * Parses XML from text or a stream with LINQ to XML and copies it into an XmlItem tree that
 * replaces Root; before any load, Root is an empty item.
 */
using System.IO;
using System.Xml.Linq;

namespace FastScript.Utils
{
  /// <summary>XML document.</summary>
  public class XmlDocument
  {
    /// <summary>Root item.</summary>
    public XmlItem Root { get; private set; } = new XmlItem();

    /// <summary>Loads XML text.</summary>
    /// <param name="text">XML text.</param>
    public void LoadXml(string text)
    {
      Root = CreateItem(XDocument.Parse(text).Root);
    }

    /// <summary>Loads XML from a stream.</summary>
    /// <param name="stream">Stream.</param>
    public void Load(Stream stream)
    {
      Root = CreateItem(XDocument.Load(stream).Root);
    }

    private static XmlItem CreateItem(XElement element)
    {
      var item = new XmlItem();
      // Only local names are kept, so namespace prefixes are dropped.
      item.Name = element.Name.LocalName;

      // Namespace declarations are skipped, so only ordinary attributes become properties.
      foreach (var attr in element.Attributes())
        if (!attr.IsNamespaceDeclaration)
          item.SetProp(attr.Name.LocalName, attr.Value);

      foreach (var child in element.Elements())
        item.AddItem(CreateItem(child));

      return item;
    }
  }
}
