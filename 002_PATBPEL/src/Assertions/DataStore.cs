using System.Collections.Generic;

namespace PAT.BPEL.Assertions
{
    /// <summary>
    /// Interns the state strings the LTS processes build into short process IDs.
    /// </summary>
    public class DataStore
    {
        public static DataStore DataManager;

        private readonly Dictionary<string, string> processIDs = new Dictionary<string, string>();

        public string InitializeProcessID(string key)
        {
            string id;
            if (!processIDs.TryGetValue(key, out id))
            {
                id = processIDs.Count.ToString();
                processIDs.Add(key, id);
            }
            return id;
        }
    }
}
