// Stand-in for the Aras IOM client library: an Item is its AML, and apply() hands that AML to
// the stand-in Innovator server (Server.cs) instead of posting it to the server URL.
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Aras.IOM
{
    /// <summary>
    /// Calls through these classes reach a local SQLite file by way of Server instead of an
    /// Innovator server, so CreateHttpServerConnection ignores innovatorServerUrl and keeps only
    /// the database, user name and password.
    /// </summary>
    public static class IomFactory
    {
        public static Innovator CreateInnovator(HttpServerConnection connection)
        {
            return new Innovator(connection);
        }

        public static HttpServerConnection CreateHttpServerConnection(string innovatorServerUrl, string database, string userName, string password)
        {
            return new HttpServerConnection(database, userName, password);
        }
    }

    public interface IServerConnection
    {
    }

    public class HttpServerConnection : IServerConnection
    {
        private readonly string _userName;
        private readonly string _password;
        private bool _loggedIn;

        internal HttpServerConnection(string database, string userName, string password)
        {
            Server = new Server(database);
            _userName = userName;
            _password = password;
        }

        internal Server Server { get; }

        public Item Login()
        {
            Item result = new Item(null, Server.Login(_userName, _password));
            _loggedIn = !result.isError();
            return result;
        }

        /// <summary>
        /// unlockOnLogout is ignored; the real Logout with true unlocks the user's locked items,
        /// but this stub only clears the logged-in flag, after which every apply returns a Fault.
        /// </summary>
        public void Logout(bool unlockOnLogout)
        {
            _loggedIn = false;
        }

        internal XmlDocument Apply(XmlElement aml)
        {
            return _loggedIn ? Server.Apply(aml) : Server.Fault("Not logged in.");
        }
    }

    public class Innovator
    {
        private readonly HttpServerConnection _connection;

        internal Innovator(HttpServerConnection connection)
        {
            _connection = connection;
        }

        public static string ScalcMD5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        public IServerConnection getConnection()
        {
            return _connection;
        }

        public Item newItem(string itemTypeName, string action)
        {
            XmlDocument dom = new XmlDocument();
            dom.LoadXml("<AML><Item/></AML>");
            Item item = new Item(this, dom);
            item.node.SetAttribute("type", itemTypeName);
            if (!string.IsNullOrEmpty(action))
            {
                item.node.SetAttribute("action", action);
            }
            return item;
        }

        internal XmlDocument Apply(XmlElement aml)
        {
            return _connection.Apply(aml);
        }
    }

    public class Item
    {
        private readonly Innovator _innovator;
        public XmlDocument dom;
        public XmlElement node;

        internal Item(Innovator innovator, XmlDocument dom)
        {
            _innovator = innovator;
            this.dom = dom;
            node = dom.SelectSingleNode("AML/Item | //Result/Item") as XmlElement;
        }

        public void setAttribute(string name, string value)
        {
            node.SetAttribute(name, value);
        }

        public void setID(string id)
        {
            node.SetAttribute("id", id);
        }

        public void setProperty(string name, string value)
        {
            Property(name).InnerText = value ?? string.Empty;
        }

        public void setPropertyItem(string name, Item item)
        {
            XmlElement property = Property(name);
            property.RemoveAll();
            property.AppendChild(dom.ImportNode(item.node, true));
        }

        public void setRelatedItem(Item item)
        {
            setPropertyItem("related_id", item);
        }

        public void addRelationship(Item item)
        {
            XmlElement relationships = node["Relationships"] ?? (XmlElement)node.AppendChild(dom.CreateElement("Relationships"));
            relationships.AppendChild(dom.ImportNode(item.node, true));
        }

        public Item apply()
        {
            return new Item(_innovator, _innovator.Apply(node));
        }

        public bool isError()
        {
            return dom.SelectSingleNode("//*[local-name()='Fault']") != null;
        }

        public override string ToString()
        {
            return dom.OuterXml;
        }

        private XmlElement Property(string name)
        {
            return node[name] ?? (XmlElement)node.InsertBefore(dom.CreateElement(name), node["Relationships"]);
        }
    }
}
