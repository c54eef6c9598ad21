<?xml version="1.0" encoding="utf-8"?>
<!-- The part's properties: name and value; an item property shows its keyed_name -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:SOAP-ENV="http://schemas.xmlsoap.org/soap/envelope/" xmlns:asp="remove" exclude-result-prefixes="SOAP-ENV">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/">
    <xsl:text disable-output-escaping="yes">&lt;%@ Control LinePragmas="false" %&gt;</xsl:text>
    <xsl:variable name="properties" select="SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/*[name() != 'Relationships']" />
    <xsl:choose>
      <xsl:when test="$properties">
        <table>
          <xsl:for-each select="$properties">
            <tr>
              <th><xsl:value-of select="name()" /></th>
              <td>
                <xsl:choose>
                  <xsl:when test="@keyed_name"><xsl:value-of select="@keyed_name" /></xsl:when>
                  <xsl:otherwise><xsl:value-of select="." /></xsl:otherwise>
                </xsl:choose>
              </td>
            </tr>
          </xsl:for-each>
        </table>
      </xsl:when>
      <xsl:otherwise><p>No records found</p></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
