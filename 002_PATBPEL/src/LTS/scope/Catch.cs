namespace PAT.BPEL.LTS.scope
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PAT.BPEL.LTS.expression;
    using PAT.BPEL.BPELParser.formatter;
    using System.Xml.Linq;
    using PAT.BPEL.Utility;
    using static PAT.BPEL.Assertions.DataStore;

    /// <summary>
    /// The LTS form of a catch or catchAll handler. It holds the fault name, the fault variable,
    /// the handler activity, a default flag and the handler's own variables. The constructor builds
    /// a composite ProcessID from all of these and passes it through
    /// DataManager.InitializeProcessID. ToXML writes a catch element with attributes, or a catchAll
    /// element when both the fault name and the fault variable are null, followed by the handler
    /// body.
    /// </summary>
    public class Catch: PAT.BPEL.LTS.activity.Scope
    {
        /// <summary>
        /// "fault name"
        /// </summary>
        public XName faultName;
        /// <summary>
        /// When non-null, ToXML writes its name, plus a faultElement or faultMessageType attribute
        /// depending on its type.
        /// </summary>
        public activity.Scope.Variable faultVariable;
        public LTS.@base.Activity activity;
        /// <summary>
        /// Part of the ProcessID key, but ToXML does not use it.
        /// </summary>
        public bool isDefault;
        
        /// <summary>
        /// The constructor replaces this initial empty dictionary with the variables argument.
        /// </summary>
        public BPELParser.utility.MyDictionary<string, activity.Scope.Variable> variables = new BPELParser.utility.MyDictionary<string, activity.Scope.Variable>();

        public Catch(XName faultName, activity.Scope.Variable faultVariable, bool isDefault, @base.Activity activity, BPELParser.utility.MyDictionary<string, activity.Scope.Variable> variables, LTS.@base.Activity ac)
            : base(ac)
        {
            this.faultName = faultName;
            this.faultVariable = faultVariable;
            this.isDefault = isDefault;
            this.activity = activity;
            this.variables = variables;

            // The key is a fixed prefix followed by the IDs of the fault name, fault variable,
            // activity and default flag. After those come each variable's name and ID, then the
            // ProcessID set by the base constructor. A "$" ends each part so that adjacent parts
            // cannot run together.
            StringBuilder sb = new StringBuilder(50);
            sb.Append("`46");
            sb.Append(BPELUtility.GetProcessID(faultName));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(faultVariable));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(activity));
            sb.Append("$");
            sb.Append(BPELUtility.GetProcessID(isDefault));
            sb.Append("$");
            foreach (KeyValuePair<string, activity.Scope.Variable> pair in variables)
            {
                sb.Append(pair.Key);
                sb.Append("$");
                sb.Append(BPELUtility.GetProcessID(pair.Value));
                sb.Append("$");
            }
            sb.Append("$");
            // At this point this.ProcessID still holds the value set by base(ac), which becomes
            // the last part of the key.
            sb.Append(this.ProcessID);
            this.ProcessID = DataManager.InitializeProcessID(sb.ToString());
        }

        #region LTS.@base.BProcess implementation
       

        public override XElement ToXML(BPELParser.formatter.XMLFormatterInfo info)
        {
            XMLFormatter formatter = null;

            /* Example
            <catch faultName="Threshold_Exceeded">
            <catch faultName="UsedExtensionCountError">
            <catch faultName="SelectionError">
            <catch faultName="multirefsProcess:AddressCheckException" faultVariable="Reason">
            <catch faultName="getOrderInfoSuport:FourDigitException" faultVariable="StdRandomExceptionMessage">
            <catchAll></catchAll>
            <catch faultName="multirefsProcess:MyOwnException">
            <catch faultName="MyOwnException">
                */

            if (faultName != null || faultVariable != null)
            {
                formatter = new XMLFormatter("catch", info.processNamespace);

                if (faultName != null)
                    formatter.AddAttribute("faultName", info.getShortName(faultName, formatter));
                if (faultVariable != null)
                {
                    // The variable's type picks the extra attribute: ElementVarType adds
                    // faultElement, MessageVarType adds faultMessageType, and any other type adds
                    // nothing.
                    formatter.AddAttribute("faultVariable", faultVariable.name);

                    var temp = faultVariable.type;
                    if (temp is ElementVarType)
                    {
                        ElementVarType model = (ElementVarType)temp;
                        formatter.AddAttribute("faultElement", info.getShortName(model.elementType, formatter));
                    }
                    else if (temp is MessageVarType)
                    {
                        MessageVarType model = (MessageVarType)temp;
                        formatter.AddAttribute("faultMessageType", info.getShortName(model.messageType, formatter));
                    }
                }
            }
            else
            {
                // if both null, it must be a catchAll
                formatter = new XMLFormatter("catchAll", info.processNamespace);
            }

            // Both catch and catchAll get the body element after their attributes, and activity
            // must be non-null here.
            formatter.AddContent(activity.ToXML(info));

            return formatter.ToXML();
        }

        #endregion
    }
}
