<?xml version="1.0" encoding="utf-8"?>
<!-- Configuration word from 5.1 to 5.2: adds 16 (bit 4, within the lower 20 bits the source keeps). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
  <xsl:template match="Configuration/@Configuration">
    <xsl:attribute name="Configuration">
      <xsl:value-of select=". + 16"/>
    </xsl:attribute>
  </xsl:template>
</xsl:stylesheet>
