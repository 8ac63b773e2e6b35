/*
 * Defines the abstract base of a parsed model. The constructor only stores the raw text and path.
 * The three dictionaries start empty for a subclass to fill. The abstract members answer the
 * queries the host needs for simulation and its name lists. SharedDataObjectBase offers an
 * overridable lock step that does nothing by default.
 */
using System.Collections.Generic;
using PAT.Common.Classes.Expressions.ExpressionClass;

namespace PAT.Common.Classes.ModuleInterface
{
    /// <summary>
    /// A parsed model: its constants, its #define conditions and its assertions keyed by their text.
    /// </summary>
    public abstract class SpecificationBase
    {
        public static bool IsParsing;

        public string InputModel;
        public string FilePath;

        /// <summary>
        /// Constant expressions keyed by name.
        /// </summary>
        public Dictionary<string, Expression> GlobalConstantDatabase = new Dictionary<string, Expression>();
        public Dictionary<string, Expression> DeclarationDatabase = new Dictionary<string, Expression>();
        /// <summary>
        /// Keyed by the assertion text, so two assertions with the same text cannot both be held.
        /// </summary>
        public Dictionary<string, AssertionBase> AssertionDatabase = new Dictionary<string, AssertionBase>();

        protected SpecificationBase(string spec, string filePath)
        {
            InputModel = spec;
            FilePath = filePath;
        }

        /// <summary>
        /// Gives the first configuration from which the named process is run.
        /// </summary>
        public abstract ConfigurationBase SimulationInitialization(string startingProcess);
        public abstract string GetSpecification();
        public abstract List<string> GetProcessNames();
        public abstract List<string> GetAllProcessNames();
        public abstract List<string> GetGlobalVarNames();
        public abstract List<string> GetChannelNames();
        public abstract string[] GetParameterNames(string process);
        public abstract void LockSpecificationData();
    }

    /// <summary>Data a specification shares with the running checks.</summary>
    public abstract class SharedDataObjectBase
    {
        /// <summary>
        /// Does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void LockSpecificationData()
        {
        }
    }
}
