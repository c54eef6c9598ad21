using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Aras.IOM;

namespace Fenromex.SP.Innovator.WebParts.Utils
{
    using Innovator = Aras.IOM.Innovator;

    /// <summary>
    /// Each call logs in, applies one request and logs out again, so no session is shared between
    /// calls.
    /// </summary>
    class IomUtil
    {
        #region Internal Functions

        /// <summary>
        /// Create an ECO from the OOB Simple ECO template
        /// </summary>
        /// <param name="id">The ID of the part</param>
        /// <param name="description">The description to record in the ECO</param>
        /// <param name="reason">The reason for the ECO</param>
        /// <param name="owner">The owner of this ECO</param>
        /// <returns></returns>
        internal static bool CreatePartECO(string id, string description, string reason, string owner)
        {
            // The two identities use action "get", so applying the ECO resolves existing
            // identities by name instead of creating them. The owner must match an Identity name.
            Innovator inn = GetIomInstance();

            // build the affected item
            Item affectedItem = inn.newItem("Affected Item", "add");
            affectedItem.setProperty("action", "change");
            affectedItem.setProperty("interchangeable", "1");
            affectedItem.setProperty("affected_id", id); // id of part to be affected

            // build the simple ECO affected item
            Item simpleEcoAffectedItem = inn.newItem("Simple ECO Affected Item", "add");
            simpleEcoAffectedItem.setRelatedItem(affectedItem);

            // build the managed by identity
            Item managedByIdentity = inn.newItem("Identity", "get");
            managedByIdentity.setProperty("name", "Change Specialist I");

            // build the owned by identity
            Item ownedByIdentity = inn.newItem("Identity", "get");
            ownedByIdentity.setProperty("name", owner);

            // build the simple ECO
            Item simpleEco = inn.newItem("Simple ECO", "add");
            simpleEco.setProperty("description", description);
            simpleEco.setProperty("change_reason", reason);
            simpleEco.setPropertyItem("owned_by_id", ownedByIdentity);
            simpleEco.setPropertyItem("managed_by_id", managedByIdentity);
            simpleEco.addRelationship(simpleEcoAffectedItem);

            // create the ECO
            Item itm = simpleEco.apply();
            ReleaseIomInstance(inn);
            
            return !itm.isError();
        }

        /// <summary>
        /// Retrieves a part with a given ID
        /// </summary>
        /// <param name="id">The ID of the part</param>
        /// <returns>
        /// A literal string that reoresents the XML structure of this part
        /// </returns>
        internal static string GetPart(string id)
        {
            Innovator inn = GetIomInstance();

            Item itmPart = inn.newItem("Part", "get");
            // The raw reply is returned as text, even when it is an error. Callers parse it as a
            // SOAP envelope holding Result/Item.
            itmPart.setID(id);
            Item res = itmPart.apply();
            ReleaseIomInstance(inn);

            // The session is already closed here; the reply has been received and is only turned
            // into text.
            return res.ToString();
        }

        /// <summary>
        /// Retrieves the bills of material (BOM) of a Part
        /// </summary>
        /// <param name="id">The ID of the Part</param>
        /// <returns>
        /// A literal string that represents the bills of material (BOM) 
        /// of the part as XML
        /// </returns>
        internal static string GetPartBOM(string id)
        {
            Innovator inn = GetIomInstance();

            Item bomLoop = inn.newItem("Part BOM", string.Empty);
            // The BOM relationship is followed through related_id.
            bomLoop.setAttribute("repeatProp", "related_id");
            bomLoop.setAttribute("repeatTimes", "0");

            Item getItemRepeatConfig = inn.newItem("Part", "GetItemRepeatConfig");
            getItemRepeatConfig.setID(id);
            getItemRepeatConfig.addRelationship(bomLoop);

            Item res = getItemRepeatConfig.apply();
            ReleaseIomInstance(inn);

            return res.ToString();
        }

        /// <summary>
        /// Gets a collection of documents associated with the Part
        /// </summary>
        /// <param name="id">The ID of the Part</param>
        /// <returns>
        /// A literal string that represents the collection of documents
        /// </returns>
        internal static string GetPartDocuments(string id)
        {
            Innovator inn = GetIomInstance();

            Item spdoc = inn.newItem("SPDoc", "get");

            Item partAffected = inn.newItem("Part SPDoc", "get");
            partAffected.setAttribute("related_expand", "0");
            partAffected.setRelatedItem(spdoc);

            Item part = inn.newItem("Part", "get");
            part.setID(id);
            part.addRelationship(partAffected);
            
            Item res = part.apply();
            ReleaseIomInstance(inn);

            return res.ToString();
        }

        /// <summary>
        /// Gets a collection of ECOs associated with the Part
        /// </summary>
        /// <param name="id">The ID of the Part</param>
        /// <returns>
        /// A literal string that represents the collection of ECOs
        /// </returns>
        internal static string GetPartECOs(string id)
        {
            Innovator inn = GetIomInstance();

            Item simpleEco = inn.newItem("Simple ECO", "get");
            // Single quotes are doubled before the id goes into the where clause, so "a'b" becomes
            // "a''b". All parts sharing the given part's config_id count, so ECOs on any revision
            // are returned.
            simpleEco.setAttribute("where", string.Format("SIMPLE_ECO.id in (select source_id from SIMPLE_ECO_AFFECTED_ITEM A inner join AFFECTED_ITEM B on A.related_id = B.id where B.affected_id in (select id from PART where config_id = (select config_id from PART where id = '{0}')))", id == null ? null : id.Replace("'", "''")));

            Item res = simpleEco.apply();
            ReleaseIomInstance(inn);

            return res.ToString();
        }

        /// <summary>
        /// Updates the current Part with the new values
        /// </summary>
        /// <param name="id">The ID of the Part</param>
        /// <param name="props">The properties to update</param>
        /// <param name="attrs">The attributes to update</param>
        /// <returns> true if the update succeeds; false otherwise</returns>
        internal static bool UpdatePart(string id, Dictionary<string, string> props, Dictionary<string, string> attrs)
        {
            Innovator inn = GetIomInstance();

            // create new Part
            Item newPart = inn.newItem("Part", "EditReleasedPart");

            // set Part instance to existing object
            newPart.setID(id);

            // set / update the processing property values
            foreach (string key in props.Keys)
            {
                // Each props entry is set as an item property, and each attrs entry as an item
                // attribute.
                newPart.setProperty(key, props[key]);
            }
            // set / update the attributes, if any
            foreach (string key in attrs.Keys)
            {
                newPart.setAttribute(key, attrs[key]);
            }

            Item updated = newPart.apply();
            ReleaseIomInstance(inn);

            return !updated.isError();
        }

        /// <summary>
        /// Logs in anew on every call. A failed login throws SecurityException naming the
        /// configured user. Every instance should be passed to ReleaseIomInstance afterwards.
        /// </summary>
        public static Innovator GetIomInstance()
        {
            // create connection to innovator server
            HttpServerConnection connection = IomFactory.CreateHttpServerConnection(Settings.InnovatorServerUrl, Settings.InnovatorDatabaseName, Settings.InnovatorUserName, Settings.InnovatorPassword);

            // login to innovator innovator server
            Item loginResult = connection.Login();
            if (loginResult.isError())
            {
                throw new SecurityException(string.Format("The requested login failed for user {0}.", Settings.InnovatorUserName));
            }

            // create innovator client
            return IomFactory.CreateInnovator(connection);
        }

        /// <summary>
        /// The connection is cast to HttpServerConnection, so only instances from GetIomInstance
        /// can be passed here.
        /// </summary>
        public static void ReleaseIomInstance(Innovator innovator)
        {
            // logout from innovator server, ending the session that GetIomInstance opened
            ((HttpServerConnection)innovator.getConnection()).Logout(true);
        }

        #endregion Internal Functions
    }
}
