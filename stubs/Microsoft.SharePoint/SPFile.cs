// Stand-in for SharePoint's files and folders: those under the web application's folder at the web's path.
using System.IO;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Exists, OpenBinary and Add read and write plain disk files at the path from
    /// SPWeb.PhysicalPath, with none of SharePoint's content database, versions or check-out.
    /// </summary>
    public class SPFile
    {
        private readonly string _path;

        internal SPFile(SPWeb web, string url)
        {
            Url = url;
            _path = web.PhysicalPath(url);
        }

        public bool Exists
        {
            get { return File.Exists(_path); }
        }

        /// <summary>The URL relative to its web</summary>
        public string Url { get; }

        public byte[] OpenBinary()
        {
            return File.ReadAllBytes(_path);
        }
    }

    public class SPFileCollection
    {
        private readonly SPWeb _web;

        internal SPFileCollection(SPWeb web)
        {
            _web = web;
        }

        public SPFile Add(string urlOfFile, byte[] file)
        {
            SPFile added = _web.GetFile(urlOfFile);
            File.WriteAllBytes(_web.PhysicalPath(added.Url), file);
            return added;
        }
    }

    public class SPFolder
    {
        private readonly SPWeb _web;
        private readonly string _url;

        internal SPFolder(SPWeb web, string url)
        {
            _web = web;
            _url = url;
        }

        public bool Exists
        {
            get { return Directory.Exists(_web.PhysicalPath(_url)); }
        }

        public SPFolderCollection SubFolders
        {
            get { return new SPFolderCollection(this); }
        }

        internal SPFolder SubFolder(string name)
        {
            string url = (_url + "/" + name).Trim('/');
            Directory.CreateDirectory(_web.PhysicalPath(url));
            return new SPFolder(_web, url);
        }
    }

    public class SPFolderCollection
    {
        private readonly SPFolder _parent;

        internal SPFolderCollection(SPFolder parent)
        {
            _parent = parent;
        }

        public SPFolder Add(string strUrl)
        {
            return _parent.SubFolder(strUrl);
        }
    }
}
