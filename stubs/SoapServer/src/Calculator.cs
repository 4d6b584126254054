// Stands in for an outside SOAP 1.1 web service (document/literal, ASMX style): its WSDL and the answers of its operations.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Alrenex.Talvivex.Stubs.SoapServer
{
	static class Calculator
	{
		public const string Ns = "http://talvivex.stub/calculator/";
		static readonly XNamespace Tns = Ns, Soap = "http://schemas.xmlsoap.org/soap/envelope/";

		// Operation name -> (parameters as name:xsdType, result xsdType and further response elements as name:xsdType,
		// answer: the result's value, or the response's elements).
		static readonly Dictionary<string, (string[] Params, string Result, Func<XElement, object> Answer)> Operations = new()
		{
			["Add"] = (new[] { "a:s:int", "b:s:int" }, "s:int", x => Int(x, "a") + Int(x, "b")),
			["Concat"] = (new[] { "a:s:string", "b:s:string" }, "s:string", x => (string)x.Element(Tns + "a") + (string)x.Element(Tns + "b")),
			["GetAreaOfRectangle"] = (new[] { "rect:tns:Rectangle" }, "s:double", x => Dbl(x.Element(Tns + "rect"), "Width") * Dbl(x.Element(Tns + "rect"), "Height")),
			["ScaleRectangle"] = (new[] { "rect:tns:Rectangle", "factor:s:double" }, "tns:Rectangle",
				x => new[] { Dbl(x.Element(Tns + "rect"), "Width") * Dbl(x, "factor"), Dbl(x.Element(Tns + "rect"), "Height") * Dbl(x, "factor") }),
			// The text before the first separator, and the rest as "tail" (absent when there is no separator).
			["Split"] = (new[] { "text:s:string", "separator:s:string" }, "s:string tail:s:string", x => Split((string)x.Element(Tns + "text"), (string)x.Element(Tns + "separator"))),
			// The shape with its rectangle scaled by its Scale (1 when absent); a shape without a rectangle stays without one.
			["ScaleShape"] = (new[] { "shape:tns:Shape" }, "tns:Shape", x => new[] { ScaleShape(x.Element(Tns + "shape")) }),
		};

		static XElement[] Split(string text, string separator)
		{
			int at = text.IndexOf(separator, StringComparison.Ordinal);
			return at < 0 ? new[] { new XElement(Tns + "SplitResult", text) }
				: new[] { new XElement(Tns + "SplitResult", text[..at]), new XElement(Tns + "tail", text[(at + separator.Length)..]) };
		}

		static XElement ScaleShape(XElement shape)
		{
			var rect = shape?.Element(Tns + "Rect");
			double scale = shape?.Element(Tns + "Scale") is XElement s ? XmlConvert.ToInt32(s.Value) : 1;
			return new XElement(Tns + "ScaleShapeResult", rect == null ? null
				: new XElement(Tns + "Rect", new XElement(Tns + "Width", Dbl(rect, "Width") * scale), new XElement(Tns + "Height", Dbl(rect, "Height") * scale)));
		}

		static int Int(XElement x, string name) => XmlConvert.ToInt32(Value(x, name));
		static double Dbl(XElement x, string name) => XmlConvert.ToDouble(Value(x, name));
		static string Value(XElement x, string name) =>
			x?.Element(Tns + name)?.Value ?? throw new ArgumentException("Missing element " + name + ".");

		/// <summary>Answers a SOAP request envelope with the response envelope; a bad request gives a Client fault.</summary>
		public static (int Status, string Xml) Call(string envelope)
		{
			try
			{
				// The operation is picked from the body's first element and the SOAPAction header
				// plays no part, unlike ASMX, which routes on it by default.
				var request = XDocument.Parse(envelope).Root.Element(Soap + "Body").Elements().First();
				if (request.Name.Namespace != Tns || !Operations.TryGetValue(request.Name.LocalName, out var op))
					throw new ArgumentException("Unknown operation " + request.Name + ".");
				var answer = op.Answer(request);
				var result = new XElement(Tns + request.Name.LocalName + "Result");
				if (answer is double[] rect)
					result.Add(new XElement(Tns + "Width", rect[0]), new XElement(Tns + "Height", rect[1]));
				else if (answer is not XElement[])
					result.Value = answer is double d ? XmlConvert.ToString(d) : answer.ToString();
				return (200, Envelope(new XElement(Tns + request.Name.LocalName + "Response", answer as XElement[] ?? new[] { result })));
			}
			catch (Exception ex)
			{
				return (500, Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", ex.Message))));
			}
		}

		static string Envelope(XElement body) =>
			new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body)).ToString(SaveOptions.DisableFormatting);

		/// <summary>The service description, with its address at the given URL.</summary>
		public static string Wsdl(string url)
		{
			var s = new StringBuilder();
			s.Append($@"<?xml version=""1.0"" encoding=""utf-8""?>
<wsdl:definitions xmlns:soap=""http://schemas.xmlsoap.org/wsdl/soap/"" xmlns:s=""http://www.w3.org/2001/XMLSchema"" xmlns:wsdl=""http://schemas.xmlsoap.org/wsdl/"" xmlns:tns=""{Ns}"" targetNamespace=""{Ns}"">
  <wsdl:types>
    <s:schema elementFormDefault=""qualified"" targetNamespace=""{Ns}"">
      <s:complexType name=""Rectangle""><s:sequence>{Element("Width:s:double")}{Element("Height:s:double")}</s:sequence></s:complexType>
      <s:complexType name=""Shape""><s:sequence>{Element("Rect:tns:Rectangle")}{Element("Unit:tns:Unit")}<s:element minOccurs=""0"" maxOccurs=""1"" name=""Scale"" type=""s:int"" /></s:sequence></s:complexType>
      <s:simpleType name=""Unit""><s:restriction base=""s:string""><s:enumeration value=""cm"" /><s:enumeration value=""m"" /></s:restriction></s:simpleType>
");
			foreach (var (name, op) in Operations)
				s.Append($@"      <s:element name=""{name}""><s:complexType><s:sequence>{string.Concat(op.Params.Select(Element))}</s:sequence></s:complexType></s:element>
      <s:element name=""{name}Response""><s:complexType><s:sequence>{string.Concat(op.Result.Split(' ').Select((r, i) => Element(i == 0 ? name + "Result:" + r : r)))}</s:sequence></s:complexType></s:element>
");
			s.Append("    </s:schema>\n  </wsdl:types>\n");
			foreach (var name in Operations.Keys)
				s.Append($@"  <wsdl:message name=""{name}SoapIn""><wsdl:part name=""parameters"" element=""tns:{name}"" /></wsdl:message>
  <wsdl:message name=""{name}SoapOut""><wsdl:part name=""parameters"" element=""tns:{name}Response"" /></wsdl:message>
");
			s.Append(@"  <wsdl:portType name=""CalculatorSoap"">
");
			foreach (var name in Operations.Keys)
				s.Append($@"    <wsdl:operation name=""{name}""><wsdl:input message=""tns:{name}SoapIn"" /><wsdl:output message=""tns:{name}SoapOut"" /></wsdl:operation>
");
			// Only a SOAP 1.1 binding is described, whereas ASMX also publishes a SOAP 1.2 binding
			// by default.
			s.Append(@"  </wsdl:portType>
  <wsdl:binding name=""CalculatorSoap"" type=""tns:CalculatorSoap"">
    <soap:binding transport=""http://schemas.xmlsoap.org/soap/http"" />
");
			foreach (var name in Operations.Keys)
				s.Append($@"    <wsdl:operation name=""{name}""><soap:operation soapAction=""{Ns}{name}"" style=""document"" /><wsdl:input><soap:body use=""literal"" /></wsdl:input><wsdl:output><soap:body use=""literal"" /></wsdl:output></wsdl:operation>
");
			s.Append($@"  </wsdl:binding>
  <wsdl:service name=""Calculator"">
    <wsdl:port name=""CalculatorSoap"" binding=""tns:CalculatorSoap""><soap:address location=""{url}"" /></wsdl:port>
  </wsdl:service>
</wsdl:definitions>
");
			return s.ToString();
		}

		// "name:prefix:type"; strings, enums and complex types may be absent, numbers are required.
		static string Element(string param)
		{
			var parts = param.Split(':', 2);
			return $@"<s:element minOccurs=""{(parts[1] == "s:int" || parts[1] == "s:double" ? 1 : 0)}"" maxOccurs=""1"" name=""{parts[0]}"" type=""{parts[1]}"" />";
		}
	}
}
