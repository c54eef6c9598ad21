<?xml version="1.0" encoding="utf-8"?>
<!-- The part's BOM as a tree: one LinkButton a part; a node's children in div<id>, toggled by img<id> -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:SOAP-ENV="http://schemas.xmlsoap.org/soap/envelope/" xmlns:asp="remove" exclude-result-prefixes="SOAP-ENV">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/">
    <xsl:text disable-output-escaping="yes">&lt;%@ Control LinePragmas="false" %&gt;</xsl:text>
    <div>
      <xsl:apply-templates select="SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item" />
    </div>
  </xsl:template>
  <xsl:template match="Item">
    <xsl:param name="node" select="id" />
    <div>
      <xsl:if test="Relationships/Item">
        <img id="img{$node}" src="/_layouts/images/Fenromex.SP.Innovator.WebParts/Collapse8x8.png" alt="" onclick="toggleNode('{$node}')" />
      </xsl:if>
      <asp:LinkButton runat="server" CommandArgument="{id}" Text="{item_number} {name}" />
      <xsl:if test="Relationships/Item">
        <div id="div{$node}" style="margin-left:16px">
          <xsl:for-each select="Relationships/Item">
            <xsl:apply-templates select="related_id/Item">
              <xsl:with-param name="node" select="id" />
            </xsl:apply-templates>
          </xsl:for-each>
        </div>
      </xsl:if>
    </div>
  </xsl:template>
</xsl:stylesheet>
