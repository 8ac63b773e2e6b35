using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PAT.Common.GUI;

namespace PAT.Common.Classes.ModuleInterface
{
    /// <summary>Called by a module to open a model text in the host's editor.</summary>
    public delegate void ShowModelDelegate(string modelText, string moduleName);

    public delegate void Toolbar_Button_Click_Delegate(object sender, EventArgs e);

    /// <summary>
    /// The base of every module's entry point. The host creates the facade, sets ShowModel, and
    /// parses a model through ParseSpecification, which keeps the result in Specification.
    /// </summary>
    public abstract class ModuleFacadeBase
    {
        public SpecificationBase Specification;

        /// <summary>Set by the host; the module calls it to open a generated model.</summary>
        public ShowModelDelegate ShowModel;

        public abstract string ModuleName { get; }

        public virtual Image ModuleIcon
        {
            get { return PAT.Common.Ultility.Ultility.GetModuleImage(ModuleName); }
        }

        protected abstract SpecificationBase InstanciateSpecification(string text, string options, string filePath);

        public SpecificationBase ParseSpecification(string text, string options, string filePath)
        {
            Specification = null;
            Specification = InstanciateSpecification(text, options, filePath);
            return Specification;
        }

        public virtual string PrintLaTexString()
        {
            return "";
        }

        public virtual void ToolbarInitialize(ToolStrip toolStrip, Toolbar_Button_Click_Delegate clickMethod)
        {
        }

        public virtual void PerformButtonClick(string tabName, string button)
        {
        }

        public virtual OptionPanelInterface GetOptionPanel()
        {
            return null;
        }

        public virtual void ReadConfiguration()
        {
        }

        public virtual void WriteConfiguration()
        {
        }

        public virtual void ExampleMenualToolbarInitialize(ToolStripMenuItem exampleMenu)
        {
        }

        public virtual List<string> GetTemplateTypes()
        {
            return new List<string>();
        }

        public virtual SortedList<string, string> GetTemplateNames(string type)
        {
            return new SortedList<string, string>();
        }

        public virtual string GetTemplateModel(string templateName)
        {
            return "";
        }
    }
}
