/*
 * Builds model documents as strings. Each public static method returns a <TA> XML text whose
 * Declaration element holds model source, and whose Processes element, when filled, holds state
 * graphs with clocks, invariants, clock guards, events and resets. FDDIProtocol, Fischer,
 * LynchShavit and CSMACD take their model source from NewLangExamplesForBDD, escape it with
 * SecurityElement.Escape and leave Processes empty. TwoStates, Viking and Railways write both the
 * declarations and the graphs themselves, splicing their integer arguments into #define lines, and
 * Railways also unrolls per-train states and links in loops over N. No method keeps state between
 * calls; each fills its own StringBuilder and returns its contents, so the methods can be called
 * in any order.
 */
using System.Text;
using System.Security;


namespace PAT.TA.Ultility.Examples
{
    /// <summary>
    /// Has no fields: each method builds a new string from its arguments alone, so repeated calls
    /// with the same arguments append the same fixed text.
    /// </summary>
    public class ExamplesForBDD
    {
        /// <summary>
        /// Wraps the model text from NewLangExamplesForBDD.FDDIProtocol in a &lt;TA&gt; root; N and
        /// smallClockConstant are passed through unchanged, and this method does not check them.
        /// </summary>
        public static string FDDIProtocol(int N, bool smallClockConstant)
        {
            StringBuilder protocol = new StringBuilder();

            // The opening tags, the model text and the closing tags go on separate lines, so the
            // AppendLine newlines become part of the Declaration element's text around the model
            // source.
            protocol.AppendLine("<TA> <Declaration>");
            // SecurityElement.Escape turns <, >, &, quotes and apostrophes into XML entities, so
            // comparisons such as < or && in the generated model text cannot close the Declaration
            // element early or break the XML; a reader that decodes the element text gets the
            // model source back.
            protocol.AppendLine(SecurityElement.Escape(NewLangExamplesForBDD.FDDIProtocol(N, smallClockConstant)));
            // Processes and Property_Automata are written as empty self-closing elements because
            // the whole model lives in the Declaration text.
            protocol.AppendLine("</Declaration> <Processes /> <Property_Automata /> </TA>");

            return protocol.ToString();
        }

        /// <summary>
        /// Builds N copies of a two-state process P that loop between State 1 and State 2 on clock
        /// c, with low and high spliced in as the model constants low and upper. Nothing here
        /// relates low to high: with low = 5 and high = 3 the generated guard c &gt;= low can never
        /// hold while the invariant c &lt;= upper - 1 does.
        /// </summary>
        public static string TwoStates(int N, int low, int high)
        {
            StringBuilder protocol = new StringBuilder();

            protocol.AppendLine("<TA>");
            protocol.AppendLine("  <Declaration>#define N " + N + ";");
            protocol.AppendLine("");
            protocol.AppendLine("#define low " + low + ";");
            // The C# argument high is published under the model name upper, which is the name the
            // invariants below refer to.
            protocol.AppendLine("#define upper " + high + ";");
            protocol.AppendLine("");
            protocol.AppendLine("");
            // Interleaves N instances of P, one for each x in 0..N-1; x is not passed to P, so
            // every instance runs the same graph.
            protocol.AppendLine("System = |||x:{0..N-1}@P();");
            protocol.AppendLine("");
            // goal is the constant false, so the reachability assertion names a target that no
            // state meets; a check of it cannot end by finding the goal and has to exhaust the
            // reachable states instead.
            protocol.AppendLine("#define goal (false);");
            protocol.AppendLine("#assert System reaches goal;");
            protocol.AppendLine("</Declaration>");
            protocol.AppendLine("  <Processes>");
            // The Parameter attribute is "$c". Across this file, the name after $ is the one
            // tested in ClockGuard and invariants and reset in ClockReset, and a name before it (i
            // in Train) indexes channels, so P has clock c and no parameter.
            protocol.AppendLine("    <Process Name=\"P\" Parameter=\"$c\" Zoom=\"1\" StateCounter=\"3\">");
            protocol.AppendLine("      <States>");
            // Hand-written attributes and elements already use &lt;, &gt; and &amp;, so this text
            // must not be passed through an escaping step again.
            protocol.AppendLine("        <State Name=\"State 2\" Init=\"False\" Invariant=\"c &lt;= upper - 1\" IsUrgent=\"False\" IsCommitted=\"False\">");
            // Position and Label elements carry only drawing coordinates for states and links;
            // they take no part in guards or invariants.
            protocol.AppendLine("          <Position X=\"5.8\" Y=\"2.5\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"6.1\" Y=\"2.5\" Width=\"1.6\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            // State 1 is the initial state. Both states share the invariant c <= upper - 1, so
            // with low = 2 and high = 5 a process may leave a state once c reaches 2 and must
            // leave it by c = 4, giving a dwell of 2 to 4 units per state.
            protocol.AppendLine("        <State Name=\"State 1\" Init=\"True\" Invariant=\"c &lt;= upper - 1\" IsUrgent=\"False\" IsCommitted=\"False\">");
            protocol.AppendLine("          <Position X=\"3.23\" Y=\"2.48\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"1.5\" Y=\"2.5\" Width=\"1.6\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            protocol.AppendLine("      </States>");
            protocol.AppendLine("      <Links>");
            // The two links form the loop State 1 to State 2 to State 1 with an empty Event, so
            // each process moves on its own without synchronizing with the others.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>State 1</From>");
            protocol.AppendLine("          <To>State 2</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>");
            protocol.AppendLine("          </Event>");
            // &gt; is the escaped >, so once the XML is parsed the guard reads c >= low.
            protocol.AppendLine("          <ClockGuard>c &gt;= low</ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            // Resetting c on every move restarts the dwell window in the target state; without the
            // reset c would keep growing past upper - 1 and the invariant could no longer hold in
            // the next state.
            protocol.AppendLine("          <ClockReset>c</ClockReset>");
            protocol.AppendLine("          <Nail>");
            protocol.AppendLine("            <Position X=\"4.6\" Y=\"2.1\" Width=\"0.1\" />");
            protocol.AppendLine("          </Nail>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"3.6\" Y=\"1.9\" Width=\"2.4\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // Mirror of the first link, with the same guard and reset, so both directions keep to
            // the same window from low to upper - 1.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>State 2</From>");
            protocol.AppendLine("          <To>State 1</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>");
            protocol.AppendLine("          </Event>");
            protocol.AppendLine("          <ClockGuard>c &gt;= low</ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>c</ClockReset>");
            protocol.AppendLine("          <Nail>");
            protocol.AppendLine("            <Position X=\"4.7\" Y=\"3.1\" Width=\"0.1\" />");
            protocol.AppendLine("          </Nail>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"3.5\" Y=\"3.3\" Width=\"2.4\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            protocol.AppendLine("      </Links>");
            protocol.AppendLine("    </Process>");
            protocol.AppendLine("  </Processes>");

            protocol.AppendLine("</TA>");
            return protocol.ToString();
        }

        /// <summary>
        /// Same wrapping as FDDIProtocol, applied to the model text returned by
        /// NewLangExamplesForBDD.Fischer; N, a and b pass through unchanged.
        /// </summary>
        public static string Fischer(int N, int a, int b)
        {
            StringBuilder protocol = new StringBuilder();

            protocol.AppendLine("<TA> <Declaration>");
            // Escaping matters here for the same reason as in FDDIProtocol: the generated text is
            // placed raw inside XML element content.
            protocol.AppendLine(SecurityElement.Escape(NewLangExamplesForBDD.Fischer(N, a, b)));
            protocol.AppendLine("</Declaration> <Processes /> <Property_Automata /> </TA>");

            return protocol.ToString();
        }

        /// <summary>
        /// Wraps NewLangExamplesForBDD.LynchShavit(N) in the same &lt;TA&gt; skeleton, with empty
        /// Processes and Property_Automata.
        /// </summary>
        public static string LynchShavit(int N)
        {
            StringBuilder protocol = new StringBuilder();

            protocol.AppendLine("<TA> <Declaration>");
            protocol.AppendLine(SecurityElement.Escape(NewLangExamplesForBDD.LynchShavit(N)));
            protocol.AppendLine("</Declaration> <Processes /> <Property_Automata /> </TA>");

            return protocol.ToString();
        }

        /// <summary>
        /// Wraps NewLangExamplesForBDD.CSMACD(N, sigma, lambda); sigma and lambda go through
        /// without any check in this method.
        /// </summary>
        public static string CSMACD(int N, int sigma, int lambda)
        {
            StringBuilder protocol = new StringBuilder();

            protocol.AppendLine("<TA> <Declaration>");
            protocol.AppendLine(SecurityElement.Escape(NewLangExamplesForBDD.CSMACD(N, sigma, lambda)));
            protocol.AppendLine("</Declaration> <Processes /> <Property_Automata /> </TA>");

            return protocol.ToString();
        }

        /// <summary>
        /// Builds N interleaved Viking processes that share one Torch process and the boolean L.
        /// Time becomes CrossingTime, the smallest clock value at which a Viking that took the
        /// torch may release it.
        /// </summary>
        public static string Viking(int N, int Time)
        {
            StringBuilder protocol = new StringBuilder();

            protocol.AppendLine("<TA>");
            protocol.AppendLine("  <Declaration>#define CrossingTime " + Time + ";");
            protocol.AppendLine("#define N " + N + ";");
            protocol.AppendLine("");
            // take and release are plain channels. Viking sends on them (take!, release!) and
            // Torch receives (take?, release?), which ties each crossing step to the torch's
            // state.
            protocol.AppendLine("channel take;");
            protocol.AppendLine("channel release;");
            protocol.AppendLine("");
            // Vikings may take the torch from Unsafe only while L holds and from Safe only while
            // !L holds, and only Torch's final release changes L.
            protocol.AppendLine("var L = true; //Torch on the unsafe side");
            protocol.AppendLine("");
            // Torch runs once beside N Viking instances; Viking() gets no argument because its
            // Parameter "$y" names only the clock y.
            protocol.AppendLine("System = Torch ||| (|||m :{0..N-1} @ Viking());");
            protocol.AppendLine("");
            protocol.AppendLine("#define goal (false);");
            protocol.AppendLine("");
            protocol.AppendLine("#assert System reaches goal;</Declaration>");
            protocol.AppendLine("  <Processes>");
            // Each Viking cycles Unsafe, State 2, Safe, State 4, back to Unsafe; State 2 and State
            // 4 are the crossings between taking and releasing the torch.
            protocol.AppendLine("    <Process Name=\"Viking\" Parameter=\"$y\" Zoom=\"1\" StateCounter=\"5\">");
            protocol.AppendLine("      <States>");
            protocol.AppendLine("        <State Name=\"State 2\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"5.88\" Y=\"1.79\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"6.2\" Y=\"1.61\" Width=\"0.5\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            protocol.AppendLine("        <State Name=\"State 4\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"3.58\" Y=\"3.99\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"3.38\" Y=\"4.29\" Width=\"0.5\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            // Unsafe is every Viking's initial state; none of the four states has an invariant, so
            // a Viking may stay in any of them indefinitely.
            protocol.AppendLine("        <State Name=\"Unsafe\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"3.58\" Y=\"1.79\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"2.3\" Y=\"1.8\" Width=\"0.5\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            protocol.AppendLine("        <State Name=\"Safe\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"5.88\" Y=\"3.99\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"6.2\" Y=\"4\" Width=\"0.3\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            protocol.AppendLine("      </States>");
            protocol.AppendLine("      <Links>");
            // Taking the torch from Unsafe needs L and resets y, so y then measures time since the
            // take.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>Unsafe</From>");
            protocol.AppendLine("          <To>State 2</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>take!</Event>");
            protocol.AppendLine("          <ClockGuard>");
            protocol.AppendLine("          </ClockGuard>");
            protocol.AppendLine("          <Guard>L</Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>y</ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"4.1\" Y=\"1.6\" Width=\"1.4\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // With Time = 5, a Viking that took the torch at y = 0 may release it at any y >= 5
            // and reach Safe; no upper bound applies because State 2 has no invariant.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>State 2</From>");
            protocol.AppendLine("          <To>Safe</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>release!</Event>");
            protocol.AppendLine("          <ClockGuard>y &gt;= CrossingTime</ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>");
            protocol.AppendLine("          </ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"6\" Y=\"3\" Width=\"2.5\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // The return trip mirrors the outward one but needs !L, meaning the torch has been
            // flipped to the Safe side.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>Safe</From>");
            protocol.AppendLine("          <To>State 4</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>take!</Event>");
            protocol.AppendLine("          <ClockGuard>");
            protocol.AppendLine("          </ClockGuard>");
            protocol.AppendLine("          <Guard>!L</Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>y</ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"4.1\" Y=\"4.3\" Width=\"1.516803\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // Releasing once y >= CrossingTime brings the Viking back to Unsafe, closing its
            // cycle.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>State 4</From>");
            protocol.AppendLine("          <To>Unsafe</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>release!</Event>");
            protocol.AppendLine("          <ClockGuard>y &gt;= CrossingTime</ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>");
            protocol.AppendLine("          </ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"1.2\" Y=\"2.9\" Width=\"2.5\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            protocol.AppendLine("      </Links>");
            protocol.AppendLine("    </Process>");
            // Torch has Parameter "$", so it has no parameter and no clock, and none of its links
            // carries a clock guard or reset.
            protocol.AppendLine("    <Process Name=\"Torch\" Parameter=\"$\" Zoom=\"1\" StateCounter=\"5\">");
            protocol.AppendLine("      <States>");
            // Free is Torch's idle state and its initial state.
            protocol.AppendLine("        <State Name=\"Free\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"2.7\" Y=\"2.6\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"2.6\" Y=\"2.4\" Width=\"0.3\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            protocol.AppendLine("        <State Name=\"Two\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"7\" Y=\"2.86\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"7.4\" Y=\"3\" Width=\"0.3\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            protocol.AppendLine("        <State Name=\"One\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"4.8\" Y=\"3.9\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"4.7\" Y=\"4.2\" Width=\"0.3\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            protocol.AppendLine("        <State Name=\"State 2\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"4.8\" Y=\"1.6\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"4.6\" Y=\"1.3\" Width=\"0.5\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            protocol.AppendLine("      </States>");
            protocol.AppendLine("      <Links>");
            // The first take? moves Torch from Free to State 2, which stands for one holder.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>Free</From>");
            protocol.AppendLine("          <To>State 2</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>take?</Event>");
            protocol.AppendLine("          <ClockGuard>");
            protocol.AppendLine("          </ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>");
            protocol.AppendLine("          </ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"3.6\" Y=\"1.8\" Width=\"0.4\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // A second take? while in State 2 moves to Two. Neither Two nor One has a take? link,
            // so at most two Vikings hold the torch at once.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>State 2</From>");
            protocol.AppendLine("          <To>Two</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>take?</Event>");
            protocol.AppendLine("          <ClockGuard>");
            protocol.AppendLine("          </ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>");
            protocol.AppendLine("          </ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"5.6\" Y=\"1.9\" Width=\"0.4\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // This link has no event. It lets Torch move from State 2 to One without a second
            // taker, so a single Viking can cross alone; State 2 itself has no release? link, so a
            // lone holder's release is only accepted after this step.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>State 2</From>");
            protocol.AppendLine("          <To>One</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>");
            protocol.AppendLine("          </Event>");
            protocol.AppendLine("          <ClockGuard>");
            protocol.AppendLine("          </ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>");
            protocol.AppendLine("          </ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"4.6\" Y=\"2.7\" Width=\"0.2470963\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // From Two, the first release? leaves one holder and moves to One.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>Two</From>");
            protocol.AppendLine("          <To>One</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>release?</Event>");
            protocol.AppendLine("          <ClockGuard>");
            protocol.AppendLine("          </ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>");
            protocol.AppendLine("          </ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"5.8\" Y=\"3.7\" Width=\"0.6\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // The last release? returns to Free and flips L. Trace with L = true: Vikings A and B
            // at Unsafe both take (Free, State 2, Two), each waits until y >= CrossingTime, both
            // release (Two, One, Free), and L becomes false, so the next take must come from a
            // Viking at Safe. A single taker goes Free, State 2, One, Free, which also flips L
            // once.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>One</From>");
            protocol.AppendLine("          <To>Free</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>release?</Event>");
            protocol.AppendLine("          <ClockGuard>");
            protocol.AppendLine("          </ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>L = !L;</Program>");
            protocol.AppendLine("          <ClockReset>");
            protocol.AppendLine("          </ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"2.9\" Y=\"3.5\" Width=\"1.2\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            protocol.AppendLine("      </Links>");
            protocol.AppendLine("    </Process>");
            protocol.AppendLine("  </Processes>");
            // Property_Automata is empty; the only property is the reachability assertion in the
            // Declaration.
            protocol.AppendLine("  <Property_Automata />");
            protocol.AppendLine("</TA>");

            return protocol.ToString();
        }

        /// <param name="N">NumTrain</param>
        public static string Railways(int N)
        {
            // Builds a railway model for N trains. Each Train(z) runs Safe, Appr, then either
            // Cross directly or Stop, Start, Cross, and back to Safe, all on clock c. One Gate
            // process keeps the approaching trains in arrival order in queue and count, tells
            // later arrivals to stop, and releases them in that order. Gate's states and links are
            // generated once per train index, so its graph grows linearly with N.
            StringBuilder protocol = new StringBuilder();

            protocol.AppendLine("<TA>");
            protocol.AppendLine("  <Declaration>//number of trains");
            protocol.AppendLine("#define N " + N + ";");
            // T is fixed at 4, not taken from an argument, and every Train bound is a multiple of
            // it: Start invariant c <= 60, Appr invariant c <= 80, stop accepted only while c <=
            // 40, crossing from Appr at c >= 40 and from Start at c >= 28, Cross invariant c <=
            // 20, leaving at c >= 12.
            protocol.AppendLine("#define T 4;");
            protocol.AppendLine("");
            // queue[k] holds the index of the k-th queued train and count is the number of entries
            // in use, kept within 0..N by its declared range; Gate treats queue[0] as the head,
            // the train that owns the crossing or is next to go.
            protocol.AppendLine("var queue[N]:{0..N-1};");
            protocol.AppendLine("var count:{0..N};");
            protocol.AppendLine("");
            // Each channel is an array with one entry per train, so Gate and Train(z) synchronize
            // only on entry z.
            protocol.AppendLine("channel appr[N];");
            protocol.AppendLine("channel go[N];");
            protocol.AppendLine("channel leave[N];");
            protocol.AppendLine("channel stop[N];");
            protocol.AppendLine("");
            // Train(z) passes z as Train's parameter i, which selects its channel entries appr[i],
            // stop[i], go[i] and leave[i].
            protocol.AppendLine("System = Gate ||| (||| z:{0..N-1}@Train(z));");
            protocol.AppendLine();
            protocol.AppendLine();
            protocol.AppendLine("#define goal (false);");
            protocol.AppendLine("#assert System reaches goal;");
            protocol.AppendLine("");
            protocol.AppendLine("</Declaration>");
            protocol.AppendLine("  <Processes>");
            // Parameter "i$c": i is the train index, and c is the clock reset on each move into
            // Appr, Start and Cross.
            protocol.AppendLine("    <Process Name=\"Train\" Parameter=\"i$c\" Zoom=\"1\" StateCounter=\"6\">");
            protocol.AppendLine("      <States>");
            // Start is entered from Stop after go[i]? and must be left by c = 15 * T; its only
            // exit, to Cross, opens at c = 7 * T.
            protocol.AppendLine("        <State Name=\"Start\" Init=\"False\" Invariant=\"c &lt;= 15 * T\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"4.82\" Y=\"3.18\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"5.2\" Y=\"3.2\" Width=\"1.2\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            // Appr must be left by c = 20 * T. A train can be stopped while c <= 10 * T and
            // otherwise crosses on its own once c >= 10 * T.
            protocol.AppendLine("        <State Name=\"Appr\" Init=\"False\" Invariant=\"c &lt;= 20 * T\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"2.92\" Y=\"3.18\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"1.5\" Y=\"3.2\" Width=\"1.2\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            protocol.AppendLine("        <State Name=\"Cross\" Init=\"False\" Invariant=\"c &lt;= 5 * T\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"4.82\" Y=\"1.58\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"5.12\" Y=\"1.58\" Width=\"1.2\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            // Safe is the initial state and has no invariant, so a train may wait there as long as
            // it likes before approaching.
            protocol.AppendLine("        <State Name=\"Safe\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"2.92\" Y=\"1.58\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"2.42\" Y=\"1.58\" Width=\"0.3\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            // Stop has no invariant and its only exit is go[i]?, so a stopped train waits until
            // Gate releases it.
            protocol.AppendLine("        <State Name=\"Stop\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"3.92\" Y=\"4.18\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"3.92\" Y=\"4.48\" Width=\"0.3\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            protocol.AppendLine("      </States>");
            protocol.AppendLine("      <Links>");
            // appr[i]! pairs with Gate's appr[z]? for z = i and restarts c for the Appr bounds.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>Safe</From>");
            protocol.AppendLine("          <To>Appr</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>appr[i]!</Event>");
            protocol.AppendLine("          <ClockGuard>");
            protocol.AppendLine("          </ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>c</ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"1.5\" Y=\"2.2\" Width=\"1.5\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // Stopping is allowed only in the first 10 * T units after approaching; after that
            // only the Cross link applies.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>Appr</From>");
            protocol.AppendLine("          <To>Stop</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>stop[i]?</Event>");
            protocol.AppendLine("          <ClockGuard>c &lt;= 10 * T</ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>");
            protocol.AppendLine("          </ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"1.6\" Y=\"4\" Width=\"1.9\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // Without a stop the train crosses by itself once c >= 10 * T, restarting c for the
            // Cross bounds; at exactly c = 10 * T both this link and the stop link are enabled.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>Appr</From>");
            protocol.AppendLine("          <To>Cross</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>");
            protocol.AppendLine("          </Event>");
            protocol.AppendLine("          <ClockGuard>c &gt;= 10 * T</ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>c</ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"3.12\" Y=\"2.38\" Width=\"2.5\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // go[i]? from Gate restarts c, so the Start bounds count from the moment of release.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>Stop</From>");
            protocol.AppendLine("          <To>Start</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>go[i]?</Event>");
            protocol.AppendLine("          <ClockGuard>");
            protocol.AppendLine("          </ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>c</ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"4.6\" Y=\"3.8\" Width=\"1.4\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // Leaving needs at least 3 * T in Cross and tells Gate through leave[i]!, which is
            // what lets Gate drop this train from its queue.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>Cross</From>");
            protocol.AppendLine("          <To>Safe</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>leave[i]!</Event>");
            protocol.AppendLine("          <ClockGuard>c &gt;= 3 * T</ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>");
            protocol.AppendLine("          </ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"3.1\" Y=\"1.2\" Width=\"1.9\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            // A released train reaches Cross between 7 * T and 15 * T units after entering Start.
            protocol.AppendLine("        <Link>");
            protocol.AppendLine("          <From>Start</From>");
            protocol.AppendLine("          <To>Cross</To>");
            protocol.AppendLine("          <Select>");
            protocol.AppendLine("          </Select>");
            protocol.AppendLine("          <Event>");
            protocol.AppendLine("          </Event>");
            protocol.AppendLine("          <ClockGuard>c &gt;= 7 * T</ClockGuard>");
            protocol.AppendLine("          <Guard>");
            protocol.AppendLine("          </Guard>");
            protocol.AppendLine("          <Program>");
            protocol.AppendLine("          </Program>");
            protocol.AppendLine("          <ClockReset>c</ClockReset>");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"5\" Y=\"2.6\" Width=\"2.5\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </Link>");
            protocol.AppendLine("      </Links>");
            protocol.AppendLine("    </Process>");
            // Gate's states are Free, Occ, and one Stop state per train; every move it makes is a
            // synchronization with some train or a queue update.
            protocol.AppendLine("    <Process Name=\"Gate\" Parameter=\"$y\" Zoom=\"1\" StateCounter=\"9\">");
            protocol.AppendLine("      <States>");
            // Free is Gate's initial state. From here it either admits the first arrival into an
            // empty queue or sends go to the head of a non-empty queue.
            protocol.AppendLine("        <State Name=\"Free\" Init=\"True\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"6.03\" Y=\"1.68\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"5.9\" Y=\"1.48\" Width=\"0.3\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");
            // Occ is the state in which a train holds the crossing; every link out of it either
            // queues a new arrival or handles the head train's leave.
            protocol.AppendLine("        <State Name=\"Occ\" Init=\"False\" Invariant=\"\" IsUrgent=\"False\" IsCommitted=\"False\" IsError=\"False\">");
            protocol.AppendLine("          <Position X=\"6.03\" Y=\"3.28\" Width=\"0.2\" />");
            protocol.AppendLine("          <Label>");
            protocol.AppendLine("            <Position X=\"6.3\" Y=\"3.38\" Width=\"0.3\" />");
            protocol.AppendLine("          </Label>");
            protocol.AppendLine("        </State>");

            // One Stop state per train, named by appending the index, so N = 3 yields Stop0, Stop1
            // and Stop2, all at the same drawing position; with N = 0 the loop emits nothing.
            // These are the only states in the file marked IsUrgent="True".
            for (int z = 0; z < N; z++)
            {
                protocol.AppendLine("        <State Name=\"Stop" + z + "\" Init=\"False\" Invariant=\"\" IsUrgent=\"True\" IsCommitted=\"False\" IsError=\"False\">");
                protocol.AppendLine("          <Position X=\"6\" Y=\"4.18\" Width=\"0.2\" />");
                protocol.AppendLine("          <Label>");
                protocol.AppendLine("            <Position X=\"5.93\" Y=\"4.48\" Width=\"0.4\" />");
                protocol.AppendLine("          </Label>");
                protocol.AppendLine("        </State>");
            }

            protocol.AppendLine("      </States>");
            protocol.AppendLine("      <Links>");

            // One go link per train: from Free, Gate releases train z only when the queue is
            // non-empty and z is at its head. The &amp;&amp; is the escaped form of && in the
            // guard text.
            for (int z = 0; z < N; z++)
            {
                protocol.AppendLine("        <Link>");
                protocol.AppendLine("          <From>Free</From>");
                protocol.AppendLine("          <To>Occ</To>");
                protocol.AppendLine("          <Select>");
                protocol.AppendLine("          </Select>");
                protocol.AppendLine("          <Event>go[" + z + "]!</Event>");
                protocol.AppendLine("          <ClockGuard>");
                protocol.AppendLine("          </ClockGuard>");
                protocol.AppendLine("          <Guard>count &gt; 0 &amp;&amp; queue[0] == " + z + "</Guard>");
                protocol.AppendLine("          <Program>");
                protocol.AppendLine("          </Program>");
                protocol.AppendLine("          <ClockReset>");
                protocol.AppendLine("          </ClockReset>");
                protocol.AppendLine("          <Nail>");
                protocol.AppendLine("            <Position X=\"4.17\" Y=\"2.53\" Width=\"0.1\" />");
                protocol.AppendLine("          </Nail>");
                protocol.AppendLine("          <Label>");
                protocol.AppendLine("            <Position X=\"0.6\" Y=\"0.5\" Width=\"2.2\" />");
                protocol.AppendLine("          </Label>");
                protocol.AppendLine("        </Link>");
            }

            // When nothing is queued, an arriving train z becomes the only entry (queue[0] = z,
            // count = 1) and Gate moves to Occ without stopping it.
            for (int z = 0; z < N; z++)
            {
                protocol.AppendLine("        <Link>");
                protocol.AppendLine("          <From>Free</From>");
                protocol.AppendLine("          <To>Occ</To>");
                protocol.AppendLine("          <Select>");
                protocol.AppendLine("          </Select>");
                protocol.AppendLine("          <Event>appr[" + z + "]?</Event>");
                protocol.AppendLine("          <ClockGuard>");
                protocol.AppendLine("          </ClockGuard>");
                protocol.AppendLine("          <Guard>count == 0</Guard>");
                protocol.AppendLine("          <Program>queue[0] = " + z + ";");
                protocol.AppendLine("count = 1;</Program>");
                protocol.AppendLine("          <ClockReset>");
                protocol.AppendLine("          </ClockReset>");
                protocol.AppendLine("          <Label>");
                protocol.AppendLine("            <Position X=\"8.3\" Y=\"0.6\" Width=\"2.9\" />");
                protocol.AppendLine("          </Label>");
                protocol.AppendLine("        </Link>");
            }

            // Only the head train's leave[z]? is accepted. Its program drops the head by shifting
            // every entry one place left and decrementing count, then Gate returns to Free to
            // serve the next train.
            for (int z = 0; z < N; z++)
            {
                protocol.AppendLine("        <Link>");
                protocol.AppendLine("          <From>Occ</From>");
                protocol.AppendLine("          <To>Free</To>");
                protocol.AppendLine("          <Select>");
                protocol.AppendLine("          </Select>");
                protocol.AppendLine("          <Event>leave[" + z + "]?</Event>");
                protocol.AppendLine("          <ClockGuard>");
                protocol.AppendLine("          </ClockGuard>");
                protocol.AppendLine("          <Guard>queue[0] == " + z + "</Guard>");
                // Append rather than AppendLine keeps the first shift assignment on the same line
                // as <Program>. For N = 3 the program reads queue[0] = queue[1]; queue[1] =
                // queue[2]; count--; and for N = 1 the loop emits no shifts, leaving only count--.
                protocol.Append("          <Program>");
                // queue[N - 1] is copied left but not cleared; any slot at or past count is
                // overwritten by the next queue[count] = z before it can become the head.
                for (int index = 0; index < N - 1; index++)
                    protocol.AppendLine("queue[" + index + "] = queue[" + (index + 1) + "];");
                protocol.AppendLine("");
                protocol.AppendLine("count--;</Program>");
                protocol.AppendLine("          <ClockReset>");
                protocol.AppendLine("          </ClockReset>");
                protocol.AppendLine("          <Nail>");
                protocol.AppendLine("            <Position X=\"8.03\" Y=\"2.48\" Width=\"0.1\" />");
                protocol.AppendLine("          </Nail>");
                protocol.AppendLine("          <Label>");
                protocol.AppendLine("            <Position X=\"11.7\" Y=\"0.6\" Width=\"3.4\" />");
                protocol.AppendLine("          </Label>");
                protocol.AppendLine("        </Link>");
            }

            // For each train, an arrival while Occ queues z at position count, increments count
            // and moves to Stop{z}, whose only exit sends stop[z]! back to Occ, so the arriving
            // train is told to stop.
            for (int z = 0; z < N; z++)
            {
                protocol.AppendLine("        <Link>");
                protocol.AppendLine("          <From>Occ</From>");
                protocol.AppendLine("          <To>Stop" + z + "</To>");
                protocol.AppendLine("          <Select>");
                protocol.AppendLine("          </Select>");
                protocol.AppendLine("          <Event>appr[" + z + "]?</Event>");
                protocol.AppendLine("          <ClockGuard>");
                protocol.AppendLine("          </ClockGuard>");
                protocol.AppendLine("          <Guard>");
                protocol.AppendLine("          </Guard>");
                // The tail is written before count++, so with count = 1 and queue[0] = 2, a new
                // arrival 0 gives queue[0] = 2, queue[1] = 0 and count = 2.
                protocol.AppendLine("          <Program>queue[count] = " + z + ";");
                protocol.AppendLine("count++;");
                protocol.AppendLine("</Program>");
                protocol.AppendLine("          <ClockReset>");
                protocol.AppendLine("          </ClockReset>");
                protocol.AppendLine("          <Nail>");
                protocol.AppendLine("            <Position X=\"5.6\" Y=\"3.78\" Width=\"0.1\" />");
                protocol.AppendLine("          </Nail>");
                protocol.AppendLine("          <Label>");
                protocol.AppendLine("            <Position X=\"2.6\" Y=\"3.5\" Width=\"2.4\" />");
                protocol.AppendLine("          </Label>");
                protocol.AppendLine("        </Link>");
                // Second link of the pair: Stop{z} sends stop[z]!, which Train(z) can receive only
                // in Appr while c <= 10 * T.
                protocol.AppendLine("        <Link>");
                protocol.AppendLine("          <From>Stop" + z + "</From>");
                protocol.AppendLine("          <To>Occ</To>");
                protocol.AppendLine("          <Select>");
                protocol.AppendLine("          </Select>");
                protocol.AppendLine("          <Event>stop[" + z + "]!</Event>");
                protocol.AppendLine("          <ClockGuard>");
                protocol.AppendLine("          </ClockGuard>");
                protocol.AppendLine("          <Guard>");
                protocol.AppendLine("          </Guard>");
                protocol.AppendLine("          <Program>");
                protocol.AppendLine("          </Program>");
                protocol.AppendLine("          <ClockReset>");
                protocol.AppendLine("          </ClockReset>");
                protocol.AppendLine("          <Nail>");
                protocol.AppendLine("            <Position X=\"6.53\" Y=\"3.78\" Width=\"0.1\" />");
                protocol.AppendLine("          </Nail>");
                protocol.AppendLine("          <Label>");
                protocol.AppendLine("            <Position X=\"6.8\" Y=\"3.5\" Width=\"0.5\" />");
                protocol.AppendLine("          </Label>");
                protocol.AppendLine("        </Link>");
            }
            // Trace with N = 3: train 2 arrives while Free (queue[0] = 2, count 1, Occ); train 0
            // arrives (queue[1] = 0, count 2, Stop0, stop[0]!, Occ); train 2 leaves (shift gives
            // queue[0] = 0, count 1, Free); go[0]! then moves train 0 from Stop to Start and Gate
            // to Occ.
            protocol.AppendLine("      </Links>");
            protocol.AppendLine("    </Process>");

            protocol.AppendLine("  </Processes>");
            protocol.AppendLine("  <Property_Automata />");
            protocol.AppendLine("</TA>");
            return protocol.ToString();
        }
        
    }
}
