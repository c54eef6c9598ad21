<?xml version="1.0" encoding="utf-8"?>
<!-- The part's change requests, from the list items' rowset XML -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:rs="urn:schemas-microsoft-com:rowset" xmlns:z="#RowsetSchema" xmlns:asp="remove" exclude-result-prefixes="rs z">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/">
    <xsl:text disable-output-escaping="yes">&lt;%@ Control LinePragmas="false" %&gt;</xsl:text>
    <xsl:variable name="requests" select="xml/rs:data/z:row" />
    <xsl:choose>
      <xsl:when test="$requests">
        <table>
          <tr><th>Created</th><th>Owner</th><th>Description</th><th>Reason</th><th>Workflow</th></tr>
          <xsl:for-each select="$requests">
            <tr>
              <td><xsl:value-of select="@ows_Created" /></td>
              <td><xsl:value-of select="@ows_Owner" /></td>
              <td><xsl:value-of select="@ows_Description" /></td>
              <td><xsl:value-of select="@ows_Reason" /></td>
              <td><xsl:value-of select="@ows_Change_x0020_Request_x0020_Workflow" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </xsl:when>
      <xsl:otherwise><p>No records found</p></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
