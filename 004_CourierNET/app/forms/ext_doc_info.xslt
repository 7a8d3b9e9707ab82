<?xml version="1.0" encoding="utf-8"?>
<!-- Сведения о документе (CourierGUI.showExtendedDocInfo): отправитель, получатель, файлы и их подписи -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8"/>

  <xsl:template match="/DocInfo">
    <html>
      <head>
        <link rel="stylesheet" href="../html/style.css"/>
      </head>
      <body>
        <xsl:apply-templates select="Sender|Recipient"/>
        <h3>Файлы</h3>
        <xsl:apply-templates select="File"/>
        <xsl:if test="checkSignatureLink"><p><a href="#cc_check_signatures">Проверить подписи</a></p></xsl:if>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="Sender|Recipient">
    <h3><xsl:choose><xsl:when test="self::Sender">Отправитель</xsl:when><xsl:otherwise>Получатель</xsl:otherwise></xsl:choose></h3>
    <p><xsl:value-of select="@Name"/> (<xsl:value-of select="@Type"/><xsl:text> </xsl:text><xsl:value-of select="@Code"/>)
      <xsl:if test="@Email!=''"><br/>e-mail: <xsl:value-of select="@Email"/></xsl:if></p>
  </xsl:template>

  <xsl:template match="File">
    <p><a href="#cc_view_attachment_{@attId}_{@docId}"><xsl:value-of select="@name"/></a>
      <xsl:if test="not(Signature|RelatedSignature)"><br/>подписей нет</xsl:if>
      <xsl:for-each select="Signature|RelatedSignature">
        <br/>подпись: <xsl:value-of select="@name"/>, сертификат <xsl:value-of select="@thumb"/> (<xsl:value-of select="@certTerm"/>)
        <xsl:if test="@signRights!=''">, <xsl:value-of select="@signRights"/></xsl:if>
        <xsl:if test="self::RelatedSignature"> (подпись связанного документа)</xsl:if>
      </xsl:for-each></p>
  </xsl:template>
</xsl:stylesheet>
