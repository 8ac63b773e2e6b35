/*
 * Models a BPEL while activity: its condition, body, optional loop bound and optional response
 * time. ToLTSFormat builds the LTS While once and caches it in LTSProcess. It converts the
 * condition and body through info and registers a response-time parameter named from a counter
 * kept in info. ToXML writes the while element in a fixed order: extension attributes, standard
 * attributes, standard elements, the condition and then the body.
 */
namespace PAT.BPEL.BPELObject.activity
{
    using System;
    using System.Xml.Linq;
    using PAT.BPEL.BPELObject.@base;
    using PAT.BPEL.LTS.expression;
    using PAT.BPEL.BPELParser.formatter;
    using PAT.BPEL.BPELObject.expression;
    using PAT.BPEL.LTS.@base;
    using PAT.BPEL.BPELParser.objgenerator;
    using PAT.BPEL.BPELParser.api;
    using PAT.BPEL.Utility;
    using PAT.BPEL.BPELParser.wsdl;
    using PAT.BPEL.Environment.@base;
    using PAT.BPEL.Synthesis;

    public class OWhile : OActivity
    {
        /// <summary>
        /// The value -1 means unset, in which case ToXML leaves out the responseTimeInMSec
        /// attribute.
        /// </summary>
        public int responseTimeinMs;
        /// <summary>
        /// The value -1 means unset, in which case ToXML leaves out the maxNumOfLoop attribute.
        /// </summary>
        public int maxNumOfLoop;

        public OExpression whileCondition;
        public OActivity activity;

        public OWhile(OProcess owner, OActivity parent)
            : base(owner, parent)
        {
        }

        public override PAT.BPEL.LTS.@base.BProcess ToLTSFormat(BPELParser.formatter.LTSFormatterInfo info)
        {
            if (LTSProcess == null)
            {
                // The post-increment gives each while converted with this info its own parameter
                // name. Because the result is cached in LTSProcess, each OWhile advances the
                // counter at most once.
                string pName = BPELUtility.GetWhileParamsName(info.whileCounter++);
                ResponseTimeParameter rtBase = new ResponseTimeParameter(ResponseTimeParameter.OperationType.While, pName);
                
                // The condition and the body are both converted through info.ToLTSProcess before
                // the While is built, so their own cached LTS forms are reused. The new Activity
                // wraps this object together with info.
                LTSProcess = new LTS.activity.While(
                    (LTS.expression.Expression)info.ToLTSProcess(whileCondition, info),
                    (LTS.@base.Activity)info.ToLTSProcess(activity, info),
                    rtBase,
                    new LTS.@base.Activity(this, info),
                    maxNumOfLoop, responseTimeinMs, 0);

                // This is reached only on the first conversion, so repeated ToLTSFormat calls do
                // not add duplicate parameters to info.
                info.ResponseTimeParameters.Add(rtBase);
            }
            return LTSProcess;
        }

        public override XElement ToXML(BPELParser.formatter.XMLFormatterInfo info)
        {
            XMLFormatter formatter = new XMLFormatter("while", info.processNamespace);
            formatter.AddAttribute(GetStandardAttribute(info));

            XName name;

            // Both extension attributes go into the BPEL extension namespace and are only written
            // when the field is not -1.
            if (this.maxNumOfLoop != -1)
            {
                //<while ... pat:maxNumOfLoop ...>
                name = XName.Get("maxNumOfLoop", BPELConstant.BPELExtensionNamespace);
                formatter.AddAttribute(name, maxNumOfLoop.ToString());
            }

            if (this.responseTimeinMs != -1)
            {
                //<while ... pat:responseTimeInMSec ...>
                name = XName.Get("responseTimeInMSec", BPELConstant.BPELExtensionNamespace);
                formatter.AddAttribute(name, responseTimeinMs.ToString());
            }

            formatter.AddContent(GetStandardElements(info));

            // add condition for while
            XElement ELEcondition = new XElement(XName.Get("condition", info.processNamespace));
            // A null or empty XPath text stops the output with a CompilationException rather than
            // writing an empty condition element.
            string expression = OExpression.GetExpressionXPath(whileCondition);
            if (!string.IsNullOrEmpty(expression))
            {
                ELEcondition.Add(expression);
            }
            else
            {
                CommonCompilationMessages message = new CommonCompilationMessages();
                throw new CompilationException(message.errExpressionCannotIdentify());
            }
            formatter.AddContent(ELEcondition);

            // The body element is written after the condition, and this line needs a non-null
            // activity.
            formatter.AddContent(activity.ToXML(info));

            return formatter.ToXML();
        }
    }
}
