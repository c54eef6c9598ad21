/*
 * Supplies the fixed connection values that IomUtil uses to log in to the Innovator server:
 * database name, server address, user name and password.
 */
namespace Fenromex.SP.Innovator.WebParts
{
    class Settings
    {
        #region Internal Properties

        internal static string InnovatorDatabaseName
        {
            get
            {
                return "InnovatorSolutions";
            }
        }

        internal static string InnovatorPassword
        {
            get
            {
                // Computed on every read; the MD5 hash from the Aras client library, not the plain
                // text, is what IomUtil passes to the server connection.
                return Aras.IOM.Innovator.ScalcMD5("<password>");
            }
        }

        internal static string InnovatorServerUrl
        {
            get
            {
                return "http://plm-server.example/InnovatorServer/Server/InnovatorServer.aspx";
            }
        }

        internal static string InnovatorUserName
        {
            get
            {
                return "admin";
            }
        }

        #endregion Internal Properties
    }
}
