// Stand-in for SharePoint's lists: fields, items, the default view and CAML <Where><Eq> queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// These enum members carry numeric values unlike SharePoint's, where for example Text is 2 and
    /// Counter is 5. A new list here has only the ID, Title and Created fields, not SharePoint's
    /// full set of system fields.
    /// </summary>
    public enum SPFieldType
    {
        Counter,
        Text,
        Note,
        DateTime,
        URL,
        WorkflowStatus
    }

    public enum SPUrlFieldFormatType
    {
        Hyperlink,
        Image
    }

    public class SPListTemplate
    {
    }

    public class SPListTemplateCollection
    {
        public SPListTemplate this[string strListName]
        {
            get { return new SPListTemplate(); }
        }
    }

    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb _web;
        private readonly List<SPList> _lists;

        internal SPListCollection(SPWeb web, List<SPList> lists)
        {
            _web = web;
            _lists = lists;
        }

        /// <summary>The list of that title; throws when there is none, as SharePoint does</summary>
        public SPList this[string strListName]
        {
            get
            {
                lock (_lists)
                {
                    SPList list = _lists.FirstOrDefault(l => l.Title.Equals(strListName, StringComparison.OrdinalIgnoreCase));
                    if (list == null)
                    {
                        throw new ArgumentException(string.Format("List '{0}' does not exist at site with URL '{1}'.", strListName, _web.Url));
                    }
                    return list;
                }
            }
        }

        public SPList this[Guid uniqueID]
        {
            get
            {
                lock (_lists)
                {
                    return _lists.First(l => l.ID == uniqueID);
                }
            }
        }

        /// <summary>
        /// description and template are ignored, whereas SharePoint builds the list's fields and
        /// settings from its template, so every list here starts with the same three fields.
        /// </summary>
        public Guid Add(string title, string description, SPListTemplate template)
        {
            SPList list = new SPList(title);
            lock (_lists)
            {
                _lists.Add(list);
            }
            return list.ID;
        }

        public IEnumerator GetEnumerator()
        {
            lock (_lists)
            {
                return _lists.ToList().GetEnumerator();
            }
        }
    }

    public class SPList
    {
        internal readonly List<SPListItem> AllItems = new List<SPListItem>();
        private int _lastId;

        internal SPList(string title)
        {
            ID = Guid.NewGuid();
            Title = title;
            Fields = new SPFieldCollection();
            Fields.Add("ID", SPFieldType.Counter, false);
            Fields.Add("Title", SPFieldType.Text, false);
            Fields.Add("Created", SPFieldType.DateTime, false);
            DefaultView = new SPView();
            DefaultView.ViewFields.Add("Title");
        }

        public SPView DefaultView { get; }

        public SPFieldCollection Fields { get; }

        public Guid ID { get; }

        public SPListItemCollection Items
        {
            get { return GetItems(new SPQuery()); }
        }

        public bool OnQuickLaunch { get; set; }

        public string Title { get; }

        public SPListItem AddItem()
        {
            return new SPListItem(this);
        }

        /// <summary>The items that the query's &lt;Where&gt;&lt;Eq&gt; selects; all items without a Where</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            // Only a single Eq directly under Where is read. It matches when the item's formatted
            // value equals the Value text exactly. Other CAML operators, OrderBy, RowLimit and the
            // Value's Type are not evaluated, unlike SharePoint.
            XElement eq = string.IsNullOrEmpty(query.Query) ? null : XElement.Parse("<Query>" + query.Query + "</Query>").Element("Where").Element("Eq");
            lock (AllItems)
            {
                return new SPListItemCollection(AllItems.Where(item => eq == null ||
                    item.GetFormattedValue((string)eq.Element("FieldRef").Attribute("Name")) == eq.Element("Value").Value).ToList());
            }
        }

        /// <summary>
        /// The body is empty because changes to fields, views and settings take effect at once in
        /// memory. SharePoint's Update writes them to the content database, and SPField.Update and
        /// SPView.Update below are empty for the same reason.
        /// </summary>
        public void Update()
        {
        }

        internal void Save(SPListItem item)
        {
            lock (AllItems)
            {
                if (item.ID == 0)
                {
                    item.ID = ++_lastId;
                    item["Created"] = DateTime.Now;
                    AllItems.Add(item);
                }
            }
        }
    }

    public class SPField
    {
        internal SPField(string title, SPFieldType type)
        {
            Title = title;
            Type = type;
            InternalName = XmlConvert.EncodeLocalName(title);
        }

        public string InternalName { get; }

        public string Title { get; }

        internal SPFieldType Type { get; }

        public void Update()
        {
        }
    }

    public class SPFieldUrl : SPField
    {
        internal SPFieldUrl(string title)
            : base(title, SPFieldType.URL)
        {
        }

        public SPUrlFieldFormatType DisplayFormat { get; set; }
    }

    public class SPFieldCollection : IEnumerable
    {
        private readonly List<SPField> _fields = new List<SPField>();

        /// <summary>The field of that display or internal name</summary>
        public SPField this[string strDisplayName]
        {
            get
            {
                SPField field = _fields.FirstOrDefault(f => f.Title == strDisplayName || f.InternalName == strDisplayName);
                if (field == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return field;
            }
        }

        /// <summary>
        /// bRequired is ignored, so no field here is ever required, unlike SharePoint.
        /// </summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            SPField field = type == SPFieldType.URL ? new SPFieldUrl(strDisplayName) : new SPField(strDisplayName, type);
            _fields.Add(field);
            return field.InternalName;
        }

        public IEnumerator GetEnumerator()
        {
            return _fields.GetEnumerator();
        }
    }

    public class SPView
    {
        public SPViewFieldCollection ViewFields { get; } = new SPViewFieldCollection();

        public void Update()
        {
        }
    }

    public class SPViewFieldCollection : IEnumerable
    {
        private readonly List<string> _names = new List<string>();

        public void Add(string strField)
        {
            _names.Add(strField);
        }

        public void DeleteAll()
        {
            _names.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _names.GetEnumerator();
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }
    }

    public class SPListItem
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal SPListItem(SPList list)
        {
            ParentList = list;
        }

        public int ID { get; internal set; }

        internal SPList ParentList { get; }

        public SPWorkflowCollection Workflows { get; } = new SPWorkflowCollection();

        /// <summary>A field's value by display or internal name; a URL field set to a plain URL reads "url, url"</summary>
        public object this[string fieldName]
        {
            get
            {
                SPField field = ParentList.Fields[fieldName];
                return field.Type == SPFieldType.Counter ? ID : _values.TryGetValue(field.InternalName, out object value) ? value : null;
            }
            set
            {
                SPField field = ParentList.Fields[fieldName];
                string url = value as string;
                _values[field.InternalName] = field.Type == SPFieldType.URL && !string.IsNullOrEmpty(url) && !url.Contains(", ") ? url + ", " + url : value;
            }
        }

        public string GetFormattedValue(string fieldName)
        {
            object value = this[fieldName];
            return value is DateTime ? ((DateTime)value).ToString("M/d/yyyy h:mm tt", CultureInfo.InvariantCulture) : Convert.ToString(value);
        }

        public void Update()
        {
            ParentList.Save(this);
        }

        /// <summary>The item as a z:row element, one ows_ attribute a field</summary>
        internal XElement ToRow()
        {
            XElement row = new XElement(SPListItemCollection.Z + "row");
            foreach (SPField field in ParentList.Fields)
            {
                object value = this[field.InternalName];
                if (value != null)
                {
                    row.SetAttributeValue("ows_" + field.InternalName, value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : value);
                }
            }
            return row;
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        internal static readonly XNamespace Z = "#RowsetSchema";
        private static readonly XNamespace Rs = "urn:schemas-microsoft-com:rowset";
        private readonly List<SPListItem> _items;

        internal SPListItemCollection(List<SPListItem> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>The items in SharePoint's rowset form: rs:data with one z:row an item</summary>
        public string Xml
        {
            get
            {
                return new XElement("xml",
                    new XAttribute(XNamespace.Xmlns + "rs", Rs.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "z", Z.NamespaceName),
                    new XElement(Rs + "data", new XAttribute("ItemCount", Count), _items.Select(i => i.ToRow()))).ToString();
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
