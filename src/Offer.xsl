<?xml version="1.0" encoding="utf-8"?>
<!-- Lays out the filled offer data template as iText's own XML, which ConvertToPdf turns into PDF. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/OFFER">
    <itext>
      <xsl:if test="HeaderLogo != ''">
        <image url="{HeaderLogo}" />
      </xsl:if>
      <xsl:for-each select="VALUE[. != ''] | DESC_VALUE[. != '']">
        <paragraph><xsl:value-of select="concat(@id, ': ', .)" /></paragraph>
      </xsl:for-each>
      <xsl:for-each select="CHOICE/ITEMS/ITEM">
        <paragraph><xsl:value-of select="concat(@value, ' ', @text, ': ', @in_value)" /></paragraph>
      </xsl:for-each>
      <xsl:for-each select="VALUE_FROM_CHOICE/ITEMS/ITEM">
        <paragraph><xsl:value-of select="concat(@value, ': ', .)" /></paragraph>
      </xsl:for-each>
    </itext>
  </xsl:template>
</xsl:stylesheet>
