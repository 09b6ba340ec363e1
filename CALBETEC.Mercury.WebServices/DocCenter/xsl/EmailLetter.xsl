<?xml version="1.0" encoding="utf-8"?>
<!-- E-mail letter: the merge data's Name and Message. Its title is the subject of an e-mail sent without one. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/">
    <html>
      <head><title>A message from your florist</title></head>
      <body>
        <p>Dear <xsl:value-of select="//Name" />,</p>
        <p><xsl:value-of select="//Message" /></p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
