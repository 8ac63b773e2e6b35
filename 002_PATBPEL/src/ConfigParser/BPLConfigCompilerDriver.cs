/*
 * Splits a configuration XML text into embedded files and assertion text. The constructor parses
 * it at once, storing each File element's Path and text in PathContentMap and the Assertion
 * element's text in assertionText.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using PAT.BPEL.BPELObject;
using PAT.BPEL.BPELObject.activity;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELObject.expression;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.BPELObject.@base;




namespace PAT.BPEL.ConfigParser
{
    public class BPLConfigCompilerDriver
    {
        public string assertionText;
        public Dictionary<string, string> PathContentMap = new Dictionary<string, string>();

  

        public BPLConfigCompilerDriver(string bplText)
        {
            ExtractFileContent(bplText, ref PathContentMap, out assertionText);
        }

     
        void ExtractFileContent(string bplText, ref Dictionary<string, string> pathContentMap, out string assertionText)
        {
            var xRoot = XElement.Parse(bplText);

            // Because the field is passed by ref, this new dictionary replaces PathContentMap, and
            // the Adds below fill it. A repeated Path makes Add throw ArgumentException.
            pathContentMap = new Dictionary<string, string>();

            var xFiles = xRoot.Element("Files");

            foreach (XElement xFile in xFiles.Elements("File"))
            {
                var filePath = xFile.Attribute("Path").Value;
                var content = xFile.Value;
                this.PathContentMap.Add(filePath, content);
            }
            assertionText = xRoot.Element("Assertion").Value;
        }
    }
}
