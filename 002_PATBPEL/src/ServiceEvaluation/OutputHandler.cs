/*
 * Collects the per-round conformance flags and times of the adaptive (S) and normal (N) runs in
 * four parallel lists and writes them as a tab-separated table. Callers fill the lists, and they
 * must stay the same length, because SaveFile walks Stimes and indexes the other three by the same
 * position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PAT.BPEL.Utility;

namespace PAT.BPEL.ServiceEvaluation
{
    /// <summary>
    /// Per-round results of the adaptive (S) and normal (N) runs, saved as a table.
    /// </summary>
    public class OutputHandler
    {
        public List<bool> SConformances = new List<bool>();
        public List<bool> NConformances = new List<bool>();
        public List<double> Stimes = new List<double>();
        public List<double> Ntimes = new List<double>();
        public string ProcessName;

        public OutputHandler(string processName)
        {
            // Single quotes around the name are stripped, so "'Shop'" becomes "Shop" before it is
            // used in the file name.
            ProcessName = processName.Trim('\'');
        }

        /// <summary>
        /// BPELConstant.SimulationOutputFilePath, or the program's folder where that can't be made.
        /// </summary>
        public static string GetOutputDir()
        {
            string dir = BPELConstant.SimulationOutputFilePath;
            try
            {
                // A relative path, or any failure while creating the directory, falls through to
                // the program's base folder.
                if (Path.IsPathRooted(dir))
                {
                    Directory.CreateDirectory(dir);
                    return dir;
                }
            }
            catch (Exception)
            {
            }
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public void SaveFile()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Round\tSConformance\tNConformance\tStime\tNtime");
            for (int i = 0; i < Stimes.Count; i++)
            {
                sb.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}", i + 1, SConformances[i], NConformances[i], Stimes[i], Ntimes[i]));
            }
            // The timestamp runs down to ten-thousandths of a second, so saves made at different
            // moments get different names, such as Shop_ followed by the timestamp and .txt.
            string path = Path.Combine(GetOutputDir(), string.Format("{0}_{1}.txt", ProcessName, DateTime.Now.ToString("yyyyMMddHHmmssffff")));
            File.WriteAllText(path, sb.ToString());
        }
    }
}
