/*
 * Builds model text for four timed protocols by appending lines to a StringBuilder and returning
 * the string. Each method writes #define constants from its parameters, then global channels and
 * variables, then process declarations made of states, invariants and trans blocks. It ends with a
 * System line that interleaves the processes and one or more #assert lines, usually asking whether
 * a bad state named goal or collision can be reached. The parameters are only written into the
 * text and are not checked here. Loops produce repeated states, once for FDDI's two alternating
 * clocks and once for the chain of bus states in CSMACD.
 */
using System.Text;

namespace PAT.TA.Ultility.Examples
{
    /// <summary>
    /// The protocols of ExamplesForBDD as model text with the processes in the declaration
    /// (process P(params)$(clocks) { state ..; trans s -> t { .. } }).
    /// </summary>
    public static class NewLangExamplesForBDD
    {
        /// <summary>
        /// FDDI token ring: the ring hands the token to station after station; a station sends
        /// synchronously for SA, then asynchronously while its token rotation timer (two clocks used
        /// in turn) is below TTRT. Only one station may hold the token.
        /// </summary>
        public static string FDDIProtocol(int n, bool smallClockConstant)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("#define N " + n + ";");
            // SA is 2 or 20, and TTRT scales with the station count: with n = 3 and the small
            // constants, TTRT is 5 * 3 = 15, while the large constants give 150.
            sb.AppendLine("#define SA " + (smallClockConstant ? 2 : 20) + ";");
            sb.AppendLine("#define TTRT " + (smallClockConstant ? 5 : 50) * n + ";");
            sb.AppendLine("channel tt[N];");
            sb.AppendLine("channel rt[N];");
            // token is the index of the station the ring serves next; the Ring transitions address
            // tt[token] and rt[token] with it.
            sb.AppendLine("var token = 0;");
            // holders is raised when a station takes the token and lowered when it hands it back,
            // so a value above 1 means two stations hold it at once.
            sb.AppendLine("var holders = 0;");
            sb.AppendLine("process Ring() {");
            sb.AppendLine("  state pass init;");
            sb.AppendLine("  state wait;");
            sb.AppendLine("  trans pass -> wait { event tt[token]!; }");
            // Once the token comes back, the ring moves on to the next station and wraps modulo N;
            // for example, with N = 3, token 2 becomes 0.
            sb.AppendLine("  trans wait -> pass { event rt[token]?; program { token = (token + 1) % N; } }");
            sb.AppendLine("}");
            sb.AppendLine("process Station(i)$(x, y) {");
            // For k = 0 the active clock z is x, the other clock t is y, and the next state is
            // idle1; k = 1 swaps them. Because each token visit resets only z, t keeps counting
            // from the previous visit and acts as the rotation timer.
            string[] c = { "x", "y" };
            for (int k = 0; k < 2; k++)
            {
                string z = c[k], t = c[1 - k], next = "idle" + (1 - k);
                // The loop emits idle0, sync0, async0, idle1, sync1 and async1, and only idle0 is
                // the initial state.
                sb.AppendLine("  state idle" + k + (k == 0 ? " init;" : ";"));
                sb.AppendLine("  state sync" + k + " inv(" + z + " <= SA);");
                sb.AppendLine("  state async" + k + " inv(" + t + " <= TTRT);");
                sb.AppendLine("  trans idle" + k + " -> sync" + k + " { event tt[i]?; program { holders = holders + 1; } reset " + z + "; }");
                // When SA ends and the rotation timer has already reached TTRT, the token goes
                // straight back and no async phase takes place.
                sb.AppendLine("  trans sync" + k + " -> " + next + " { event rt[i]!; clockguard " + z + " == SA && " + t + " >= TTRT; program { holders = holders - 1; } }");
                // Otherwise the station moves silently into the async phase, which is bounded only
                // by the invariant t <= TTRT.
                sb.AppendLine("  trans sync" + k + " -> async" + k + " { clockguard " + z + " == SA && " + t + " < TTRT; }");
                sb.AppendLine("  trans async" + k + " -> " + next + " { event rt[i]!; program { holders = holders - 1; } }");
            }
            sb.AppendLine("}");
            // Stations are numbered 0..N-1 so that their index i matches the channel arrays tt[N]
            // and rt[N].
            sb.AppendLine("System = Ring() ||| (||| i:{0..N-1}@Station(i));");
            sb.AppendLine("#define goal holders > 1;");
            sb.AppendLine("#assert System reaches goal;");
            return sb.ToString();
        }

        /// <summary>
        /// Fischer's mutual exclusion: a process that sees id free writes its number within a,
        /// waits more than b and enters if id still holds its number. Safe when a &lt;= b.
        /// </summary>
        public static string Fischer(int n, int a, int b)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("#define N " + n + ";");
            sb.AppendLine("#define A " + a + ";");
            sb.AppendLine("#define B " + b + ";");
            // id stores the number of the process that wrote it last, and 0 means free. Processes
            // are numbered 1..N, so 0 never matches one of them.
            sb.AppendLine("var id = 0;");
            sb.AppendLine("var cs = 0;");
            sb.AppendLine("process P(i)$(x) {");
            sb.AppendLine("  state idle init;");
            // Through the invariant x <= A, a process must write id within A time units of seeing
            // it free.
            sb.AppendLine("  state req inv(x <= A);");
            sb.AppendLine("  state wait;");
            sb.AppendLine("  state crit;");
            sb.AppendLine("  trans idle -> req { event try; guard id == 0; reset x; }");
            // x is reset when the process writes, so in wait it measures the time since that
            // write.
            sb.AppendLine("  trans req -> wait { event set; program { id = i; } reset x; }");
            sb.AppendLine("  trans wait -> req { event retry; guard id == 0; reset x; }");
            // A process enters only after more than B has passed since its write and only if id
            // still holds its number; a later write by another process changes id and blocks the
            // entry.
            sb.AppendLine("  trans wait -> crit { event enter; clockguard x > B; guard id == i; program { cs = cs + 1; } }");
            // Leaving sets id back to 0 so that idle processes can try again.
            sb.AppendLine("  trans crit -> idle { event exit; program { cs = cs - 1; id = 0; } }");
            sb.AppendLine("}");
            sb.AppendLine("System = ||| i:{1..N}@P(i);");
            sb.AppendLine("#define goal cs > 1;");
            sb.AppendLine("#assert System reaches goal;");
            return sb.ToString();
        }

        /// <summary>
        /// Lynch and Shavit's protocol: Lamport's fast mutual exclusion on x and y where the wait
        /// for the others is a delay of more than Delta = 2; every step, the critical section too,
        /// takes at most delta = 1.
        /// </summary>
        public static string LynchShavit(int n)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("#define N " + n + ";");
            sb.AppendLine("#define delta 1;");
            sb.AppendLine("#define Delta 2;");
            // x and y hold process numbers; a y of 0 means no process is in the entry protocol,
            // and processes are numbered 1..N.
            sb.AppendLine("var x = 0;");
            sb.AppendLine("var y = 0;");
            sb.AppendLine("var cs = 0;");
            sb.AppendLine("process P(i)$(c) {");
            sb.AppendLine("  state idle init;");
            // Each of the five steps has the invariant c <= delta, so it has to happen within
            // delta = 1 of the previous reset.
            foreach (string s in new[] { "setx", "testy", "sety", "testx", "recheck" })
            {
                sb.AppendLine("  state " + s + " inv(c <= delta);");
            }
            // delay has no invariant, so a process may stay there as long as it likes, but it
            // leaves only once c > Delta.
            sb.AppendLine("  state delay;");
            sb.AppendLine("  state crit inv(c <= delta);");
            sb.AppendLine("  trans idle -> setx { reset c; }");
            sb.AppendLine("  trans setx -> testy { program { x = i; } reset c; }");
            // If y is already taken, the process starts over by writing x again.
            sb.AppendLine("  trans testy -> setx { guard y != 0; reset c; }");
            sb.AppendLine("  trans testy -> sety { guard y == 0; reset c; }");
            sb.AppendLine("  trans sety -> testx { program { y = i; } reset c; }");
            // Fast path: no other process has overwritten x since this process wrote it.
            sb.AppendLine("  trans testx -> crit { event enter; guard x == i; program { cs = cs + 1; } reset c; }");
            sb.AppendLine("  trans testx -> delay { guard x != i; reset c; }");
            // Slow path: the process waits more than Delta = 2, which is longer than any step's
            // delta = 1, and then checks whether y still holds its number.
            sb.AppendLine("  trans delay -> recheck { clockguard c > Delta; reset c; }");
            sb.AppendLine("  trans recheck -> crit { event enter; guard y == i; program { cs = cs + 1; } reset c; }");
            sb.AppendLine("  trans recheck -> idle { guard y != i; }");
            // Exit clears only y; x keeps the last value written to it.
            sb.AppendLine("  trans crit -> idle { event exit; program { cs = cs - 1; y = 0; } }");
            sb.AppendLine("}");
            sb.AppendLine("System = ||| i:{1..N}@P(i);");
            sb.AppendLine("#define goal cs > 1;");
            sb.AppendLine("#assert System reaches goal;");
            return sb.ToString();
        }

        /// <summary>
        /// CSMA/CD: stations begin sending on the bus; a begin within sigma of another is a
        /// collision, which the bus reports to every station (cd[k]); a station retries within
        /// 2 * sigma. A message takes lambda.
        /// </summary>
        public static string CSMACD(int n, int sigma, int lambda)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("#define N " + n + ";");
            sb.AppendLine("#define sigma " + sigma + ";");
            sb.AppendLine("#define lambda " + lambda + ";");
            sb.AppendLine("channel begin;");
            sb.AppendLine("channel end;");
            sb.AppendLine("channel busy;");
            sb.AppendLine("channel cd[N];");
            // collided becomes 1 on the first collision, and the collision assertion tests it.
            sb.AppendLine("var collided = 0;");
            sb.AppendLine("process Bus()$(y) {");
            sb.AppendLine("  state idle init;");
            sb.AppendLine("  state active;");
            sb.AppendLine("  state collision inv(y < sigma);");
            sb.AppendLine("  trans idle -> active { event begin?; reset y; }");
            sb.AppendLine("  trans active -> idle { event end?; reset y; }");
            // After sigma has passed since a begin, the bus keeps offering busy to stations that
            // try to send.
            sb.AppendLine("  trans active -> active { event busy!; clockguard y >= sigma; }");
            // A second begin within sigma of the first is a collision, and y is reset to time the
            // reports.
            sb.AppendLine("  trans active -> collision { event begin?; clockguard y < sigma; program { collided = 1; } reset y; }");
            for (int k = 0; k < n; k++)
            {
                // The loop chains the reports: with n = 3 it writes collision -cd[0]-> cast1
                // -cd[1]-> cast2 -cd[2]-> idle. Only the first step checks y < sigma and only the
                // last resets y; with n = 1 the single step from collision to idle does both.
                string from = k == 0 ? "collision" : "cast" + k, to = k == n - 1 ? "idle" : "cast" + (k + 1);
                if (k > 0)
                {
                    // The intermediate cast states are committed, so the reports to all stations
                    // follow one another.
                    sb.AppendLine("  state cast" + k + " committed;");
                }
                sb.AppendLine("  trans " + from + " -> " + to + " { event cd[" + k + "]!;" + (k == 0 ? " clockguard y < sigma;" : "") + (k == n - 1 ? " reset y;" : "") + " }");
            }
            sb.AppendLine("}");
            sb.AppendLine("process Station(i)$(x) {");
            sb.AppendLine("  state wait init;");
            sb.AppendLine("  state transm inv(x <= lambda);");
            // A station in retry must send begin again before 2 * sigma has passed.
            sb.AppendLine("  state retry inv(x < 2 * sigma);");
            sb.AppendLine("  trans wait -> transm { event begin!; reset x; }");
            sb.AppendLine("  trans wait -> retry { event busy?; reset x; }");
            sb.AppendLine("  trans wait -> retry { event cd[i]?; reset x; }");
            // A message ends exactly when x reaches lambda, and the transm invariant keeps x from
            // going past lambda.
            sb.AppendLine("  trans transm -> wait { event end!; clockguard x == lambda; reset x; }");
            sb.AppendLine("  trans transm -> retry { event cd[i]?; clockguard x < 2 * sigma; reset x; }");
            sb.AppendLine("  trans retry -> transm { event begin!; clockguard x < 2 * sigma; reset x; }");
            sb.AppendLine("  trans retry -> retry { event busy?; reset x; }");
            sb.AppendLine("  trans retry -> retry { event cd[i]?; reset x; }");
            sb.AppendLine("}");
            sb.AppendLine("System = Bus() ||| (||| i:{0..N-1}@Station(i));");
            // Two checks are made on the same system: that it is deadlock free and whether a
            // collision can occur.
            sb.AppendLine("#assert System deadlockfree;");
            sb.AppendLine("#define collision collided == 1;");
            sb.AppendLine("#assert System reaches collision;");
            return sb.ToString();
        }
    }
}
