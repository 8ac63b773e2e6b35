/*
 * Reads response-time limits for a composite service from the application's appSettings,
 * refreshing the section on each call so values edited while the program runs are picked up.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using PAT.BPEL.Synthesis;

namespace PAT.BPEL.ServiceRuntime
{
    public class StipulatedRTDatabase
    {
        public static int GetGlobalResponseTimeConstraint(string CompositeServiceName)
        {
            // The key is the service name upper-cased with surrounding single quotes trimmed, so
            // 'Shop' becomes SHOP. A missing key returns null, which Convert.ToInt32 turns into 0.
            string key = CompositeServiceName.ToUpper().Trim(new char[] { '\'' });
            ConfigurationManager.RefreshSection("appSettings");
            return Convert.ToInt32(ConfigurationManager.AppSettings[key]);
        }

        public static Dictionary<string, int> GetStipulatedResponseTime(string CompositeServiceName)
        {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            ConfigurationManager.RefreshSection("appSettings");

            // Per-parameter keys have the form NAME. followed by a suffix, and the suffix goes
            // through ResponseTimeParameter.GetParamName. Two keys that map to the same parameter
            // name make Add throw.
            string name = CompositeServiceName.ToUpper().Trim(new char[] { '\'' }) + ".";

            foreach (string s in ConfigurationManager.AppSettings.AllKeys)
            {
                if (s.StartsWith(name))
                {
                    string paramName = ResponseTimeParameter.GetParamName(s.Substring(name.Length));
                    int time = Convert.ToInt32(ConfigurationManager.AppSettings[s]);
                    dict.Add(paramName, time);
                }
            }

            return dict;
        }
    }
}
