/*
 * Builds the model text of each bundled example from its folder. Every file with the BPEL
 * extension, sorted by path, becomes a File element carrying its path and its contents as CDATA,
 * and the folder's assertion file goes into an Assertion element, both under a BPEL root. Each
 * public method only names the folder that Load reads.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PAT.BPEL.Utility;

namespace PAT.BPEL
{
    /// <summary>
    /// The example models: each joins the BPEL files and the assertion file of its folder under
    /// BPELConstant.BPELExamplePath (shipped beside the program) into the model text that
    /// BPLConfigCompilerDriver reads.
    /// </summary>
    public static class Examples
    {
        public static string TravelBookingService() { return Load("TravelBookingService"); }
        public static string StockMarketIndicesService() { return Load("StockMarketIndicesService"); }
        public static string ComputerPurchasingService() { return Load("ComputerPurchasingService"); }
        public static string SynchronousCommunication() { return Load("SynchronousCommunication"); }
        public static string ASynchronousCommunication() { return Load("ASynchronousCommunication"); }
        public static string Assignment() { return Load("Assignment"); }
        public static string IfElse() { return Load("IfElse"); }
        public static string While() { return Load("While"); }
        public static string Pick_OnMessage() { return Load("Pick_OnMessage"); }

        private static string Load(string name)
        {
            string dir = Path.Combine(BPELConstant.BPELExamplePath, name);
            // Sorting by path keeps the output independent of the order in which the file system
            // lists files; CDATA keeps each file's XML as literal text instead of parsing it into
            // the tree.
            XElement files = new XElement("Files", Directory.GetFiles(dir, "*" + BPELConstant.BPELExtensionWithDot).OrderBy(f => f)
                .Select(f => new XElement("File", new XAttribute("Path", f), new XCData(File.ReadAllText(f)))));
            // File.ReadAllText throws when the assertion file is missing, so every example folder
            // needs one.
            string assertions = File.ReadAllText(Path.Combine(dir, BPELConstant.BPELExample_AssertionFileName));
            // For a folder with two matching files a and b the result is <BPEL><Files><File
            // Path=a>…</File><File Path=b>…</File></Files><Assertion>…</Assertion></BPEL>.
            return new XElement("BPEL", files, new XElement("Assertion", new XCData(assertions))).ToString();
        }
    }
}
