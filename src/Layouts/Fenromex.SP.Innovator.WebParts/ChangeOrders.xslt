<?xml version="1.0" encoding="utf-8"?>
<!-- The Simple ECOs that affect the part -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:SOAP-ENV="http://schemas.xmlsoap.org/soap/envelope/" xmlns:asp="remove" exclude-result-prefixes="SOAP-ENV">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/">
    <xsl:text disable-output-escaping="yes">&lt;%@ Control LinePragmas="false" %&gt;</xsl:text>
    <xsl:variable name="ecos" select="SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item" />
    <xsl:choose>
      <xsl:when test="$ecos">
        <table>
          <tr><th>Item Number</th><th>Description</th><th>Change Reason</th><th>State</th><th>Owner</th></tr>
          <xsl:for-each select="$ecos">
            <tr>
              <td><xsl:value-of select="item_number" /></td>
              <td><xsl:value-of select="description" /></td>
              <td><xsl:value-of select="change_reason" /></td>
              <td><xsl:value-of select="state" /></td>
              <td><xsl:value-of select="owned_by_id/@keyed_name" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </xsl:when>
      <xsl:otherwise><p>No records found</p></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
