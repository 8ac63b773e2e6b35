/*
 * Checks that DataStore hands out one process ID per distinct state string, so equal strings give
 * the same ID even when built separately.
 */
using PAT.BPEL.Assertions;
using Xunit;

namespace PAT.Tests.BPEL
{
    public class DataStoreTests
    {
        [Fact]
        public void EqualStateStringsShareOneProcessID()
        {
            // A fresh DataStore replaces the static DataManager, so IDs start from an empty table.
            DataStore.DataManager = new DataStore();
            string a = DataStore.DataManager.InitializeProcessID("`307$$");
            string b = DataStore.DataManager.InitializeProcessID("`308$$");
            Assert.NotEqual(a, b);
            Assert.Equal(a, DataStore.DataManager.InitializeProcessID(new System.Text.StringBuilder("`307").Append("$$").ToString()));
            Assert.Equal(b, DataStore.DataManager.InitializeProcessID("`308$$"));
        }
    }
}
