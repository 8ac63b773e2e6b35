/*
 * Declares a callback type that takes an ETAThread and returns nothing.
 */
namespace PAT.TA.Assertions.EvolutionaryAbstraction
{
    public delegate void ReturnEvent(ETAThread thread);
}
