// Stand-in for Mono.Xml.SecurityParser (internal in stock Mono's corlib): parses XML into a SecurityElement tree.
using System.Security;

namespace Mono.Xml
{
    public class SecurityParser
    {
        SecurityElement root;

        public void LoadXml(string xml)
        {
            root = SecurityElement.FromString(xml);
        }

        public SecurityElement ToXml() => root;
    }
}
