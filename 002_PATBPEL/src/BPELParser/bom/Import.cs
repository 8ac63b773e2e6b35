/*
 * Wraps an import element and reads its namespace, location and importType attributes on each
 * call. The location becomes a relative or absolute Uri; a missing attribute yields null, and a
 * malformed one is rethrown as IllegalStateException with the parse error as cause.
 */
using System;
using System.Xml.Linq;

namespace PAT.BPEL.BPELParser.bom
{
    public class Import : BpelObject
    {
        /// <summary>
        /// Known importType values, for comparison with getImportType().
        /// </summary>
        public static String IMPORTTYPE_XMLSCHEMA10 = "http://www.w3.org/2001/XMLSchema";
        public static String IMPORTTYPE_WSDL11 = "http://schemas.xmlsoap.org/wsdl/";

        public Import(XElement e1)
            : base(e1)
        {

        }

        public String getNamespace()
        {
            return getAttribute("namespace");
        }

        public Uri getLocation()
        {
            String u = getAttribute("location");
            if (u == null)
                return null;

            try
            {
                Uri uri = new Uri(u, UriKind.RelativeOrAbsolute);
                return uri;
            }
            catch (UriFormatException ufe)
            {
                throw new IllegalStateException("Invalid BPEL document; import contains malformed location URI.", ufe);
            }
        }

        public String getImportType()
        {
            return getAttribute("importType");
        }
    }
}
