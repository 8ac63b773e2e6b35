using PAT.TA.LTS;

namespace PAT.TA.Assertions.EvolutionaryAbstraction
{
    /// <summary>
    /// The encoding used when neither the model nor the property has clocks. Without clocks an
    /// event's identity and the copied transitions carry no clock part, so the timed encoding's
    /// logic applies as is; only the encodings it creates are of this kind.
    /// </summary>
    public class LTSChromosomeEncoding : TAChromosomeEncoding
    {
        public LTSChromosomeEncoding(TimedAutomaton referenceModel)
            : base(referenceModel)
        {
        }

        public LTSChromosomeEncoding(TimedAutomaton referenceModel, TimedAutomaton componentModel)
            : base(referenceModel, componentModel)
        {
        }

        protected override TAChromosomeEncoding NewEncoding()
        {
            return new LTSChromosomeEncoding(ReferenceModel);
        }
    }
}
