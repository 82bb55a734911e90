/*
 * Exercises EnvelopedSignatureApp with xUnit: Main with one argument and with a schema-invalid
 * document, URI resolution against a base, and the transform display on an XmlDocument subclass.
 * Console tests swap Console.Out and restore it in finally. The schema test builds its files in a
 * fresh temporary directory.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

public class EnvelopedSignatureAppTests
{
    /// <summary>
    /// Exists only so a test can pass a document whose runtime type is not exactly XmlDocument.
    /// </summary>
    class DerivedDocument : XmlDocument { }

    [Fact]
    public void WrongParameterCountPrintsTheBannerAndReturnsOne()
    {
        StringWriter console = new StringWriter();
        TextWriter previous = Console.Out;
        Console.SetOut(console);
        try
        {
            Assert.Equal(1, EnvelopedSignatureApp.Main(new[] { "document.xml" }));
        }
        finally
        {
            Console.SetOut(previous);
        }
        Assert.Contains("Parameters supplied are incorrect!", console.ToString());
    }

    [Fact]
    public void EachSchemaErrorIsLoggedOnALineOfItsOwn()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string log = Path.Combine(dir, "document.log");
        File.WriteAllText(Path.Combine(dir, "n.xsd"),
            "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='n'><xs:complexType>" +
            "<xs:simpleContent><xs:extension base='xs:int'><xs:attribute name='id' type='xs:int'/>" +
            "</xs:extension></xs:simpleContent></xs:complexType></xs:element></xs:schema>");
        // Both the text y and the attribute id='x' fail the xs:int type, so validation should
        // report two errors.
        File.WriteAllText(Path.Combine(dir, "document.xml"),
            "<n xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:noNamespaceSchemaLocation='n.xsd' id='x'>y</n>");

        Assert.Equal(0, EnvelopedSignatureApp.Main(new[] { Path.Combine(dir, "document.xml"), log }));
        // Expects exactly two lines, each starting with "Error: " and ending in a bare newline,
        // and nothing after them.
        Assert.Matches(@"^(Error: [^\r\n]+\n){2}\z", File.ReadAllText(log));
    }

    [Fact]
    public void ResolveUrisJoinsARelativeNameToTheBase()
    {
        Assert.Equal(new Uri("http://example.com/docs/a.xml"),
            EnvelopedSignatureApp.ResolveUris(new Uri("http://example.com/docs/"), "a.xml"));
    }

    [Fact]
    public void TransformTakesADocumentOfASubclassOfXmlDocument()
    {
        DerivedDocument doc = new DerivedDocument();
        doc.LoadXml("<a><Signature xmlns='http://www.w3.org/2000/09/xmldsig#'/></a>");

        Assert.Null(Record.Exception(() => EnvelopedSignatureApp.ShowTransformProperties(doc)));
    }
}
