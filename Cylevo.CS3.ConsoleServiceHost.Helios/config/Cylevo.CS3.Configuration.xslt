<?xml version="1.0" encoding="utf-8"?>
<!-- Страница настроек службы задач (GET .../TaskService/help): файл настроек района в виде вложенного списка. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" indent="yes" />

  <xsl:template match="/">
    <html>
      <head>
        <title>Настройки расчетов</title>
      </head>
      <body>
        <h1>Настройки расчетов</h1>
        <ul>
          <xsl:apply-templates select="*" />
        </ul>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="*">
    <li>
      <b><xsl:value-of select="name()" /></b>
      <xsl:for-each select="@*">
        <xsl:text> </xsl:text>
        <i><xsl:value-of select="name()" /></i>=<xsl:value-of select="." />
      </xsl:for-each>
      <xsl:if test="normalize-space(text())">
        <xsl:text>: </xsl:text>
        <xsl:value-of select="normalize-space(text())" />
      </xsl:if>
      <xsl:if test="*">
        <ul>
          <xsl:apply-templates select="*" />
        </ul>
      </xsl:if>
    </li>
  </xsl:template>
</xsl:stylesheet>
