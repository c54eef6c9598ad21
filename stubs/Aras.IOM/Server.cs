// Stand-in for the Innovator server: runs an AML item against a SQLite database named after the
// database argument (<database>.db in INNOVATOR_DB_DIR, else the application's folder), one table
// per item type (name upper-cased, spaces to underscores), and answers with a SOAP envelope.
// The PROPERTY table names the item-typed properties and the item type they point at.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Mono.Data.Sqlite;

namespace Aras.IOM
{
    /// <summary>
    /// Requests reach the database with no session, permission or lock check, unlike the Innovator
    /// server. Apply writes first for add and EditReleasedPart, then answers every action with a
    /// get built from the request, which is an id lookup after a write. Any exception, including a
    /// missing database file, comes back as a Fault and is not thrown.
    /// </summary>
    internal class Server
    {
        private readonly string _file;

        internal Server(string database)
        {
            string folder = Environment.GetEnvironmentVariable("INNOVATOR_DB_DIR") ?? AppDomain.CurrentDomain.BaseDirectory;
            _file = Path.Combine(folder, database + ".db");
        }

        internal XmlDocument Login(string userName, string password)
        {
            XmlElement login = new XmlDocument().CreateElement("Item");
            login.SetAttribute("type", "User");
            login.SetAttribute("action", "get");
            login.AppendChild(login.OwnerDocument.CreateElement("login_name")).InnerText = userName;
            login.AppendChild(login.OwnerDocument.CreateElement("password")).InnerText = password;
            XmlDocument answer = Apply(login);
            return answer.SelectSingleNode("//Result/Item") == null ? Fault("Authentication failed for " + userName) : answer;
        }

        internal XmlDocument Apply(XmlElement aml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><Result/></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            XmlNode result = doc.SelectSingleNode("//Result");
            try
            {
                using (SqliteConnection db = new SqliteConnection("Data Source=" + _file + ";FailIfMissing=True"))
                {
                    db.Open();
                    string type = aml.GetAttribute("type");
                    switch (aml.GetAttribute("action"))
                    {
                        case "get":
                        case "GetItemRepeatConfig":
                            break;
                        case "add":
                            aml = ById(type, Add(db, aml));
                            break;
                        case "EditReleasedPart":
                            Update(db, aml);
                            aml = ById(type, aml.GetAttribute("id"));
                            break;
                        default:
                            // Only these actions are run. The Innovator server also runs update,
                            // edit, delete, lock and its server methods; here all of those come
                            // back as a Fault through the catch below.
                            throw new NotSupportedException("Action '" + aml.GetAttribute("action") + "' is not supported.");
                    }
                    List<XmlElement> items = Get(db, aml, doc);
                    if (items.Count == 0)
                    {
                        return Fault("No items of type " + type + " found.");
                    }
                    items.ForEach(item => result.AppendChild(item));
                }
            }
            catch (Exception ex)
            {
                return Fault(ex.Message);
            }
            return doc;
        }

        internal static XmlDocument Fault(string message)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><SOAP-ENV:Fault><faultcode>SOAP-ENV:Server</faultcode><faultstring/></SOAP-ENV:Fault></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            doc.SelectSingleNode("//faultstring").InnerText = message;
            return doc;
        }

        private static string Table(string type)
        {
            return "\"" + type.ToUpperInvariant().Replace(' ', '_') + "\"";
        }

        private static XmlElement ById(string type, string id)
        {
            XmlElement item = new XmlDocument().CreateElement("Item");
            item.SetAttribute("type", type);
            item.SetAttribute("id", id);
            return item;
        }

        /// <summary>The properties of an item: its elements but Relationships</summary>
        private static IEnumerable<XmlElement> Properties(XmlElement aml)
        {
            return aml.ChildNodes.OfType<XmlElement>().Where(p => p.Name != "Relationships");
        }

        private static SqliteCommand Command(SqliteConnection db, string sql, IList<string> values)
        {
            SqliteCommand command = db.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Count; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command;
        }

        private static object Scalar(SqliteConnection db, string sql, params string[] values)
        {
            using (SqliteCommand command = Command(db, sql, values))
            {
                return command.ExecuteScalar();
            }
        }

        private List<XmlElement> Get(SqliteConnection db, XmlElement aml, XmlDocument doc)
        {
            string type = aml.GetAttribute("type");
            string sql = "select * from " + Table(type) + " where 1=1";
            List<string> values = new List<string>();
            if (aml.HasAttribute("id"))
            {
                sql += " and id = @p" + values.Count;
                values.Add(aml.GetAttribute("id"));
            }
            foreach (XmlElement property in Properties(aml).Where(p => p["Item"] == null))
            {
                sql += " and \"" + property.Name + "\" = @p" + values.Count;
                values.Add(property.InnerText);
            }
            if (aml.HasAttribute("where"))
            {
                sql += " and (" + aml.GetAttribute("where") + ")";
            }

            List<XmlElement> items = new List<XmlElement>();
            using (SqliteCommand command = Command(db, sql, values))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    XmlElement item = doc.CreateElement("Item");
                    item.SetAttribute("type", type);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (!reader.IsDBNull(i))
                        {
                            item.AppendChild(doc.CreateElement(reader.GetName(i))).InnerText = Convert.ToString(reader.GetValue(i));
                        }
                    }
                    item.SetAttribute("id", item["id"].InnerText);
                    items.Add(item);
                }
            }
            foreach (XmlElement item in items)
            {
                foreach (XmlElement property in Properties(item))
                {
                    string dataSource = property.Name == "id" ? type : Scalar(db, "select data_source from PROPERTY where source_type = @p0 and name = @p1", type, property.Name) as string;
                    if (dataSource != null)
                    {
                        property.SetAttribute("keyed_name", Convert.ToString(Scalar(db, "select keyed_name from " + Table(dataSource) + " where id = @p0", property.InnerText)));
                        property.SetAttribute("type", dataSource);
                    }
                }
                AddRelationships(db, item, aml, 1);
            }
            return items;
        }

        /// <summary>
        /// Answers the relationships that the request asks for, with their related items where asked:
        /// a nested related Item expands them (unless related_expand="0"), and repeatProp="related_id"
        /// repeats the request on each related item for repeatTimes levels (0 = all levels)
        /// </summary>
        private void AddRelationships(SqliteConnection db, XmlElement item, XmlElement aml, int level)
        {
            foreach (XmlElement request in aml.SelectNodes("Relationships/Item"))
            {
                XmlElement relationshipRequest = (XmlElement)request.CloneNode(true);
                relationshipRequest.AppendChild(relationshipRequest.OwnerDocument.CreateElement("source_id")).InnerText = item.GetAttribute("id");
                XmlElement relationships = item["Relationships"] ?? (XmlElement)item.AppendChild(item.OwnerDocument.CreateElement("Relationships"));

                bool repeat = request.GetAttribute("repeatProp") == "related_id";
                int times = repeat ? int.Parse(request.GetAttribute("repeatTimes")) : 0;
                XmlElement relatedRequest = request["related_id"] == null ? null : request["related_id"]["Item"];
                bool expand = repeat ? times == 0 || level < times : relatedRequest != null && request.GetAttribute("related_expand") != "0";

                foreach (XmlElement relationship in Get(db, relationshipRequest, item.OwnerDocument))
                {
                    XmlElement related = relationship["related_id"];
                    if (expand && related != null)
                    {
                        XmlElement expanded = Get(db, ById(related.GetAttribute("type"), related.InnerText), item.OwnerDocument).Single();
                        if (repeat)
                        {
                            AddRelationships(db, expanded, aml, level + 1);
                        }
                        related.InnerText = string.Empty;
                        related.AppendChild(expanded);
                    }
                    relationships.AppendChild(relationship);
                }
            }
        }

        /// <summary>
        /// Adds an item with its relationships; an item property resolves to the id of the item it
        /// gets or adds
        /// </summary>
        private string Add(SqliteConnection db, XmlElement aml)
        {
            string type = aml.GetAttribute("type");
            Dictionary<string, string> row = new Dictionary<string, string>();
            row["id"] = aml.HasAttribute("id") ? aml.GetAttribute("id") : Guid.NewGuid().ToString("N").ToUpperInvariant();
            foreach (XmlElement property in Properties(aml))
            {
                XmlElement nested = property["Item"];
                if (nested == null)
                {
                    row[property.Name] = property.InnerText;
                }
                else if (nested.GetAttribute("action") == "add")
                {
                    row[property.Name] = Add(db, nested);
                }
                else
                {
                    List<XmlElement> found = Get(db, nested, nested.OwnerDocument);
                    if (found.Count == 0)
                    {
                        throw new InvalidOperationException("No items of type " + nested.GetAttribute("type") + " found.");
                    }
                    row[property.Name] = found[0].GetAttribute("id");
                }
            }
            if (!row.ContainsKey("keyed_name"))
            {
                // The Innovator server builds keyed_name from the keyed-name properties set on the
                // item type. Here it is always item_number when given, else name, else the id.
                row["keyed_name"] = row.ContainsKey("item_number") ? row["item_number"] : row.ContainsKey("name") ? row["name"] : row["id"];
            }

            List<string> columns = row.Keys.ToList();
            // Only the given properties, id and keyed_name are written. System properties that the
            // Innovator server sets on add, such as created_on, created_by_id, config_id and
            // generation, are not filled in here.
            string sql = string.Format("insert into {0} (\"{1}\") values ({2})", Table(type), string.Join("\",\"", columns), string.Join(",", columns.Select((c, i) => "@p" + i)));
            using (SqliteCommand command = Command(db, sql, columns.Select(c => row[c]).ToList()))
            {
                command.ExecuteNonQuery();
            }

            foreach (XmlElement relationship in aml.SelectNodes("Relationships/Item"))
            {
                relationship.AppendChild(relationship.OwnerDocument.CreateElement("source_id")).InnerText = row["id"];
                Add(db, relationship);
            }
            return row["id"];
        }

        /// <summary>Updates the item's properties in place</summary>
        private void Update(SqliteConnection db, XmlElement aml)
        {
            List<XmlElement> properties = Properties(aml).ToList();
            List<string> values = properties.Select(p => p.InnerText).ToList();
            values.Add(aml.GetAttribute("id"));
            string sql = string.Format("update {0} set {1} where id = @p{2}", Table(aml.GetAttribute("type")), string.Join(",", properties.Select((p, i) => "\"" + p.Name + "\" = @p" + i)), properties.Count);
            using (SqliteCommand command = Command(db, sql, values))
            {
                if (command.ExecuteNonQuery() == 0)
                {
                    throw new InvalidOperationException("No items of type " + aml.GetAttribute("type") + " found.");
                }
            }
        }
    }
}
