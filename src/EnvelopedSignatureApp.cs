/*
 * Command-line program that loads an XML document with schema validation, writes any validation
 * errors to an output file, then runs the loaded document through an enveloped-signature transform
 * and reads the result back. Main opens the shared writer, resolves and loads the document, hands
 * it to ShowTransformProperties and closes the writer last. The validation handler writes through
 * that writer, so the writer must be opened before loading starts.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml; 
using System.Security.Cryptography; 
using System.Xml; 
using System.Xml.Schema; 
using System.Net; 

public class EnvelopedSignatureApp
{
    /// <summary>
    /// Opened from args[1] in Main before the document is read and closed as the last step of Main;
    /// writeError relies on it already being open.
    /// </summary>
    public static StreamWriter outWriter;
    public static void ShowTransformProperties(XmlDocument xmlDoc) 
    {
        XmlDsigEnvelopedSignatureTransform envTransform = null;
        object o = null;
        Type[] types = null;
        XmlDsigEnvelopedSignatureTransform transform2 = null;
        Type[] outputTypeArray = null;
        string transformString = null;
        Type documentType = null;
        XmlDocument doc = null;
        Type nodeListType = null;
        XmlNodeList nodeList = null;
        bool includeComments = false;

        envTransform = new XmlDsigEnvelopedSignatureTransform();
        envTransform.Algorithm = SignedXml.XmlDsigEnvelopedSignatureTransformUrl;
        // The Transform element built here from Algorithm has its child nodes handed to
        // LoadInnerXml below.
        XmlElement xml = envTransform.GetXml();
       
        // Specify acceptable inputs. 
        types = envTransform.InputTypes;
        int index = 0;
        // An input type matches the document's runtime type or any type it derives from, so a
        // subclass of XmlDocument is loaded as well.
        while (index < types.Length) 
        {
            if (types[index].IsAssignableFrom(xmlDoc.GetType())) 
            {
                envTransform.LoadInput(xmlDoc);
                includeComments = false;
                // Passing false builds a second transform that leaves comments out; only its
                // string form is kept.
                transform2 = new XmlDsigEnvelopedSignatureTransform(includeComments);
                transformString = transform2.ToString();
                // The transform's own inner XML, which is empty.
                transform2.LoadInnerXml(xml.ChildNodes);
                // Stops at the first matching input type, so the document is loaded into the
                // transform once.
                break;
            }
            else
            {
                index++;
            }               
        }
        // Specify what output is desired. 
        outputTypeArray = envTransform.OutputTypes;
        // Walks the output types from last to first and stops at the first one that is XmlDocument
        // or XmlNodeList, reading the output as that type.
        for (index = outputTypeArray.Length - 1; index >= 0; index--) 
        {
            if (outputTypeArray[index] == typeof(XmlDocument)) 
            {
                documentType = typeof(XmlDocument);
                doc = (XmlDocument) envTransform.GetOutput(documentType);
                break;
            }
            else if (outputTypeArray[index] == typeof(XmlNodeList)) 
            {
                nodeListType = typeof(XmlNodeList);
                nodeList = (XmlNodeList) envTransform.GetOutput(nodeListType);
                break;
            }
            else 
            {
                // For any other type, the output is read in its default form and the search goes
                // on to the next type.
                o = envTransform.GetOutput();
            }
        }
    }

    // utility functions
    public static void ValidationEventHandlerOne(object sender, ValidationEventArgs e) 
    {
        string exceptionMessage = null;

        exceptionMessage = "";
        // Only Error severity is written; warnings reach no case and produce no output.
        switch (e.Severity) 
        {
            case XmlSeverityType.Error:
                exceptionMessage = "Error: " + e.Message;
                writeError(exceptionMessage);
                break;  
        }
    }   
    public static Uri ResolveUris(Uri baseUri, string relativeUri) 
    {
        Uri uriResolvedUrl = null;
        XmlDsigEnvelopedSignatureTransform transform = null;
        XmlUrlResolver xmlResolver = new XmlUrlResolver();
        
        // The resolver sends the current process's default credentials when it fetches resources.
        xmlResolver.Credentials = CredentialCache.DefaultCredentials;
        transform = new XmlDsigEnvelopedSignatureTransform();
        transform.Resolver = xmlResolver;
        // Main passes a null base, so relativeUri must resolve on its own.
        uriResolvedUrl = xmlResolver.ResolveUri(baseUri, relativeUri);
        return uriResolvedUrl;
    }
    public static void writeError(String value) 
    {
        outWriter.Write(value);
        outWriter.Write("\n");
    }
    public static void Usage()
    {
        Console.WriteLine("************************************************************************");
        Console.WriteLine("XML XADES/BES signature mini-app -- Developed for the NORTHWIND project WP3");
        Console.WriteLine("*******************Parameters supplied are incorrect!*******************");
        Console.WriteLine("This app is intended for testing only   -  No stand-alone usage,sorry...");
        Console.WriteLine("*********  Developed by Marta R.  -  Fabrikam - 2008 - Italy  *********");
        Console.WriteLine("************************************************************************");
    }
    /// <summary>
    /// Validates the document against the schema it names, then applies the transform to it.
    /// </summary>
    public static int Main(string[] args)
    {
        Uri documentUri = null;
        XmlReaderSettings settings = null;
        XmlReader reader = null;
        XmlDocument xmlDoc = null;

        // Requires exactly two arguments, the document location and the output file path; anything
        // else prints usage and exits with 1.
        if (args.Length != 2)
        {
            Usage();
            return 1;
        }
        outWriter = new StreamWriter(args[1]);
        documentUri = ResolveUris(null, args[0]);
        settings = new XmlReaderSettings();
        settings.ValidationType = ValidationType.Schema;
        // Lets schema location hints inside the document choose the schema, fetched through the
        // resolver set on the next line.
        settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
        settings.XmlResolver = new XmlUrlResolver();
        settings.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandlerOne);
        reader = XmlReader.Create(documentUri.AbsoluteUri, settings);
        xmlDoc = new XmlDocument();
        // Validation runs while Load reads; because a handler is attached, schema errors go to the
        // handler instead of being thrown.
        xmlDoc.Load(reader);
        reader.Close();
        ShowTransformProperties(xmlDoc);
        // Closing flushes the buffered error text to the file.
        outWriter.Close();
        return 0;
    }
}
