using System;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace WELVANIX.Common.Serialization {
  public class XmlSerializer : IDisposable {

    /// <summary>
    /// Root element named after the object's type, one element per public property, static ones included
    /// </summary>
    public XmlDocument Serialize(Object entity) {
      XmlDocument xdoc = new XmlDocument();
      XmlElement root = xdoc.CreateElement(entity.GetType().Name);
      xdoc.AppendChild(root);
      foreach(PropertyInfo pi in entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)) {
        XmlElement element = xdoc.CreateElement(pi.Name);
        element.InnerText = Convert.ToString(pi.GetValue(entity), CultureInfo.InvariantCulture);
        root.AppendChild(element);
      }
      return xdoc;
    }

    public void Dispose() {
    }
  }
}
