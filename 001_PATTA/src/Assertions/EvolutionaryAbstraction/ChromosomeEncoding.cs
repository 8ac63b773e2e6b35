using System.Collections.Generic;

namespace PAT.TA.Assertions.EvolutionaryAbstraction
{
    /// <summary>
    /// A candidate of the genetic search, as the EvolutionEngine selects, crosses and mutates it.
    /// </summary>
    public abstract class ChromosomeEncoding
    {
        /// <summary>Fitness; higher is better, 0 rejects the candidate.</summary>
        public abstract int Evaluate();

        public abstract List<ChromosomeEncoding> CrossOver(ChromosomeEncoding wife, int option);

        /// <summary>Mutates the generation in place; may replace its entries.</summary>
        public abstract void Mutate(ChromosomeEncoding[] generation, int option);

        public abstract void Clean();

        public abstract ChromosomeEncoding RandomEncoding();

        public abstract string ShowChromosome();
    }
}
