#define DEBUG

using System;
using System.Collections.Generic;
using System.Linq;
using PAT.BPEL.LTS;
using System.Diagnostics;
using PAT.BPEL.LTS.expression;
using System.Text.RegularExpressions;

namespace PAT.BPEL.PPL
{
    public class Constraint
    {
        const int FIRST_CLOCK = 1;

        private static Polyhedron NonNegativeParametersConstraint = null;

        /* Inverse list */
        public List<byte> ClockList;

        public Polyhedron thePolyhedron;

        public static string[] ParameterNames;
        private static Dictionary<string, byte> ParameterIds;


        public static byte NbParameters = 0;

        public static string STRING_CLOCK_NAME = "x";
        public static string STRING_VAR_NAME_TMP = "##";
        public static string STRING_SEP_SET = ",";
        public static string STRING_VAR_NAME = "v";

        public static string STRING_SEP_AND = "&";


        private static byte GetParameterId(string ParameterName)
        {
            byte ParameterId;
            // A name that is not registered leaves ParameterId at 0, so it silently refers to the
            // first parameter. ParameterIds must be set by an init method first, otherwise this
            // call throws.
            ParameterIds.TryGetValue(ParameterName, out ParameterId);

            return ParameterId;
        }


        private static byte ClockIdForConstraint(byte ClockID)
        {
            // Parameters take polyhedron variables 0..NbParameters-1 and clocks follow them. With
            // NbParameters = 2, clock 1 maps to variable 2 and clock 3 to variable 4. Clock 0 maps
            // to NbParameters - 1, the last parameter. The byte cast wraps once the sum passes
            // 255.
            return (byte)(ClockID + NbParameters - FIRST_CLOCK);
        }

        public static bool EQUIVALENCE_REDUCTION = true;



        /**
         * Constructs a new Constraint with true as constraint.
         * 
         * Unlike newConstraint(), which simply calls this constructor, constraintWithNonNegativeParameters() 
         * return a constraint where all parameters must be nonnegative.
         */
        private Constraint()
        {
            ClockList = new List<byte>();
            thePolyhedron = new Polyhedron();
        }


        /// <summary>
        /// Adding to the constraint an inequality with a set of parameters 
        /// </summary>
        /// <param name="op">Inequality operation</param>
        /// <param name="sparameters">Set of parameter names</param>
        /// <param name="coeff">Corresponding coefficients to the parameter names</param>
        /// <param name="constant"></param>
        public void AddAdditionInequality(TimerOperationType op, string[] sparameters, int[] coeff, int constant)
        {
            byte[] parameters = new byte[sparameters.Length];

            for (int i = 0; i < sparameters.Length; i++)
            {
                parameters[i] = GetParameterId(sparameters[i]);
            }

            switch (op)
            {
                case TimerOperationType.Equals:
                    // Equality and the greater-than forms pass the constant negated. Only the
                    // less-than forms pass it unchanged.
                    thePolyhedron.AddEquality(parameters, coeff, -1 * constant);
                    break;
                case TimerOperationType.GreaterThanOrEqualTo:
                    thePolyhedron.AddLargeInequality(parameters, coeff, -1 * constant);
                    break;
                case TimerOperationType.LessThanOrEqualTo:
                    // A <= or < inequality is turned into the >= or > form by negating every
                    // coefficient and passing the constant with the opposite sign from the other
                    // cases. This writes into the caller's coeff array.
                    for (int i = 0; i < coeff.Length; i++)
                    {
                        coeff[i] *= -1;
                    }
                    thePolyhedron.AddLargeInequality(parameters, coeff, constant);
                    break;
                case TimerOperationType.GreaterThan:
                    thePolyhedron.AddStrictInequality(parameters, coeff, -1 * constant);
                    break;
                case TimerOperationType.LessThan:
                    for (int i = 0; i < coeff.Length; i++)
                    {
                        coeff[i] *= -1;
                    }
                    thePolyhedron.AddStrictInequality(parameters, coeff, constant);
                    break;
            }
        }

        public static void InitParameters(HashSet<string> responseTimeParams, Specification spec)
        {
            _InitParameters(responseTimeParams);
        }

        /// <summary>
        /// This replaces the static parameter table shared by every Constraint. Constraints built
        /// under an earlier table keep variable numbers that may no longer match these names.
        /// </summary>
        private static void _InitParameters(HashSet<string> responseTimeParams)
        {
            // The parameter count is cast to byte, so more than 255 parameters wrap. Parameter ids
            // follow the enumeration order of the set.
            NbParameters = (byte)responseTimeParams.Count();
            ParameterNames = new String[NbParameters];
            ParameterIds = new Dictionary<string, byte>(NbParameters);
            Polyhedron tempConstraint = new Polyhedron();
            byte i = 0;
            string name;

            foreach (string para in responseTimeParams)
            {
                name = para;

                ParameterNames[i] = name;
                ParameterIds.Add(name, i);
                // Each parameter gets a >= 0 bound here. This is the polyhedron that
                // constraintWithNonNegativeParameters copies.
                tempConstraint.AddGeqConst(i, 0);
                ++i;
            }
            NonNegativeParametersConstraint = tempConstraint;
        }

        public static Constraint NewConstraints()
        {
            return new Constraint() { thePolyhedron = new Polyhedron() };
        }

        /**
         * Constructs a new Constraint with a set of nonnegative parameters.
         */
        public static Constraint constraintWithNonNegativeParameters()
        {
            // This throws until InitParameters or InitParametersTest has set
            // NonNegativeParametersConstraint. It is cloned so that later additions do not change
            // the shared template.
            return new Constraint() { thePolyhedron = NonNegativeParametersConstraint.Clone() };
        }


        /**
        * Constructs a new Constraint which is a (large) inequality on clockID:
        * clockID <= constant  
        * 
        * @param constant   a certain value 
        * @param clockID    the clockID 
        * @return           a constraint according to the inequality 
        */
        public static Constraint inequality(byte clockID, int constant)
        {
            Constraint constraint = new Constraint();
            constraint.thePolyhedron.AddLeqConst(ClockIdForConstraint(clockID), constant);
            return constraint;
        }

        /**
         * Constructs a new Constraint which is a strict inequality on clockID:
         * clockID < constant  
         * 
         * @param constant   a certain value 
         * @param clockID    the clockID 
         * @return           a constraint according to the inequality 
         */
        public static Constraint strictInequality(byte clockID, int constant)
        {
            Constraint constraint = new Constraint();
            constraint.thePolyhedron.AddLConst(ClockIdForConstraint(clockID), constant);
            return constraint;
        }

        /**
         * Constructs a new Constraint which is a large inequality on clockID with a parameter:
         * clockID <= parameter
         * 
         * @param parameter    a parameter 
         * @param clockID      the clockID 
         * @return             a constraint according to the inequality 
         */
        public static Constraint parInequality(byte clockID, string parameter)
        {
            Constraint constraint = new Constraint();
            byte parameterID = GetParameterId(parameter);
            constraint.thePolyhedron.AddLeqVar(ClockIdForConstraint(clockID), parameterID);
            return constraint;
        }

        /**
        * Constructs a new Constraint which is a strict inequality on clockID with a parameter:
        * clockID < parameter
        * 
        * @param parameter    a parameter 
        * @param clockID      the clockID 
        * @return             the constraint according to the inequality 
        */
        public static Constraint parStrictInequality(byte clockID, string parameter)
        {
            Constraint constraint = new Constraint();
            byte parameterID = GetParameterId(parameter);
            constraint.thePolyhedron.AddLVar(ClockIdForConstraint(clockID), parameterID);
            return constraint;
        }

        /**
        * Constructs a new Constraint which is a large inequality on a parameter:
        * parameter <= constant
        * 
        * @param parameter    a parameter 
        * @param constant     a certain value 
        * @return           a constraint according to the inequality 
        */
        public static Constraint parInequality(string parameter, int constant)
        {
            Constraint constraint = new Constraint();
            byte parameterID = GetParameterId(parameter);
            constraint.thePolyhedron.AddLeqConst(parameterID, constant);
            return constraint;
        }




        public int GetNbClocks()
        {
            return ClockList.Count();
        }

        public bool HasClocks()
        {
            return ClockList.Count() != 0;
        }

        /**
         * Indicates wether the given clock is used in this constraint .
         * 
         * @param clockID
         *            a clock ID.
         * @return true iff the clock is used in this constraint.
         */
        public bool ContainsClock(byte clockID)
        {
            return ClockList.Contains(clockID);
        }


        /**
         * Gets a clock ID that is not yet used in this constraint.
         * 
         * @return a clock ID not yet used in this constraint.
         */
        public byte GetNewClockID()
        {
            // This returns the smallest ID from FIRST_CLOCK upward that is not in ClockList. For
            // example, clocks {1,3} yield 2.
            if (ClockList.Count() == 0) //CB: ==> first time the function GetNewClockID is used
            {
                return FIRST_CLOCK;
            }
            else
            {
                byte i = FIRST_CLOCK;
                while (true)
                {
                    if (ClockList.Contains(i))
                    {
                        ++i;
                    }
                    else
                    {
                        return i;
                    }
                }
            }
        }


        /**
         * Checks if the constraint is satisfiable. 
         * 
         * @return True, iff this Constraint is satisfiable.
         */


        public bool IsSatisfiable()
        {
            return thePolyhedron.IsSatisfiable();
        }


        /// <summary>
        /// A non-empty result is the live ClockList itself, so changes by the caller alter this
        /// constraint.
        /// </summary>
        public List<byte> GetNewClocks()
        {
            if (ClockList.Count() == 0)
            {
                return new List<byte>();
            }
            else
                return ClockList;
        }

        /// <summary>
        /// There are no clock variables when the polyhedron is trivially true or false, or when its
        /// greatest variable index is below the first clock variable.
        /// </summary>
        private bool HasNoClocks()
        {
            return thePolyhedron.IsTrue() || thePolyhedron.IsFalse() || thePolyhedron.GreatestVariable() < NbParameters;
        }

        /**
          * Evaluates the given parameter in a given valuation to return its corresponding value.
          * 
          * @param parameter          a parameter.
          * @param ParameterValuation a selection of parameters to evaluate.
          * @return                   the corresponding value of the parameter in the given valuation.
          */
        static int EvaluateParameter(string parameter,
                                         Dictionary<string, int> ParameterValuation)
        {
            int value = 0;
            ParameterValuation.TryGetValue(parameter, out value);
            return value;
        }





        /// <summary>
        /// The polyhedron of negated_inequality is replaced with the one filled by
        /// Polyhedron.Incompatible, whatever the return value.
        /// </summary>
        public bool Incompatible(bool random_selection, int[] pi0, Constraint negated_inequality)
        {
            Polyhedron result = new Polyhedron();
            bool b_result = thePolyhedron.Incompatible(random_selection, pi0, result);
            negated_inequality.thePolyhedron = result;
            return b_result;
        }

        private static int[] IntArrayOfByteList(List<Byte> l)
        {
            int[] result = new int[l.Count];
            int i = 0;
            foreach (byte a in l)
            {
                result[i] = ClockIdForConstraint(a);
                ++i;
            }
            return result;
        }



        /**
        * Replaces all identifiers of parameters who are given in the list with 0.
        * (All other identifies won't change) 
        * 
        * @param parameters A list with parameters 
        * @return           A new modified constraint
        */
        public Constraint HideParameters(List<string> Parameters)
        {
            List<int> ids = new List<int>();
            Constraint result = Clone();

            foreach (string p in Parameters)
            {
                ids.Add(GetParameterId(p));
            }
            result.thePolyhedron.Hide(ids.ToArray());
            return result;
        }






        /**
         * Returns a clone of this Constraint but only keep the given clocks 
         * while projecting all the other clocks onto P (the set of parameters). 
         * 
         * @param ClocksToKeep 
         * @return
         */

        public Constraint KeepClocks(List<Byte> ClocksToKeep)
        {
            // An unsatisfiable constraint is returned as a clone with its clock list unchanged,
            // not with ClocksToKeep.
            if (!thePolyhedron.IsSatisfiable())
            {
                return Clone();
            }
            // Clocks in ClocksToKeep that are not in ClockList are not added to the polyhedron.
            // They only appear in the new clock list.
            List<byte> clocksToProject = ListDiff(ClockList, ClocksToKeep);

            if (HasNoClocks())
            {
                Constraint result = Clone();
                // If no clock variables are present, nothing needs projecting. Only the clock list
                // is replaced.
                result.ClockList = new List<byte>(ClocksToKeep);
                return result;
            }

            Constraint result1 = new Constraint();
            result1.thePolyhedron = thePolyhedron.Clone();

            int[] listOfIntIds = IntArrayOfByteList(clocksToProject);
            result1.thePolyhedron.Hide(listOfIntIds);
            result1.ClockList = new List<byte>(ClocksToKeep);
            return result1;
        }


        /**
         * Returns a clone of this Constraint which hides all clocks.
         * 
         * @return
         */

        public Constraint HideAllClocks()
        {
            // The early return keeps the current ClockList. Only the path below empties it.
            if (HasNoClocks())
            {
                return Clone();
            }
            Constraint result = Clone();
            result.thePolyhedron.Hide(IntArrayOfByteList(ClockList));
            result.ClockList = new List<byte>();
            return result;
        }


        public void Delay()
        {
            // Time elapsing is applied only to clocks in ClockList. Parameters are left unchanged.
            if (HasNoClocks()) return;
            thePolyhedron.TimeElapsing(IntArrayOfByteList(ClockList));
        }








        /**
         * Ensure that all clocks of a list are nonnegative by adding new inequalities onto this Constraint. 
         * This method can be used for initialization. Recall that clocks are all initialized to be 0.
         * @param ClockList
         */
        public void EnsureClocksNonnegative(List<Byte> ClockList)
        {
            // The ClockList argument hides the field of the same name. Clocks are not registered
            // in the field here.
            foreach (byte c in ClockList)
            {
                thePolyhedron.AddGeqConst(ClockIdForConstraint(c), 0);
            }
        }



        private static bool ListIncluded(List<Byte> l1, List<Byte> l2)
        {
            foreach (byte b in l1)
            {
                if (!l2.Contains(b))
                {
                    return false;
                }
            }
            return true;
        }

        private static List<Byte> ListDiff(List<Byte> l1, List<Byte> l2)
        {
            List<Byte> result = new List<Byte>();
            foreach (byte b in l1)
            {
                if (!l2.Contains(b))
                {
                    result.Add(b);
                }
            }
            return result;
        }



        /// <summary>
        /// Both constraints must hold the same set of clocks. Order and duplicates are ignored by
        /// the inclusion checks. On a mismatch this throws before the polyhedron is changed.
        /// </summary>
        public void Conjunction(Constraint otherConstraint)
        {
            if (!(ListIncluded(ClockList, otherConstraint.ClockList) && ListIncluded(otherConstraint.ClockList, ClockList)))
            {
                throw new System.InvalidOperationException(
                        "Constraints " + ToString() + " and " + otherConstraint.ToString()
                                + " have different clock lists: {" + ClocksToString() + "} and {"
                                + otherConstraint.ClocksToString() + "}.");
            }

            thePolyhedron.Intersection(otherConstraint.thePolyhedron);
        }


        /// <summary>
        /// A new clock starts at exactly 0. A repeated ID throws and leaves both the list and the
        /// polyhedron unchanged.
        /// </summary>
        public void AddClock(byte clockID)
        {
            if (ClockList.Contains(clockID))
            {
                throw new System.InvalidOperationException("Attempt to add clock " + clockID
                        + " to the list of clocks '" + ClocksToString() + "'.");
            }


            ClockList.Add(clockID);
            thePolyhedron.AddEqConst(ClockIdForConstraint(clockID), 0);
        }



        /* Deprecated function: replaced by function below with a constant */
        public void AddInequality(byte clockID, TimerOperationType op, DurationExpression forExpression)
        {
            AddInequality(clockID, op, forExpression.GetDelay());
        }



        public void AddInequality(string parameter, TimerOperationType op, int constant)
        {
            byte ParameterId = GetParameterId(parameter);
            switch (op)
            {
                case TimerOperationType.Equals:
                    thePolyhedron.AddEqConst(ParameterId, constant);
                    break;
                case TimerOperationType.GreaterThanOrEqualTo:
                    thePolyhedron.AddGeqConst(ParameterId, constant);
                    break;
                case TimerOperationType.LessThanOrEqualTo:
                    thePolyhedron.AddLeqConst(ParameterId, constant);
                    break;
                case TimerOperationType.GreaterThan:
                    thePolyhedron.AddGConst(ParameterId, constant);
                    break;
                case TimerOperationType.LessThan:
                    thePolyhedron.AddLConst(ParameterId, constant);
                    break;
            }
        }



        /// <summary>
        /// Function used in processing instantiation
        /// </summary>
        /// <param name="clockID"></param>
        /// <param name="op"></param>
        /// <param name="constant"></param>
        public void AddInequality(byte clockID, TimerOperationType op, int constant)
        {
            byte clockForConstraint = ClockIdForConstraint(clockID);
            switch (op)
            {
                case TimerOperationType.Equals:
                    thePolyhedron.AddEqConst(clockForConstraint, constant);
                    break;
                case TimerOperationType.GreaterThanOrEqualTo:
                    thePolyhedron.AddGeqConst(clockForConstraint, constant);
                    break;
                case TimerOperationType.LessThanOrEqualTo:
                    thePolyhedron.AddLeqConst(clockForConstraint, constant);
                    break;
                case TimerOperationType.GreaterThan:
                    thePolyhedron.AddGConst(clockForConstraint, constant);
                    break;
                case TimerOperationType.LessThan:
                    thePolyhedron.AddLConst(clockForConstraint, constant);
                    break;
            }
        }



        /// <summary>
        /// Function used in processing instantiation
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="op"></param>
        /// <param name="constant"></param>
        public void AddParConstInequalityGeneral(byte ID, TimerOperationType op, int constant)
        {
            switch (op)
            {
                case TimerOperationType.Equals:
                    thePolyhedron.AddEqConst(ID, constant);
                    break;
                case TimerOperationType.GreaterThanOrEqualTo:
                    thePolyhedron.AddGeqConst(ID, constant);
                    break;
                case TimerOperationType.LessThanOrEqualTo:
                    thePolyhedron.AddLeqConst(ID, constant);
                    break;
                case TimerOperationType.GreaterThan:
                    thePolyhedron.AddGConst(ID, constant);
                    break;
                case TimerOperationType.LessThan:
                    thePolyhedron.AddLConst(ID, constant);
                    break;
            }
        }

        /// <summary>
        /// Function used in processing instantiation
        /// </summary>
        /// <param name="param"></param>
        /// <param name="op"></param>
        /// <param name="constant"></param>
        public void AddParConstInequality(string param, TimerOperationType op, int constant)
        {
            AddParConstInequalityGeneral(GetParameterId(param), op, constant);
        }

        /// <summary>
        /// Function used in processing instantiation
        /// </summary>
        /// <param name="clock"></param>
        /// <param name="op"></param>
        /// <param name="constant"></param>
        public void AddParConstInequality(byte clock, TimerOperationType op, int constant)
        {
            AddParConstInequalityGeneral(ClockIdForConstraint(clock), op, constant);
        }

        /// <summary>
        /// Function used in processing instantiation
        /// </summary>
        /// <param name="ID1"></param>
        /// <param name="op"></param>
        /// <param name="ID2"></param>
        public void AddParGeneralInequality(byte ID1, TimerOperationType op, byte ID2)
        {
            switch (op)
            {
                case TimerOperationType.Equals:
                    thePolyhedron.AddEqVar(ID1, ID2);
                    break;
                case TimerOperationType.GreaterThanOrEqualTo:
                    thePolyhedron.AddGeqVar(ID1, ID2);
                    break;
                case TimerOperationType.LessThanOrEqualTo:
                    thePolyhedron.AddLeqVar(ID1, ID2);
                    break;
                case TimerOperationType.GreaterThan:
                    thePolyhedron.AddGVar(ID1, ID2);
                    break;
                case TimerOperationType.LessThan:
                    thePolyhedron.AddLVar(ID1, ID2);
                    break;
            }
        }

        /// <summary>
        /// Function used in processing instantiation
        /// </summary>
        /// <param name="parameter1"></param>
        /// <param name="op"></param>
        /// <param name="parameter2"></param>
        public void AddParInequality(string parameter1, TimerOperationType op, string parameter2)
        {
            AddParGeneralInequality(GetParameterId(parameter1), op, GetParameterId(parameter2));
        }

        public void AddParInequality(byte clockID, TimerOperationType op, string parameter)
        {
            AddParGeneralInequality(ClockIdForConstraint(clockID), op, GetParameterId(parameter));
        }

        public void AddParInequality(string parameter, TimerOperationType op, byte clockID)
        {
            AddParGeneralInequality(GetParameterId(parameter), op, ClockIdForConstraint(clockID));
        }

        public void AddParInequality(byte clockID1, TimerOperationType op, byte clockID2)
        {
            AddParGeneralInequality(ClockIdForConstraint(clockID1), op, ClockIdForConstraint(clockID2));
        }

        /**
         * Conjunctively adds a list of double inequalities to an Constraint.
         * @param listOfConstraints the list of double inequalities to be added
         */
        public void AddConstraints(List<Constraint> listOfConstraints)
        {
            foreach (Constraint c in listOfConstraints)
            {
                thePolyhedron.Intersection(c.thePolyhedron);
            }
        }




        public static String ClockToString(byte clockID)
        {
            return STRING_CLOCK_NAME + clockID;
        }

        public static String opToString(TimerOperationType op)
        {
            String result = "will be assigned later (function opToString)";
            switch (op)
            {
                case TimerOperationType.Equals:
                    result = "=";
                    break;
                case TimerOperationType.GreaterThanOrEqualTo:
                    result = ">=";
                    break;
                case TimerOperationType.LessThanOrEqualTo:
                    result = "<=";
                    break;
                case TimerOperationType.GreaterThan:
                    result = ">";
                    break;
                case TimerOperationType.LessThan:
                    result = "<";
                    break;
            }
            return result;
        }




        private String ReplaceNamesIn(String theConstraint)
        {
            // The character class before "v" keeps the pattern from matching inside longer
            // identifiers. Matches are first moved to a temporary marker so that the names
            // substituted in later are not matched again.
            String varName = "([^A-Za-z_]|^)" + STRING_VAR_NAME + "(\\d+)";
            String replacement = "$1" + STRING_VAR_NAME_TMP + "$2";
            Regex r = new Regex(varName);
            String result = r.Replace(theConstraint, replacement);
            for (byte i = 0; i < NbParameters; ++i)
            {
                string v = ParameterNames[i];
                result = Regex.Replace(result, Regex.Escape(STRING_VAR_NAME_TMP + i) + "(?!\\d)", m => v);
            }
            // Without clock variables, only parameter names are substituted.
            if (HasNoClocks()) return result;

            byte ID;
            foreach (byte c in ClockList)
            {
                ID = ClockIdForConstraint(c);
                result = Regex.Replace(result, Regex.Escape(STRING_VAR_NAME_TMP + ID) + "(?!\\d)", m => ClockToString(c));
            }
            return result;
        }


        public override string ToString()
        {

            string result = thePolyhedron.GetId();
            // Trivially true or false identifiers have no variable names to substitute.
            if (!(thePolyhedron.IsTrue() || thePolyhedron.IsFalse()))
            {
                result = ReplaceNamesIn(result);
            }
            // Each conjunct is placed on its own line after the separator.
            result = result.Replace(STRING_SEP_AND, "\n" + STRING_SEP_AND + " ");
            // "<=" is parked as "~" so that the spacing added to "<" and "=" does not split it.
            // For example, "x1<=5" becomes "x1 <= 5".
            result = result.Replace("<=", "~");
            result = result.Replace("<", " < ");
            result = result.Replace("=", " = ");
            result = result.Replace("~", " <= ");
            return "    " + result;
        }


        public static String SomeClocksToString(List<byte> ClockList)
        {
            // A null list prints as "null" rather than throwing.
            if (ClockList == null) return "null";
            List<string> result = new List<string>(ClockList.Count());
            foreach (byte c in ClockList)
            {
                result.Add(ClockToString(c));
            }
            return string.Join(STRING_SEP_SET, result.ToArray());
        }


        public String ClocksToString()
        {
            return SomeClocksToString(this.ClockList);
        }
        /**
         * Returns an identifier for this constraint. The identifier of two semantically equal but syntactically different
         * constraints is equal.
         * 
         * @return an identifier for this constraint. The identifier of two semantically equal but syntactically different
         * constraints is equal.
         */
        public String GetID(List<byte> OldClockList)
        {
            // OldClockList is not used here. The result depends only on the polyhedron.
            return thePolyhedron.GetId();
        }



        public string GetID1(List<byte> OldClockList)
        {
            string result = "";
            Polyhedron theCopy = thePolyhedron.Clone();
            // Without reduction, or without clocks, the identifier is only the polyhedron
            // identifier with no prefix.
            if (EQUIVALENCE_REDUCTION && (!HasNoClocks()))
            {
                byte biggestClockId = 0; // The variables of the polyhedron work on ints => so we need to limit our attention to ints
                Dictionary<byte, byte> ClockIdMap = new Dictionary<byte, byte>();
                byte NewId = 1;
                byte clock;
                byte newClockId;
                int[] Rename_Arguments;
                bool identity_mapping;


                // Duplicates in OldClockList keep their first number, so {3,1,3} numbers the same
                // as {3,1}.
                foreach (byte c in OldClockList)
                {
                    clock = (byte)c;
                    if (!ClockIdMap.ContainsKey(clock))
                    {
                        ClockIdMap.Add(clock, NewId);
                        ++NewId;
                        if (clock > biggestClockId)
                        {
                            biggestClockId = clock;
                        }
                    }
                }
                // Clocks in ClockList that are absent from OldClockList can still be the highest,
                // so they widen the rename range.
                foreach (byte c in ClockList)
                {
                    clock = (byte)c;
                    if (clock > biggestClockId)
                    {
                        biggestClockId = clock;
                    }
                }

                // The prefix is built before the leftover clocks get numbers, so it encodes only
                // the OldClockList order, one entry per element including duplicates.
                foreach (byte c in OldClockList)
                {
                    clock = (byte)c;
                    newClockId = 0;
                    ClockIdMap.TryGetValue(clock, out newClockId);
                    result += newClockId + "$";
                }

                Rename_Arguments = new int[biggestClockId + 1 - FIRST_CLOCK];
                // GetID1 renumbers clocks so that constraints differing only in clock numbering
                // get the same identifier. Clocks are numbered first by their first appearance in
                // OldClockList, then the remaining ones upward. Example: OldClockList {3,1} and
                // clocks {1,2,3} give the map 3->1, 1->2, 2->3, the prefix "1$2$" and
                // Rename_Arguments [1,2,0].
                identity_mapping = true;
                for (clock = FIRST_CLOCK; clock <= biggestClockId; ++clock)
                {
                    if (ClockIdMap.ContainsKey(clock))
                    {
                        ClockIdMap.TryGetValue(clock, out newClockId);
                    }
                    else
                    {
                        newClockId = NewId;
                        ++NewId;
                    }
                    // Rename arguments are zero-based relative to FIRST_CLOCK. Rename receives
                    // NbParameters as an offset, so parameter variables keep their positions.
                    Rename_Arguments[clock - FIRST_CLOCK] = newClockId - FIRST_CLOCK;
                    if (identity_mapping && clock != newClockId)
                    {
                        identity_mapping = false;
                    }
                }

                // With the identity mapping the copy is left as is, which skips the Rename call.
                if (!identity_mapping)
                {
                    theCopy.Rename(NbParameters, Rename_Arguments);//CB: Rename all clocks
                }
            }
            result += theCopy.GetId();
            return result;
        }







        public Constraint Clone()
        {
            // The clock list is copied, so the clone and the original can gain clocks
            // independently.
            return new Constraint() { thePolyhedron = this.thePolyhedron.Clone(), ClockList = new List<byte>(this.ClockList) };
        }



        /// <summary>
        /// This has the same effect as _InitParameters, but duplicate names are dropped by the set
        /// first.
        /// </summary>
        public static void InitParametersTest(String[] parameters)
        {
            HashSet<String> collect = new HashSet<String>(parameters);
            NbParameters = (byte)collect.Count();
            ParameterNames = new String[NbParameters];
            ParameterIds = new Dictionary<string, byte>(NbParameters);
            Polyhedron tempConstraint = new Polyhedron();
            byte i = 0;
            foreach (string s in collect)
            {
                ParameterNames[i] = s;
                ParameterIds.Add(s, i);
                tempConstraint.AddGeqConst(i, 0);
                ++i;
            }
            NonNegativeParametersConstraint = tempConstraint;
        }






        //********************************************************************
        // TESTS start
        //********************************************************************

        public static void RunPPLMainFunctions()
        {

            Polyhedron p = new Polyhedron();
            // p1 refers to the same object as p, so the inequality shows up in p's output.
            Polyhedron p1 = p;
            p1.AddLargeInequality(new byte[] { 1, 2 }, new int[] { 3, 4 }, -3);

            System.Diagnostics.Debug.WriteLine("\n Id = " + p.GetId() + " ; Is satisfiable? " + p.IsSatisfiable());

            Polyhedron p2 = new Polyhedron();
            Polyhedron p3 = p2;
            p3.AddLargeInequality(new byte[] { 2, 1 }, new int[] { 4, 3 }, -3);

            System.Diagnostics.Debug.WriteLine("\n Id = " + p2.GetId() + " ; Is satisfiable? " + p2.IsSatisfiable());
        }






        public static void RunPPLTests()
        {

            Polyhedron p = new Polyhedron();
            p.AddLargeInequality(new byte[] { 1, 2 }, new int[] { 3, 4 }, -3);
            Console.Out.WriteLine("\n Id = " + p.GetId() + " ; Is satisfiable? " + p.IsSatisfiable());

            // This removes variable 1 from p in place, so the second output shows the projected
            // polyhedron.
            p.Hide(new int[] { 1 });
            Console.Out.WriteLine("\n Id = " + p.GetId() + " ; Is satisfiable? " + p.IsSatisfiable());
        }




        public static void RunTests1()
        {
            // This overwrites the global parameter table for every constraint created afterwards.
            InitParametersTest(new String[] { "u1", "u2", "u3", "u4", "t_a_b", "t_d_e" });
            Constraint c1 = constraintWithNonNegativeParameters();
            Console.Out.WriteLine("orig c1 =" + c1);
            c1 = constraintWithNonNegativeParameters();
            c1.AddAdditionInequality(TimerOperationType.LessThanOrEqualTo, new string[] { "u4", "u3" }, new int[] { 2, 3 }, 3);
            Console.Out.WriteLine("c1 =" + c1);
            Constraint c2 = c1.HideParameters(new List<string> { "u2", "u1" });
            Console.Out.WriteLine("c2 changed =" + c2);
        }

#if DBM_TEST
        public static void RunDBMTest()
        {
            PAT.Common.Classes.DataStructure.DBM dbm = new PAT.Common.Classes.DataStructure.DBM();
            dbm.AddTimer(FIRST_CLOCK);
            dbm.AddConstraint(FIRST_CLOCK, PAT.Common.Classes.DataStructure.TimerOperationType.GreaterThanOrEqualTo, 4);
            dbm.AddTimer((short)2);
            dbm.DelayWithoutClone();
            Console.Out.WriteLine("%%%%% dbmToString() Before Delay: " + dbm);
            dbm.AddConstraint(FIRST_CLOCK, PAT.Common.Classes.DataStructure.TimerOperationType.GreaterThanOrEqualTo, 4);
            Console.Out.WriteLine("%%%%% dbmToString() Before Delay: " + dbm);
            dbm.GetCanonicalForm();
            Console.Out.WriteLine("%%%%% dbmToString() After CanonicalForm: " + dbm);
        }
#endif

        public static void RunTests2()
        {
            InitParametersTest(new String[] { "u1" });
            Constraint constraint = constraintWithNonNegativeParameters();
            constraint.AddClock(constraint.GetNewClockID()); constraint.Delay();
            // Clock 2 is constrained here although it is not in ClockList.
            constraint.AddInequality((byte)2, TimerOperationType.GreaterThanOrEqualTo, 0);
            Console.Out.WriteLine("%%%%% ToString() " + constraint);
            Console.Out.WriteLine("%%%%% IsSatifiable: " + constraint.IsSatisfiable());
            constraint.AddInequality((byte)FIRST_CLOCK, TimerOperationType.GreaterThanOrEqualTo, 0);
            Console.Out.WriteLine("%%%%% ToString() Before Delay: " + constraint);
            Console.Out.WriteLine("%%%%% ToString() Before Delay: " + constraint.IsSatisfiable());
        }

        public static void RunTests()
        {

            InitParametersTest(new String[] { "u3", "u5" });
            Console.Out.WriteLine("****************************************");
            Console.Out.WriteLine("Starting tests");
            Console.Out.WriteLine("****************************************");
            // This uses the private constructor, so no parameter bounds are present.
            Constraint C1 = new Constraint();
            Console.Out.WriteLine("%%%%% C1: " + C1);
            C1.AddInequality((byte)FIRST_CLOCK, TimerOperationType.GreaterThan, 2);
            C1.AddInequality((byte)2, TimerOperationType.LessThanOrEqualTo, 5);
            Console.Out.WriteLine("%%%%% C1 with 2 ineq: " + C1);
            C1 = constraintWithNonNegativeParameters();

            byte c1_Closk_NewId1 = C1.GetNewClockID(); C1.AddClock(c1_Closk_NewId1); C1.Delay();
            Console.Out.WriteLine("%%%%% C1 init with 1 clock delayed: " + C1);
            C1.AddClock(C1.GetNewClockID());
            C1.Delay();
            Console.Out.WriteLine("%%%%% C1 init with 2 clocks delayed: " + C1);
            C1.AddClock(C1.GetNewClockID());
            C1.Delay();
            Console.Out.WriteLine("%%%%% C1 init with 3 clocks delayed: " + C1);
            Console.Out.WriteLine("%%%%% Id: " + C1.GetID(new List<Byte> { 3, 2, 1 }));

            Console.Out.WriteLine("%%%%% TH try out %%%%%%%%%%%");
            C1 = constraintWithNonNegativeParameters();
            byte c1_Closk_NewId2 = C1.GetNewClockID(); C1.AddClock(c1_Closk_NewId2); C1.Delay();
            C1.AddParConstInequality(c1_Closk_NewId2, TimerOperationType.LessThanOrEqualTo, 5);
            Console.Out.WriteLine("%%%%% C1 before delayed: " + C1);
            C1.Delay();
            Console.Out.WriteLine("%%%%% C1 after delayed: " + C1);
            C1 = constraintWithNonNegativeParameters();
            byte c1_Closk_NewId3 = C1.GetNewClockID(); C1.AddClock(c1_Closk_NewId3); C1.Delay();
            C1.AddParConstInequality(c1_Closk_NewId3, TimerOperationType.LessThan, 5);
            Console.Out.WriteLine("%%%%% C1 before delayed: " + C1);
            C1.Delay();
            Console.Out.WriteLine("%%%%% C1 after delayed: " + C1);
            C1 = constraintWithNonNegativeParameters();
            byte c1_Closk_NewId4 = C1.GetNewClockID(); C1.AddClock(c1_Closk_NewId4); C1.Delay();
            C1.AddParConstInequality(c1_Closk_NewId4, TimerOperationType.GreaterThanOrEqualTo, 5);
            Console.Out.WriteLine("%%%%% C1 before delayed: " + C1);
            C1.Delay();
            Console.Out.WriteLine("%%%%% C1 after delayed: " + C1);
            C1 = constraintWithNonNegativeParameters();
            byte c1_Closk_NewId5 = C1.GetNewClockID(); C1.AddClock(c1_Closk_NewId5); C1.Delay();
            C1.AddParConstInequality(c1_Closk_NewId5, TimerOperationType.GreaterThan, 5);
            Console.Out.WriteLine("%%%%% C1 before delayed: " + C1);
            C1.Delay();
            Console.Out.WriteLine("%%%%% C1 after delayed: " + C1);
            C1 = constraintWithNonNegativeParameters();
            byte c1_Closk_NewId6 = C1.GetNewClockID(); C1.AddClock(c1_Closk_NewId6); C1.Delay();
            C1.AddParConstInequality(c1_Closk_NewId6, TimerOperationType.Equals, 5);
            Console.Out.WriteLine("%%%%% C1 before delayed: " + C1);
            C1.Delay();
            Console.Out.WriteLine("%%%%% C1 after delayed: " + C1);
            Console.Out.WriteLine("%%%%% TH try out end%%%%%%%%%%%");
            

            C1.AddInequality((byte)FIRST_CLOCK, TimerOperationType.GreaterThan, 5);
            C1.AddInequality((byte)2, TimerOperationType.LessThanOrEqualTo, 2);
            Console.Out.WriteLine("%%%%% C1 with 2 ineq: " + C1);
            Console.Out.WriteLine("%%%%% Id 1 2 3: " + C1.GetID(new List<Byte> { (byte)FIRST_CLOCK, 2, 3 }));
            Console.Out.WriteLine("%%%%% Id 1 1 2 3: " + C1.GetID(new List<Byte> { (byte)FIRST_CLOCK, (byte)FIRST_CLOCK, 2, 3 }));
            Console.Out.WriteLine("%%%%% Id 3 1 2 2 3: " + C1.GetID(new List<Byte> { 3, (byte)FIRST_CLOCK, 2, 2, 3 }));
            Console.Out.WriteLine("%%%%% Id 3 1: " + C1.GetID(new List<Byte> { 3, (byte)FIRST_CLOCK }));
            Console.Out.WriteLine("%%%%% Id 2: " + C1.GetID(new List<Byte> { 2 }));
            Console.Out.WriteLine("%%%%% Id {}: " + C1.GetID(new List<Byte> { }));
            // Clock 0 maps to the last parameter, so this bounds a parameter rather than a clock.
            C1.AddInequality((byte)0, TimerOperationType.GreaterThanOrEqualTo, 1);
            Console.Out.WriteLine("%%%%% C1 false: " + C1);
            Console.Out.WriteLine("%%%%% Id: " + C1.GetID(new List<Byte> { (byte)FIRST_CLOCK, 2, 3 }));
            C1 = constraintWithNonNegativeParameters();
            C1.AddClock(C1.GetNewClockID()); C1.Delay();
            C1.AddClock(C1.GetNewClockID()); C1.Delay();
            C1.AddClock(C1.GetNewClockID()); C1.Delay();
            C1.AddInequality((byte)FIRST_CLOCK, TimerOperationType.GreaterThan, 5);
            C1.AddParInequality((byte)FIRST_CLOCK, TimerOperationType.Equals, "u3");
            C1.AddParInequality((byte)2, TimerOperationType.LessThan, "u5");
            Console.Out.WriteLine("%%%%% C1 with 3 par ineq: " + C1);
            Console.Out.WriteLine("%%%%% Id: " + C1.GetID(new List<Byte> { (byte)FIRST_CLOCK, 2, 3 }));
            Console.Out.WriteLine("%%%%% C1 after keeping clocks {1,2,3}: " + C1.KeepClocks(new List<Byte> { 2, 3, (byte)FIRST_CLOCK }));
            Console.Out.WriteLine("%%%%% C1 after keeping clocks {2,3}: " + C1.KeepClocks(new List<Byte> { 2, 3 }));
            Console.Out.WriteLine("%%%%% C1 after keeping clocks {2}: " + C1.KeepClocks(new List<Byte> { 2 }));
            Console.Out.WriteLine("%%%%% C1 after keeping clocks {1}: " + C1.KeepClocks(new List<Byte> { (byte)FIRST_CLOCK }));
            Console.Out.WriteLine("%%%%% C1 projected onto P: " + C1.HideAllClocks());
            C1.AddInequality((byte)0, TimerOperationType.LessThan, 1); // new ineq: x0 < 1
            Console.Out.WriteLine("%%%%% C1: " + C1);
            Constraint C2 = constraintWithNonNegativeParameters();
            C2.AddClock(C2.GetNewClockID());
            C2.Delay();
            // As above, clock 0 maps to the last parameter variable.
            C2.AddInequality((byte)0, (TimerOperationType.GreaterThan), 3);
            Console.Out.WriteLine("%%%%% C2: " + C2);
            List<Constraint> lc = new List<Constraint>();
            lc.Add(C2);
            // C1 and C2 have different clock lists. AddConstraints accepts this where Conjunction
            // would throw.
            C1.AddConstraints(lc);
            Console.Out.WriteLine("%%%%% C1 intersected with c2: " + C1);
            Console.Out.WriteLine("****************************************");
            Console.Out.WriteLine("Ending tests");
            Console.Out.WriteLine("****************************************");



        }


        //********************************************************************
        // TESTS end
        //********************************************************************

    }
}
