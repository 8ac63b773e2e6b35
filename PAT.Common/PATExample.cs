/*
 * Holds the fixed description text for each example, as one string constant per example. Each
 * string is a single line of plain text, so a multiline box with word wrap, such as the one
 * ExampleForm builds, shows it as one paragraph. The first group of descriptions also says what
 * the entered size means. The second group describes service and language-construct examples and
 * says nothing about size.
 */
namespace PAT.Common
{
    /// <summary>The description of each example that the modules' example menus offer.</summary>
    public static class PATExample
    {
        /// <summary>
        /// Each description from here through TTAProtocal_TA ends by saying what the size stands
        /// for, such as soldiers, processes, stations, trains, automata or nodes.
        /// </summary>
        public const string BridgeCrossingActualisation = "Bridge crossing: soldiers must cross a bridge at night with one torch. At most two cross at a time and the pair walks at the pace of the slower one. The size is the number of soldiers.";
        public const string MutualExclusionWithClock_Fischer = "Fischer's protocol: timed mutual exclusion where a process writes its identifier into a shared variable and waits before entering its critical section. The size is the number of processes.";
        public const string FDDIProtocol_TA = "Fiber Distributed Data Interface: stations on a token ring send synchronous and asynchronous messages while holding the token, within timed bounds. The size is the number of stations.";
        public const string RailwayControlSystem_TA = "Railway control system: trains approach a bridge with a single track and a gate controller stops and restarts them, in time, so that only one train is on the bridge. The size is the number of trains.";
        public const string CSMACDProtocol_TA = "CSMA/CD: stations share a bus, sense it before sending, detect collisions and retry. The size is the number of stations.";
        public const string TwoStates_TA = "Two states: a family of automata that switch between two states under clock bounds. The size is the number of automata.";
        /// <summary>
        /// This description and TwoDoors state in their own text that the size is not used.
        /// </summary>
        public const string BoxSorterUnit = "Box sorter unit: a conveyor belt carries boxes past a sensor and a piston sorts them by colour, under timing constraints. The size is not used.";
        public const string TwoDoors = "Two doors: a room with two doors where at most one door may be open, with timed opening and closing. The size is not used.";
        public const string Lynch_mahata_TA = "Lynch and Shavit's mutual exclusion protocol with timing. The size is the number of processes.";
        public const string TTAProtocal_TA = "Time-triggered architecture: nodes send in fixed slots of a round, one node at a time. The size is the number of nodes.";

        /// <summary>
        /// The descriptions from here on mention no size. The first three describe composite
        /// services whose response-time constraint over the partners is synthesised.
        /// </summary>
        public const string TravelBookingService = "Travel booking: a composite service books a flight and a hotel through partner services and replies to the customer; the response time it must meet is synthesised as a constraint over the partners' response times.";
        public const string StockMarketIndicesService = "Stock market indices: a composite service asks partner services for index values and replies with them; the response-time constraint over the partners is synthesised.";
        public const string ComputerPurchasingService = "Computer purchasing: a composite service checks stock, payment and shipping with partner services before it replies; the response-time constraint over the partners is synthesised.";
        /// <summary>
        /// The remaining descriptions each cover one construct: synchronous or one-way invocation,
        /// assignment, branching, looping and waiting for the first of several messages.
        /// </summary>
        public const string SynchronousCommunication = "Synchronous communication: a process invokes a partner and waits for its answer before it replies.";
        public const string ASynchronousCommunication = "Asynchronous communication: a process sends a one-way message to a partner and goes on without waiting.";
        public const string Assignment = "Assignment: a process copies values between its variables.";
        public const string IfElse = "If/else: a process chooses one of two branches by a condition.";
        public const string While = "While: a process repeats an activity while a condition holds.";
        public const string Pick_OnMessage = "Pick: a process waits for whichever of several messages comes first.";
    }
}
