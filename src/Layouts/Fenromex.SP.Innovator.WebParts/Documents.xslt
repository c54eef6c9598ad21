<?xml version="1.0" encoding="utf-8"?>
<!-- The part's documents: the document of each Part SPDoc relationship -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:SOAP-ENV="http://schemas.xmlsoap.org/soap/envelope/" xmlns:asp="remove" exclude-result-prefixes="SOAP-ENV">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/">
    <xsl:text disable-output-escaping="yes">&lt;%@ Control LinePragmas="false" %&gt;</xsl:text>
    <xsl:variable name="documents" select="SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/Relationships/Item[@type='Part SPDoc']/related_id" />
    <xsl:choose>
      <xsl:when test="$documents">
        <table>
          <tr><th>Document</th></tr>
          <xsl:for-each select="$documents">
            <tr><td><xsl:value-of select="@keyed_name" /></td></tr>
          </xsl:for-each>
        </table>
      </xsl:when>
      <xsl:otherwise><p>No records found</p></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
