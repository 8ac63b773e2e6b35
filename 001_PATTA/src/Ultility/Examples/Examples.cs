using System.Security;
using System.Text;

namespace PAT.TA.Ultility.Examples
{
    /// <summary>
    /// The models of the example menu, as XML model text. Where ExamplesForBDD already builds the
    /// model, the method hands on to it.
    /// </summary>
    public static class Examples
    {
        /// <summary>Every crossing takes 5 time units, the first of the puzzle's usual times (5, 10, 20, 25).</summary>
        public static string Bridge(int n)
        {
            return ExamplesForBDD.Viking(n, 5);
        }

        /// <summary>k is both Fischer's write bound (x &lt;= k) and its wait (x &gt; k), as in the usual k = 2..4.</summary>
        public static string LoadFischerProtocol(int n, int k)
        {
            return ExamplesForBDD.Fischer(n, k, k);
        }

        /// <summary>The small constants (SA = 2, TTRT = 5 * N) keep the search short.</summary>
        public static string LoadFDDIProtocol(int n)
        {
            return ExamplesForBDD.FDDIProtocol(n, true);
        }

        public static string LoadRailwayControlSystem(int n)
        {
            return ExamplesForBDD.Railways(n);
        }

        /// <summary>The protocol's usual propagation delay sigma = 26 and transmission time lambda = 808.</summary>
        public static string LoadCSMACD_TA(int n)
        {
            return ExamplesForBDD.CSMACD(n, 26, 808);
        }

        public static string Lynch_mahata(int n)
        {
            return ExamplesForBDD.LynchShavit(n);
        }

        /// <summary>
        /// A sensor reports each box's colour, at least 6 time units apart; the controller pushes a
        /// black box off the belt 5 units after it is seen. A box seen while a push is pending is
        /// missed, which the timing rules out.
        /// </summary>
        public static string BoxSorterUnit()
        {
            StringBuilder sb = Begin("var missed = 0;\nchannel black;\nchannel white;\nchannel push;\n\nSystem = Sensor() ||| Controller() ||| Piston();\n\n#define goal missed == 1;\n#assert System reaches goal;");
            Process(sb, "Sensor", "$s", new[] { "Belt", "" }, new[]
            {
                Link("Belt", "Belt", "black!", "s >= 6", "", "", "s"),
                Link("Belt", "Belt", "white!", "s >= 6", "", "", "s")
            });
            Process(sb, "Controller", "$c", new[] { "Idle", "", "Wait", "c <= 5" }, new[]
            {
                Link("Idle", "Wait", "black?", "", "", "", "c"),
                Link("Idle", "Idle", "white?", "", "", "", ""),
                Link("Wait", "Idle", "push!", "c >= 5", "", "", ""),
                Link("Wait", "Wait", "black?", "", "", "missed = 1;", ""),
                Link("Wait", "Wait", "white?", "", "", "missed = 1;", "")
            });
            Process(sb, "Piston", "$p", new[] { "Ready", "", "Out", "p <= 1" }, new[]
            {
                Link("Ready", "Out", "push?", "", "", "", "p"),
                Link("Out", "Ready", "retract", "p >= 1", "", "", "")
            });
            return End(sb);
        }

        /// <summary>Two doors of one room; a door opens only while the other is closed, and stays open 2 to 5 units.</summary>
        public static string TwoDoors()
        {
            StringBuilder sb = Begin("var opened = 0;\n\nSystem = Door(0) ||| Door(1);\n\n#define goal opened == 2;\n#assert System reaches goal;");
            Process(sb, "Door", "i$x", new[] { "Closed", "", "Open", "x <= 5" }, new[]
            {
                Link("Closed", "Open", "open[i]", "", "opened == 0", "opened = opened + 1;", "x"),
                Link("Open", "Closed", "close[i]", "x >= 2", "", "opened = opened - 1;", "")
            });
            return End(sb);
        }

        /// <summary>
        /// A round of n slots of 4 time units; the bus grants slot after slot, each node sends in its
        /// own slot only, so two nodes never send at once.
        /// </summary>
        public static string TTAProtocal(int n)
        {
            StringBuilder sb = Begin("#define N " + n + ";\n#define S 4;\n\nvar slot = 0;\nvar sending = 0;\nchannel go[N];\nchannel done;\n\nSystem = Bus() ||| (||| i:{0..N-1}@Node(i));\n\n#define goal sending > 1;\n#assert System reaches goal;");
            Process(sb, "Bus", "$", new[] { "Round", "", "Busy", "" }, new[]
            {
                Link("Round", "Busy", "go[slot]!", "", "", "slot = (slot + 1) % N;", ""),
                Link("Busy", "Round", "done?", "", "", "", "")
            });
            Process(sb, "Node", "i$x", new[] { "Listen", "", "Send", "x <= S" }, new[]
            {
                Link("Listen", "Send", "go[i]?", "", "", "sending = sending + 1;", "x"),
                Link("Send", "Listen", "done!", "x >= S", "", "sending = sending - 1;", "")
            });
            return End(sb);
        }

        private static StringBuilder Begin(string declaration)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<TA>");
            sb.AppendLine("  <Declaration>" + SecurityElement.Escape(declaration) + "</Declaration>");
            sb.AppendLine("  <Processes>");
            return sb;
        }

        private static string End(StringBuilder sb)
        {
            sb.AppendLine("  </Processes>");
            sb.AppendLine("  <Property_Automata />");
            sb.AppendLine("</TA>");
            return sb.ToString();
        }

        private static string[] Link(string from, string to, string evt, string clockGuard, string guard, string program, string reset)
        {
            return new[] { from, to, evt, clockGuard, guard, program, reset };
        }

        /// <summary>states holds name, invariant pairs; the first state is the initial one.</summary>
        private static void Process(StringBuilder sb, string name, string parameter, string[] states, string[][] links)
        {
            sb.AppendLine("    <Process Name=\"" + name + "\" Parameter=\"" + parameter + "\" Zoom=\"1\" StateCounter=\"" + states.Length / 2 + "\">");
            sb.AppendLine("      <States>");
            for (int i = 0; i < states.Length; i += 2)
            {
                sb.AppendLine("        <State Name=\"" + states[i] + "\" Init=\"" + (i == 0 ? "True" : "False") + "\" Invariant=\"" + SecurityElement.Escape(states[i + 1]) + "\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
                sb.AppendLine("          <Position X=\"" + (1 + 2 * i) + "\" Y=\"1\" Width=\"0.2\" />");
                sb.AppendLine("        </State>");
            }
            sb.AppendLine("      </States>");
            sb.AppendLine("      <Links>");
            foreach (string[] link in links)
            {
                sb.AppendLine("        <Link>");
                sb.AppendLine("          <From>" + link[0] + "</From>");
                sb.AppendLine("          <To>" + link[1] + "</To>");
                sb.AppendLine("          <Select></Select>");
                sb.AppendLine("          <Event>" + link[2] + "</Event>");
                sb.AppendLine("          <ClockGuard>" + SecurityElement.Escape(link[3]) + "</ClockGuard>");
                sb.AppendLine("          <Guard>" + SecurityElement.Escape(link[4]) + "</Guard>");
                sb.AppendLine("          <Program>" + SecurityElement.Escape(link[5]) + "</Program>");
                sb.AppendLine("          <ClockReset>" + link[6] + "</ClockReset>");
                sb.AppendLine("        </Link>");
            }
            sb.AppendLine("      </Links>");
            sb.AppendLine("    </Process>");
        }
    }
}
