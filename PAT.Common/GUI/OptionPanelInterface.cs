using System.Windows.Forms;

namespace PAT.Common.GUI
{
    /// <summary>A module's page in the Options dialog.</summary>
    public class OptionPanelInterface : UserControl
    {
        public virtual void LoadData()
        {
        }

        public virtual void WriteData()
        {
        }

        public virtual void ResetDefaultValue()
        {
        }
    }
}
