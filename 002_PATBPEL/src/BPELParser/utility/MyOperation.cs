/*
 * Wraps a WSDL operation from System.Web.Services.Description. It resolves the operation's input
 * and output messages once, at construction, and classifies the operation as one-way or two-way.
 * Callers then read the messages, their qualified names, the style, the name, and faults by name.
 */
using System;
using System.Linq;
using System.Web.Services.Description;
using System.Xml.Linq;
using PAT.BPEL.Utility;

namespace PAT.BPEL.BPELParser.utility
{
    /// <summary>
    /// 包含操作类型的基本信息
    /// 是将基于wsdl得到的operation标准化, 多个绑定形式的operation标准化成指定类型的operation, 增加操作类型的识别, 只是WSDL 结构化的封装
    /// </summary>
    public class MyOperation
    {
        public enum OperationType { ONE_WAY, TWO_WAY }; //wsdl有两种操作类型, 1-way, request- response

        OperationType _operationType = OperationType.ONE_WAY;

        Operation _operation = null;
        Message _inputMsg = null;
        Message _outputMsg = null;

        ServiceDescription _wsdl;

        //根据识别的operation对象构造含行为信息的Operation
        public MyOperation(Operation opt)
        {
            _operation = opt;
            _wsdl = opt.PortType.ServiceDescription;
            bool inMsg = false;
            bool outMsg = false;
            // Messages are looked up by local name in the operation's own ServiceDescription. If
            // there are several inputs or outputs, the last one seen wins; fault messages are only
            // printed.
            foreach (OperationMessage om in _operation.Messages)
            {
                if (om is OperationInput)
                {
                    Console.WriteLine("\t\tInput Message: {0}", om.Message);
                    _inputMsg = _wsdl.Messages[om.Message.Name];
                    inMsg = true;
                }
                else if (om is OperationOutput)
                {
                    Console.WriteLine("\t\tOutput Message: {0}", om.Message);
                    _outputMsg = _wsdl.Messages[om.Message.Name];
                    outMsg = true;
                }
                else
                    Console.WriteLine("\t\tFault Message: {0}", om.Message);
            }
            // TWO_WAY needs both an input and an output; an operation with only an output stays
            // ONE_WAY.
            if (inMsg == true && outMsg == true)
                this._operationType = OperationType.TWO_WAY;
        }

        public override string ToString()
        {
            return _operation.Name;
        }

        public Message getInputMessage()
        {
            return _inputMsg;
        }


        public Message getOutputMessage()
        {
            return _outputMsg;
        }


        /// <summary>
        /// Requires an input message: with none, _inputMsg is null and the call throws. The name is
        /// qualified through BPELUtility.QNameToXName using the message's namespaces.
        /// </summary>
        public XName getInputMessageQName()
        {
            return BPELUtility.QNameToXName(_inputMsg.Name, _inputMsg.ServiceDescription, _inputMsg.Namespaces.ToArray());
        }

        public XName getOutputMessageQName()
        {
            return BPELUtility.QNameToXName(_outputMsg.Name, _outputMsg.ServiceDescription, _outputMsg.Namespaces.ToArray());
        }

        public OperationType getStyle()
        {
            return _operationType;
        }


        public string getName()
        {
            return _operation.Name;
        }

        /// <summary>
        /// Returns a new wrapper over the same Operation, so the constructor's lookup and console
        /// output run again.
        /// </summary>
        public MyOperation getOperation()
        {
            return new MyOperation(_operation);
        }


        /// <summary>
        /// Faults are found by local name only; the namespace of s is ignored.
        /// </summary>
        public OperationFault getFault(XName s)
        {
            return _operation.Faults[s.LocalName];
        }
    }
}
