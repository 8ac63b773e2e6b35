/*
 * Holds one step from a source state to a destination, with its transition and an integer level.
 */
namespace PAT.TA.LTS
{
    public class Trace
    {
        public State source = null;
        public State destination = null;
        public Transition reasonTrans = null;
        public int level = 0;
    }
}
