<?xml version="1.0" encoding="utf-8"?>
<!-- Fax cover page: the merge data's To, From and Note. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" />
  <xsl:template match="/">To: <xsl:value-of select="//To" />
From: <xsl:value-of select="//From" />
<xsl:text>&#10;</xsl:text>
<xsl:value-of select="//Note" />
  </xsl:template>
</xsl:stylesheet>
