<?xml version="1.0" encoding="utf-8"?>
<!-- Parameters from 5.1 to 5.2: p1120 doubles, p1300 is dropped (the new device keeps its default). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
  <xsl:template match="Symbol[@Name='p1120']/Value/@Value | Symbol[@Name='p1120']/ESSymbolDescr/VarInitDefVal/@Value">
    <xsl:attribute name="Value">
      <xsl:value-of select=". * 2"/>
    </xsl:attribute>
  </xsl:template>
  <xsl:template match="Symbol[@Name='p1300']"/>
</xsl:stylesheet>
