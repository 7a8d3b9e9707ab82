// Stand-in for IKVM's org.xml.sax and javax.xml (parsers, validation, transform.stream) (JAXP run by IKVM):
// the members 006_php calls. SAX events come from System.Xml.XmlReader, XSD validation from XmlSchemaSet.
using System;
using System.Xml;
using System.Xml.Schema;
using G = System.Collections.Generic;

namespace org.xml.sax
{
    public interface Attributes { string getValue(string qName); }
    public interface Locator { int getLineNumber(); int getColumnNumber(); }
    public interface ContentHandler
    {
        void setDocumentLocator(Locator locator);
        void startPrefixMapping(string prefix, string uri);
        void startElement(string uri, string localName, string qName, Attributes atts);
        void endElement(string uri, string localName, string qName);
        void characters(char[] ch, int start, int length);
    }
    public interface ErrorHandler { void warning(SAXParseException e); void error(SAXParseException e); void fatalError(SAXParseException e); }
    public interface XMLReader
    {
        void setFeature(string name, bool value);
        void setContentHandler(ContentHandler handler);
        void setErrorHandler(ErrorHandler handler);
        void parse(InputSource input);
    }

    public class InputSource { internal readonly java.io.InputStream stream; public InputSource(java.io.InputStream stream) { this.stream = stream; } }

    public class SAXException : java.lang.Exception
    {
        public SAXException(string message) : base(message) { }
        public SAXException(string message, Exception cause) : base(message, cause) { }
    }
    public class SAXParseException : SAXException
    {
        private readonly int line = -1, column = -1;
        public SAXParseException(string message, Locator locator) : base(message)
        {
            if (locator != null) { line = locator.getLineNumber(); column = locator.getColumnNumber(); }
        }
        internal SAXParseException(string message, int line, int column) : base(message) { this.line = line; this.column = column; }
        public int getLineNumber() { return line; }
        public int getColumnNumber() { return column; }
    }

    /// <summary>SAX-разбор потока через XmlReader; если обработчик - ValidatorHandler, документ проверяется по его схеме.</summary>
    internal sealed class SaxReader : XMLReader, ext.Locator2, Attributes
    {
        private ContentHandler handler;
        private ErrorHandler errorHandler;
        private XmlReader xr;
        private string encoding;
        private readonly G.List<KeyValuePair> attrs = new G.List<KeyValuePair>();
        private struct KeyValuePair { public string Name, Value; }

        /// <summary>
        /// Java's XMLReader.setFeature throws SAXNotRecognizedException for unknown names, but this
        /// stub ignores every name and value.
        /// </summary>
        public void setFeature(string name, bool value) { }
        public void setContentHandler(ContentHandler h) { handler = h; }
        public void setErrorHandler(ErrorHandler h) { errorHandler = h; }
        public void parse(InputSource input) { parse(input.stream.stream); }

        public int getLineNumber() { var li = xr as IXmlLineInfo; return li == null ? -1 : li.LineNumber; }
        public int getColumnNumber() { var li = xr as IXmlLineInfo; return li == null ? -1 : li.LinePosition; }
        public string getEncoding() { return encoding; }
        public string getValue(string qName) { foreach (var a in attrs) if (a.Name == qName) return a.Value; return null; }

        internal void parse(System.IO.Stream stream)
        {
            // The DOCTYPE is skipped, so entities it declares are not expanded. A default JAXP
            // parser reads the internal subset and expands them.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            var target = handler;
            var vh = handler as javax.xml.validation.ValidatorHandler;
            if (vh != null)
            {
                target = vh.contentHandler;
                settings.ValidationType = ValidationType.Schema;
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                settings.Schemas = vh.schema.set;
                settings.ValidationEventHandler += (s, e) =>
                {
                    if (vh.errorHandler == null) return;
                    var x = new SAXParseException(e.Message, e.Exception.LineNumber, e.Exception.LinePosition);
                    if (e.Severity == XmlSeverityType.Warning) vh.errorHandler.warning(x); else vh.errorHandler.error(x);
                };
            }
            encoding = "UTF-8";
            using (xr = XmlReader.Create(stream, settings))
            {
                try
                {
                    if (target != null) target.setDocumentLocator(this);
                    while (xr.Read())
                    {
                        if (target == null) continue;
                        switch (xr.NodeType)
                        {
                            case XmlNodeType.XmlDeclaration:
                                encoding = xr.GetAttribute("encoding") ?? "UTF-8";
                                break;
                            case XmlNodeType.Element:
                                string uri = xr.NamespaceURI, local = xr.LocalName, qName = xr.Name;
                                bool empty = xr.IsEmptyElement;
                                attrs.Clear();
                                while (xr.MoveToNextAttribute())
                                {
                                    if (xr.Prefix == "xmlns") target.startPrefixMapping(xr.LocalName, xr.Value);
                                    else if (xr.Name == "xmlns") target.startPrefixMapping("", xr.Value);
                                    else attrs.Add(new KeyValuePair { Name = xr.Name, Value = xr.Value });
                                }
                                xr.MoveToElement();
                                target.startElement(uri, local, qName, this);
                                if (empty) target.endElement(uri, local, qName);
                                break;
                            case XmlNodeType.EndElement:
                                target.endElement(xr.NamespaceURI, xr.LocalName, xr.Name);
                                break;
                            // XmlReader also reports whitespace outside the root element, for
                            // example after the XML declaration. SAX delivers characters only from
                            // inside elements, so handlers can receive extra calls here.
                            case XmlNodeType.Text: case XmlNodeType.CDATA: case XmlNodeType.Whitespace: case XmlNodeType.SignificantWhitespace:
                                var text = xr.Value.ToCharArray();
                                target.characters(text, 0, text.Length);
                                break;
                        }
                    }
                }
                catch (XmlException e)
                {
                    var x = new SAXParseException(e.Message, e.LineNumber, e.LinePosition);
                    if (errorHandler != null) errorHandler.fatalError(x);
                    throw x;
                }
                catch (ArgumentException e) // неизвестная кодировка в объявлении XML
                {
                    var x = new SAXParseException(e.Message, 1, 1);
                    if (errorHandler != null) errorHandler.fatalError(x);
                    throw x;
                }
            }
        }
    }
}

namespace org.xml.sax.ext
{
    public interface Locator2 : Locator { string getEncoding(); }
}

namespace org.xml.sax.helpers
{
    public class DefaultHandler : java.lang.Object, ContentHandler, ErrorHandler
    {
        public virtual void setDocumentLocator(Locator locator) { }
        public virtual void startPrefixMapping(string prefix, string uri) { }
        public virtual void startElement(string uri, string localName, string qName, Attributes atts) { }
        public virtual void endElement(string uri, string localName, string qName) { }
        public virtual void characters(char[] ch, int start, int length) { }
        public virtual void warning(SAXParseException e) { }
        public virtual void error(SAXParseException e) { }
        public virtual void fatalError(SAXParseException e) { throw e; }
    }
}

namespace javax.xml.transform
{
    public interface Source { }
}

namespace javax.xml.transform.stream
{
    public class StreamSource : Source
    {
        internal readonly string systemId; internal readonly java.io.Reader reader;
        public StreamSource(string systemId) { this.systemId = systemId; }
        public StreamSource(java.io.Reader reader) { this.reader = reader; }
        internal XmlReader open(XmlReaderSettings settings)
        {
            return reader != null ? XmlReader.Create(reader.reader, settings) : XmlReader.Create(systemId, settings);
        }
    }
}

namespace javax.xml.validation
{
    using org.xml.sax;
    using javax.xml.transform.stream;

    public sealed class SchemaFactory
    {
        /// <summary>
        /// The schema language argument is ignored and XSD is always assumed. Java throws
        /// IllegalArgumentException for a language it does not support.
        /// </summary>
        public static SchemaFactory newInstance(string schemaLanguage) { return new SchemaFactory(); }
        public Schema newSchema(javax.xml.transform.Source source)
        {
            var set = new XmlSchemaSet { XmlResolver = new XmlUrlResolver() };
            try
            {
                // Only a StreamSource is accepted, and any other Source kind throws
                // InvalidCastException. Java also accepts other Source types.
                using (var r = ((StreamSource)source).open(new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                    set.Add(null, r);
                set.Compile();
            }
            catch (XmlException e) { throw new SAXException(e.Message, e); }
            catch (XmlSchemaException e) { throw new SAXException(e.Message, e); }
            catch (System.IO.IOException e) { throw new SAXException(e.Message, e); }
            return new Schema(set);
        }
    }

    public sealed class Schema
    {
        internal readonly XmlSchemaSet set;
        internal Schema(XmlSchemaSet set) { this.set = set; }
        public ValidatorHandler newValidatorHandler() { return new ValidatorHandler(this); }
        public Validator newValidator() { return new Validator(this); }
    }

    /// <summary>Проверяющий посредник: SaxReader проверяет документ по schema и передаёт события contentHandler.</summary>
    public sealed class ValidatorHandler : org.xml.sax.helpers.DefaultHandler
    {
        internal readonly Schema schema;
        internal ContentHandler contentHandler;
        internal ErrorHandler errorHandler;
        internal ValidatorHandler(Schema schema) { this.schema = schema; }
        public void setErrorHandler(ErrorHandler h) { errorHandler = h; }
        public void setContentHandler(ContentHandler h) { contentHandler = h; }
    }

    public sealed class Validator
    {
        private readonly Schema schema;
        internal Validator(Schema schema) { this.schema = schema; }
        public void validate(javax.xml.transform.Source source)
        {
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema, Schemas = schema.set };
            // These settings keep the default DtdProcessing.Prohibit, so a document containing a
            // DOCTYPE throws here, whereas Java's Validator accepts it.
            try { using (var r = ((StreamSource)source).open(settings)) while (r.Read()) { } }
            catch (XmlException e) { throw new SAXParseException(e.Message, e.LineNumber, e.LinePosition); }
            catch (XmlSchemaException e) { throw new SAXParseException(e.Message, e.LineNumber, e.LinePosition); }
        }
    }
}

namespace javax.xml.parsers
{
    using org.xml.sax;

    public sealed class SAXParserFactory
    {
        private javax.xml.validation.Schema schema;
        public static SAXParserFactory newInstance() { return new SAXParserFactory(); }
        /// <summary>
        /// Namespace awareness is fixed on here. Java's factory is not namespace-aware by default,
        /// and in that mode xmlns declarations arrive as attributes with no startPrefixMapping
        /// calls.
        /// </summary>
        public void setNamespaceAware(bool aware) { }
        public void setFeature(string name, bool value) { }
        public void setSchema(javax.xml.validation.Schema schema) { this.schema = schema; }
        public SAXParser newSAXParser() { return new SAXParser(schema); }
    }

    public sealed class SAXParser
    {
        private readonly javax.xml.validation.Schema schema;
        internal SAXParser(javax.xml.validation.Schema schema) { this.schema = schema; }
        public void reset() { }
        /// <summary>
        /// The returned reader ignores the schema set on the factory, so parsing through it never
        /// validates. With Java, a parser built from a factory with a schema validates through its
        /// XMLReader too.
        /// </summary>
        public XMLReader getXMLReader() { return new SaxReader(); }
        public void parse(java.io.InputStream input, org.xml.sax.helpers.DefaultHandler dh) { parse(input.stream, dh); }
        public void parse(java.io.File f, org.xml.sax.helpers.DefaultHandler dh)
        {
            using (var s = System.IO.File.OpenRead(f.ToString())) parse(s, dh);
        }
        private void parse(System.IO.Stream s, org.xml.sax.helpers.DefaultHandler dh)
        {
            var r = new SaxReader();
            ContentHandler h = dh;
            if (schema != null) { var vh = schema.newValidatorHandler(); vh.setContentHandler(dh); vh.setErrorHandler(dh); h = vh; }
            r.setContentHandler(h);
            r.setErrorHandler(dh);
            r.parse(s);
        }
    }
}
