using System.Xml;

namespace MobileEconomist.Tests
{
    /// <summary>Changes one setting of a data folder's Options.xml before the program starts.</summary>
    static class Options
    {
        public static void Set(string dir, string name, string value)
        {
            var doc = new XmlDocument();
            doc.Load(dir + "Options.xml");
            ((XmlElement)doc.GetElementsByTagName("Options")[0]).SetAttribute(name, value);
            doc.Save(dir + "Options.xml");
        }
    }
}
