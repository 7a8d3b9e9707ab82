/*
 * Runs one XML Schema validation in main: it compiles an inline XSD, validates an inline XML
 * string against it and prints any SAXParseException from the validation.
 */
using IKVM.Attributes;
using java.io;
using java.lang;
using javax.xml.transform.stream;
using javax.xml.validation;
using org.xml.sax;

namespace com.rennefen.mns.xmlchecker
{
	public class TestSAX : Object
	{
		public TestSAX()
		{
		}

		[Throws(new string[]
		{
			"java.lang.Exception"
		})]
		public static void main(params string[] args)
		{
			// Errors in the schema itself are thrown here, outside the try, and leave main.
			Schema schema = SchemaFactory.newInstance("http://www.w3.org/2001/XMLSchema").newSchema(new StreamSource(new StringReader(XSD)));
			try
			{
				// Each item must hold exactly two children from the baseItem substitution group
				// (item or leaf). The outer item holds leaf and item, that item holds item and
				// leaf, and the inner one holds two leaves, so each level meets the count of two.
				schema.newValidator().validate(new StreamSource(new StringReader(XML)));
			}
			catch (SAXParseException ex)
			{
				java.lang.System.@out.println(ex);
			}
		}

		private const string XSD = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>  <xs:element name='item' substitutionGroup='baseItem'>    <xs:complexType>      <xs:complexContent>        <xs:extension base='baseItemType'>          <xs:sequence>            <xs:element ref='baseItem' minOccurs='2' maxOccurs='2'/>          </xs:sequence>        </xs:extension>      </xs:complexContent>    </xs:complexType>  </xs:element>  <xs:element name='leaf' substitutionGroup='baseItem'>    <xs:complexType>      <xs:complexContent>        <xs:extension base='baseItemType'/>      </xs:complexContent>    </xs:complexType>  </xs:element>  <xs:element name='baseItem' abstract='true' type='baseItemType'/>  <xs:complexType name='baseItemType'/></xs:schema>";

		private const string XML = "<item>  <leaf/>  <item>    <item><leaf/><leaf/></item>    <leaf/>  </item></item>";
	}
}
