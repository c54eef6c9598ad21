// Stand-in for SharePoint's server object model (SharePoint is the host; it is not rebuilt).
// Webs, lists, items and workflows live in memory for the application's lifetime; the files and
// folders of a web are those under the web application's folder at the web's path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    /// <summary>The one site collection of the farm, at the root of the web application</summary>
    public class SPSite : IDisposable
    {
        /// <summary>
        /// The site ID is a new Guid each time the application starts, unlike SharePoint's stored
        /// ID, and sub-webs added at run time are gone after a restart.
        /// </summary>
        internal static readonly Guid SiteId = Guid.NewGuid();
        internal static readonly Dictionary<string, SPWeb.WebData> Webs = new Dictionary<string, SPWeb.WebData>(StringComparer.OrdinalIgnoreCase)
        {
            { string.Empty, new SPWeb.WebData() }
        };

        private readonly string _path;

        public SPSite(string requestUrl)
        {
            Uri uri = new Uri(requestUrl);
            Url = uri.GetLeftPart(UriPartial.Authority);
            _path = Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/');
        }

        /// <summary>
        /// The id is ignored; the site is always built from the authority of the current HTTP
        /// request, and this fails outside a request.
        /// </summary>
        public SPSite(Guid id)
            : this(HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority))
        {
        }

        public Guid ID
        {
            get { return SiteId; }
        }

        public string Url { get; }

        public SPWeb RootWeb
        {
            get { return new SPWeb(Url, string.Empty); }
        }

        /// <summary>
        /// lcid is ignored; templates are the subfolders found under _catalogs/wt.
        /// </summary>
        public SPWebTemplateCollection GetWebTemplates(uint lcid)
        {
            string folder = Path.Combine(SPWebApplication.Folder, "_catalogs", "wt");
            return new SPWebTemplateCollection(Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0]);
        }

        /// <summary>The deepest web whose URL holds the site's URL</summary>
        public SPWeb OpenWeb()
        {
            lock (Webs)
            {
                string path = Webs.Keys.Where(p => _path.Equals(p, StringComparison.OrdinalIgnoreCase) || _path.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(p => p.Length).First();
                return new SPWeb(Url, path);
            }
        }

        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal class WebData
        {
            internal readonly Guid Id = Guid.NewGuid();
            internal readonly List<SPList> Lists = new List<SPList>();
        }

        internal SPWeb(string authority, string path)
        {
            Authority = authority;
            ServerRelativePath = path;
        }

        internal string Authority { get; }

        internal string ServerRelativePath { get; }

        internal WebData Data
        {
            get
            {
                lock (SPSite.Webs)
                {
                    return SPSite.Webs.TryGetValue(ServerRelativePath, out WebData data) ? data : null;
                }
            }
        }

        /// <summary>
        /// This setting has no effect here. In SharePoint it controls whether updates are allowed
        /// on GET requests.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }

        public bool Exists
        {
            get { return Data != null; }
        }

        public SPFileCollection Files
        {
            get { return new SPFileCollection(this); }
        }

        public Guid ID
        {
            get { return Data.Id; }
        }

        public SPListCollection Lists
        {
            get { return new SPListCollection(this, Data.Lists); }
        }

        public SPListTemplateCollection ListTemplates
        {
            get { return new SPListTemplateCollection(); }
        }

        public SPFolder RootFolder
        {
            get { return new SPFolder(this, string.Empty); }
        }

        public string Url
        {
            get { return Authority + ServerRelativePath; }
        }

        public SPWebCollection Webs
        {
            get { return new SPWebCollection(this); }
        }

        public SPFile GetFile(string url)
        {
            return new SPFile(this, WebRelative(url));
        }

        public SPFolder GetFolder(string url)
        {
            return new SPFolder(this, WebRelative(url));
        }

        public void Dispose()
        {
        }

        /// <summary>A URL relative to this web, from an absolute, server-relative or web-relative one</summary>
        internal string WebRelative(string url)
        {
            if (url.Contains("://"))
            {
                url = Uri.UnescapeDataString(new Uri(url).AbsolutePath);
            }
            if (url.StartsWith("/") && url.StartsWith(ServerRelativePath + "/", StringComparison.OrdinalIgnoreCase))
            {
                url = url.Substring(ServerRelativePath.Length);
            }
            return url.Trim('/');
        }

        internal string PhysicalPath(string webRelativeUrl)
        {
            return Path.Combine(SPWebApplication.Folder, SPUrlUtility.CombineUrl(ServerRelativePath, webRelativeUrl).Trim('/'));
        }
    }

    public class SPWebCollection
    {
        private readonly SPWeb _parent;

        internal SPWebCollection(SPWeb parent)
        {
            _parent = parent;
        }

        /// <summary>The sub-web of that name; its Exists is false when there is none</summary>
        public SPWeb this[string name]
        {
            get { return new SPWeb(_parent.Authority, SPUrlUtility.CombineUrl(_parent.ServerRelativePath, name)); }
        }

        public SPWeb this[Guid id]
        {
            get
            {
                lock (SPSite.Webs)
                {
                    return this[SPSite.Webs.First(w => w.Value.Id == id).Key.Substring(_parent.ServerRelativePath.Length + 1)];
                }
            }
        }

        /// <summary>Adds a sub-web, its folder holding a copy of the template's files</summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, SPWebTemplate webTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            // The title, description, LCID, permission and convert arguments are ignored. Adding a
            // web URL that already exists throws from the dictionary and is not handled as
            // SharePoint would handle it.
            SPWeb web = this[strWebUrl];
            lock (SPSite.Webs)
            {
                SPSite.Webs.Add(web.ServerRelativePath, new SPWeb.WebData());
            }
            string target = web.PhysicalPath(string.Empty);
            foreach (string file in Directory.GetFiles(webTemplate.Folder, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, file.Substring(webTemplate.Folder.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
            return web;
        }
    }

    /// <summary>A web template: a folder under the web application's _catalogs/wt, named by its title</summary>
    public class SPWebTemplate
    {
        internal SPWebTemplate(string folder)
        {
            Folder = folder;
        }

        internal string Folder { get; }

        public string Title
        {
            get { return Path.GetFileName(Folder); }
        }
    }

    public class SPWebTemplateCollection : IEnumerable
    {
        private readonly List<SPWebTemplate> _templates;

        internal SPWebTemplateCollection(IEnumerable<string> folders)
        {
            _templates = folders.Select(f => new SPWebTemplate(f)).ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return _templates.GetEnumerator();
        }
    }

    public class SPContext
    {
        private readonly HttpContext _context;

        private SPContext(HttpContext context)
        {
            _context = context;
        }

        public static SPContext Current
        {
            get { return HttpContext.Current == null ? null : new SPContext(HttpContext.Current); }
        }

        public SPSite Site
        {
            get { return WebControls.SPControl.GetContextSite(_context); }
        }

        public SPWeb Web
        {
            get { return WebControls.SPControl.GetContextWeb(_context); }
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>
        /// The code runs directly under the caller's identity; SharePoint runs it as the
        /// application pool account.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication
    {
        /// <summary>The folder that the web application serves</summary>
        internal static string Folder
        {
            get { return HttpRuntime.AppDomainAppPath; }
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUrlUtility
    {
        public static string CombineUrl(string baseUrlPath, string additionalNodes)
        {
            return baseUrlPath.TrimEnd('/') + "/" + additionalNodes.TrimStart('/');
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class SPControl
    {
        public static SPSite GetContextSite(HttpContext context)
        {
            return new SPSite(context.Request.Url.ToString());
        }

        public static SPWeb GetContextWeb(HttpContext context)
        {
            return GetContextSite(context).OpenWeb();
        }
    }
}
