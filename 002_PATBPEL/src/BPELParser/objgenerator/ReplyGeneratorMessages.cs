/*
 * Supplies the compilation error messages for a reply activity: one for when no reply message is
 * given, and one for a fault that its operation does not declare. Each method passes fixed text to
 * the inherited formatCompilationMessage, using {0} and {1} placeholders where the fault and
 * operation names are filled in.
 */
using System;
using PAT.BPEL.BPELParser.api;
using PAT.BPEL.BPELParser.bom;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.BPELParser.objgenerator;
using PAT.BPEL.BPELParser.utility;
using PAT.BPEL.LTS.@base;
using PAT.BPEL.LTS.activity;
using PAT.BPEL.LTS.expression;
using PAT.BPEL.Utility;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.BPEL.LTS.other;
using PAT.BPEL.PPL;

namespace PAT.BPEL.BPELParser.objgenerator
{
    public class ReplyGeneratorMessages : CompilationMessageBundle
    {
        public CompilationMessage errOutputVariableMustBeSpecified()
        {
            return formatCompilationMessage("The <reply> must specify a reply message.");
        }

        public CompilationMessage errUndeclaredFault(String faultName, String operationName)
        {
            return formatCompilationMessage("The <reply> activity has an undeclared fault\"{0}\" for operation \"{1}\".",
                    faultName, operationName);
        }

    }
}
