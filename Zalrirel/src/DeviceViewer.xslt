<?xml version="1.0" encoding="utf-8"?>
<!-- The device documentation page: DIODevice.GenerateDoc transforms the device's map with it. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:param name="generatedAt" />
  <xsl:param name="generatorRevision" />
  <xsl:key name="options" match="/Device/OptionsList/Option" use="@Key" />

  <xsl:template match="/Device">
    <html>
      <head>
        <title><xsl:value-of select="@Name" /></title>
      </head>
      <body>
        <h1><xsl:value-of select="@Name" /></h1>
        <p>Generated at <xsl:value-of select="$generatedAt" /> by revision <xsl:value-of select="$generatorRevision" /></p>
        <xsl:apply-templates select="Tables/Table" />
      </body>
    </html>
  </xsl:template>

  <xsl:template match="Table">
    <h2><xsl:value-of select="@Title" /> (<xsl:value-of select="@Name" />)</h2>
    <p>Type: <xsl:value-of select="@Type" />, address: <xsl:value-of select="@Address" />, length: <xsl:value-of select="@Length" /></p>
    <p><xsl:value-of select="Description" /></p>
    <table border="1">
      <tr><th>Name</th><th>Title</th><th>Address</th><th>Format</th><th>Unit</th><th>Range</th><th>Description</th><th>Options</th></tr>
      <xsl:apply-templates select="Register[@Name]" />
    </table>
  </xsl:template>

  <xsl:template match="Register">
    <tr>
      <td><xsl:value-of select="../@Name" />.<xsl:value-of select="@Name" /></td>
      <td><xsl:value-of select="@Title" /></td>
      <td><xsl:value-of select="@Address" /></td>
      <td>
        <xsl:value-of select="@NumberFormat" />
        <xsl:if test="not(@NumberFormat)">Unsigned16</xsl:if>
      </td>
      <td><xsl:value-of select="@Unit" /></td>
      <td><xsl:if test="@Minimum or @Maximum"><xsl:value-of select="@Minimum" /> - <xsl:value-of select="@Maximum" /></xsl:if></td>
      <td><xsl:value-of select="Description" /></td>
      <td>
        <xsl:for-each select="Options/Item | key('options', @OptionsKey)/Item">
          <xsl:value-of select="@Value" />: <xsl:value-of select="@Name" /><br />
        </xsl:for-each>
      </td>
    </tr>
  </xsl:template>
</xsl:stylesheet>
