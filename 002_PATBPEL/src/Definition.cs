using System;
using System.Collections.Generic;
using PAT.Common.Classes.Ultility;
using PAT.Common.Classes.Expressions.ExpressionClass;
using PAT.Common;
using Antlr.Runtime;
using PAT.Common.Classes.DataStructure;
using PAT.Common.Classes.LTS;
using PAT.BPEL.BPELParser.formatter;
using PAT.BPEL.LTS.@base;

namespace PAT.BPEL
{
    /// <summary>
    /// One named process definition with its parameters, sub-definitions and alphabet data.
    /// </summary>
    public sealed class Definition
    {
        public String Name;

        public ParsingException DefinitionToken;

        public BProcess Process;

        public String[] LocalVariables;

        public String[] Parameters;

        public StringDictionary<int> ParameterLowerBound;

        /// <summary>
        /// Holds upper bounds, despite the name; starts empty, like the lower-bound map.
        /// </summary>
        public StringDictionary<int> ParameterUpperLowerBound;

		/** The position of the definition in the source code **/
		public IToken Token;

        /** For sub-process defined by "Name1 = { ... }" **/
        public List<Definition> SubDefinitions;

        /** For sub-process defined by "Name1 = { ... }" **/
		public List<String> SubDefinitionNames;

		/** For all global variables used in the definition **/
		public List<String> GlobalVars;

		/** For all channels used in the definition **/
		public List<String> Channels;

		public bool MustAbstract = false;


        /** For alphabet optimisation **/
		/** Contains EventDefinition of ControlEvent, AtomicEvent, and ParameterisedEvent **/
		public EventCollection AlphabetEvents;

		/** Contains an approximation of ControlEvent, AtomicEvent, and ChannelEvent **/
		public HashSet<String> Alphabets;

		/** Set to false if there is an anonymous event or infinite recursion **/
		public bool AlphabetsCalculable;
		
		/** set to false if it is used in parallel composition **/
		public bool UsedInParallel;

        /// <summary>
        /// The same array serves as both the local variables and the parameters, so a change made
        /// through one field shows in the other.
        /// </summary>
        public Definition(String name, String[] vars, BProcess sampleBPELProcess)
        {
            Name = name;
			Process = sampleBPELProcess;
			LocalVariables = vars;

			SubDefinitions = new List<Definition>();
			SubDefinitionNames = new List<String>();
			Channels = new List<String>();
			GlobalVars = new List<String>();

			AlphabetsCalculable = true;
			Alphabets = new HashSet<String>();

            Parameters = vars;
            ParameterLowerBound = new StringDictionary<int>(8);
            ParameterUpperLowerBound = new StringDictionary<int>(8);
        }

        /// <summary>
        /// Without parameters the form is "Name=" and the XML body; with parameters it is "Name(a,
        /// b)=" and the body, always ending in ";".
        /// </summary>
        public String GetFullDefinition()
        {
            if (Parameters.Length == 0)
                return Name + "=\r\n" + Process.ToString(new XMLFormatterInfo(true)) + ";";
            else
                return Name + "(" + Ultility.PPStringList(Parameters) + ")=\r\n" + Process.ToString(new XMLFormatterInfo(true)) + ";";
        }

        /// <summary>
        /// Returns this same instance unchanged; the constant mapping is not read.
        /// </summary>
        public Definition ClearConstant(Dictionary<string, Expression> constMapping)
        {
            return this;
        }
    }

}
