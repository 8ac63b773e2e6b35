using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace PAT.TA.Assertions.EvolutionaryAbstraction
{

    /// <summary>
    /// This class give the generic description of the nature selection
    /// and all of the generic operations upon the chromsomes. Such as
    /// the Select, Shuffle, CrossOver, Mutate.
    /// </summary>
    public class EvolutionEngine
    {
        // Genetic Algorithm arguments
        public int GenerationUpperBound;
        public int PopulationNumber;

        // Iniitial and Intermediate generation produced by GeneticAbstractionGeneration
        // They are input to EvolutionEngine
        public ChromosomeEncoding[] InitialGeneration;
        public ChromosomeEncoding[] CurrentGeneration;
        public ChromosomeEncoding[] IntermediateGeneration;
        public ChromosomeEncoding[] NextGeneration;

        // Inputs to the system, used most frequently by several functions
        public ChromosomeEncoding ReferenceEncoding;

        // Global Best encoding on which the evaluate function is invoked
        public ChromosomeEncoding BestEncoding;

        // Adaptive Evolution related fields.
        private int SelectionOptions = 2;
        private int CrossOverOptions = 3;
        private int MutationOptions = 2;

        public EvolutionEngine(int generationUpperBound, ChromosomeEncoding[] initialPopulation, ChromosomeEncoding[] intermediateGeneration, ChromosomeEncoding referenceEncoding)
        {
            System.Diagnostics.Debug.Assert(initialPopulation != null);

            GenerationUpperBound = generationUpperBound;
            PopulationNumber = initialPopulation.Length;
            InitialGeneration = initialPopulation;
            IntermediateGeneration = intermediateGeneration;
            ReferenceEncoding = referenceEncoding;
            BestEncoding = referenceEncoding;
        }

        /// <summary>
        /// Calculate the sum of evaluate values of a gernation of chromsomes
        /// </summary>
        /// <param name="generation"></param>
        private int EvaluationSum(ChromosomeEncoding[] generation)
        {
            int sum = 0;

            for (int i = 0, j = generation.Length; i < j; i++)
            {
                sum += generation[i].Evaluate();
            }

            return sum;
        }

        /// <summary>
        /// Select method has two possible options. Option 1 uses ranking method
        /// to select best chromsomes from the generation. Option 2 uses tournament
        /// selection method which is random.
        /// </summary>
        public void Select(ChromosomeEncoding[] currentGeneration, ChromosomeEncoding[] intermediateGeneration)
        {
            Select(currentGeneration, intermediateGeneration, 1);
        }

        /// <summary>
        /// Fills intermediateGeneration in place from currentGeneration; both arrays need at least
        /// PopulationNumber entries. Slots are overwritten with shared references to encodings, not
        /// copies, so one encoding object can occupy several slots.
        /// </summary>
        public void Select(ChromosomeEncoding[] currentGeneration, ChromosomeEncoding[] intermediateGeneration, int option)
        {
            if (option == 1)
            {
                int sum = 0;
                int average = 0;

                // All encoding evaluation are saved in this list
                List<ChromosomeEncoding> sortEvaluationList = new List<ChromosomeEncoding>(PopulationNumber);

                for (int i = 0; i < PopulationNumber; i++)
                {
                    int eval = currentGeneration[i].Evaluate();
                    sortEvaluationList.Add(currentGeneration[i]);

                    sum += eval;

                    // Needs to clean before next population is sampled
                    intermediateGeneration[i].Clean();

                    // BestEncoding is replaced only on a strict improvement, so ties keep the
                    // earlier best, which starts as the reference encoding.
                    if (eval > BestEncoding.Evaluate())
                    {
                        BestEncoding = currentGeneration[i];
                    }
                }

                // Sorting highest first means the best encodings claim slots before the array
                // fills and later ones are cut off.
                sortEvaluationList.Sort(ChromosomeCompare);

                // Integer division: with a population of 10 and evaluations summing to 95, the
                // average is 9. If every evaluation is 0, or a population is given whose sum is
                // below its size, the average is raised to 1 so the divisions below stay defined.
                average = Math.Max(1, sum / PopulationNumber);
                System.Diagnostics.Debug.Assert(average > 0);

                int index = 0;

                foreach (ChromosomeEncoding encoding in sortEvaluationList)
                {
                    // Proportional copying: an encoding evaluated 23 against an average of 9 gets
                    // 23 / 9 = 2 copies with remainder 5; since 2 * 5 > 9 it is rounded up to 3.
                    // Below-average encodings get no copies.
                    int count = encoding.Evaluate() / average;
                    int remainder = encoding.Evaluate() % average;

                    if (count > 0 && 2 * remainder > average)
                    {
                        count++;
                    }

                    if (count > 0)
                    {
                        if (index + count <= PopulationNumber)
                        {
                            // Copy the exact number of encoding with current encoding
                            for (int i = 0; i < count; i++)
                            {
                                intermediateGeneration[index + i] = encoding;
                            }

                            index = index + count;
                        }
                        else
                        {
                            // Cut off from here because exceed population number
                            int diff = count - (index + count - PopulationNumber);

                            for (int i = 0; i < diff; i++)
                            {
                                intermediateGeneration[index + i] = encoding;
                            }

                            index = index + diff;

                            break;
                        }
                    }
                }

                // If still less than population number, then fill with random encodings
                if (index < PopulationNumber)
                {
                    int diff = PopulationNumber - index;

                    // Go through all the left over population and fill with random encodings
                    for (int i = 0; i < diff; i++)
                    {
                        intermediateGeneration[index + i] = ReferenceEncoding.RandomEncoding();
                    }

                    index = index + diff;
                }

                // Put reference encoding in place of the worst encoding
                intermediateGeneration[PopulationNumber - 1] = ReferenceEncoding;

                System.Diagnostics.Debug.Assert(index == PopulationNumber);
            }
            else
            {
                // A new Random is created per call; calls made close together are seeded from the
                // clock and can repeat the same sequence.
                Random random = new Random();

                for (int i = 0; i < PopulationNumber; i++)
                {
                    intermediateGeneration[i].Clean();

                    // Pick two element randomly and then put best evaluated one into next generation
                    int index1 = random.Next(0, PopulationNumber - 1);
                    int index2 = random.Next(0, PopulationNumber - 1);

                    int eval1 = currentGeneration[index1].Evaluate();
                    int eval2 = currentGeneration[index2].Evaluate();

                    if (eval1 >= eval2)
                    {
                        intermediateGeneration[i] = currentGeneration[index1];

                        if (eval1 > BestEncoding.Evaluate())
                        {
                            BestEncoding = currentGeneration[index1];
                        }
                    }
                    else
                    {
                        intermediateGeneration[i] = currentGeneration[index2];

                        if (eval2 > BestEncoding.Evaluate())
                        {
                            BestEncoding = currentGeneration[index2];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shuffle the intermediate generation and get prepared for crossing over stage.
        /// </summary>
        /// <param name="generation"></param>
        public void Shuffle(ChromosomeEncoding[] generation)
        {
            Random random = new Random();

            for (int i = 0; i < PopulationNumber; i++)
            {
                // Pick a pivot position randomly and swap the edge with that point
                int index = random.Next(0, PopulationNumber - 1);

                ChromosomeEncoding tempEncoding = generation[i];

                generation[i] = generation[index];

                generation[index] = tempEncoding;
            }
        }

        /// <summary>
        /// Cross over every single edge operation for the whole generation. Return a 
        /// new vector of next generation. The old generation remains unchanged.
        /// </summary>
        /// <param name="generation"></param>
        /// <returns></returns>
        public ChromosomeEncoding[] CrossOver(ChromosomeEncoding[] generation, int option)
        {
            ChromosomeEncoding[] nextGeneration = new ChromosomeEncoding[PopulationNumber];

            // Pairs neighbours (0,1), (2,3) and so on; with an odd PopulationNumber the last one
            // pairs with the first and keeps only its first child.
            for (int i = 0; i < PopulationNumber; i = i + 2)
            {
                ChromosomeEncoding encoding1 = generation[i];
                ChromosomeEncoding encoding2 = generation[(i + 1) % PopulationNumber];

                List<ChromosomeEncoding> nextEncodes = encoding1.CrossOver(encoding2, option);

                nextGeneration[i] = nextEncodes[0];
                if (i + 1 < PopulationNumber) nextGeneration[i + 1] = nextEncodes[1];
            }

            return nextGeneration;
        }

        /// <summary>
        /// Mutate operation always mutate one cutpoint in whole generation.
        /// To modify this function, one can create a cutpoint vector which indicates the
        /// which cutpoint needs to be changed. In the function, one update method only
        /// controls one point, while in the vector case, there may be need to update
        /// several cutpoint at the same time.
        /// </summary>
        /// <param name="generation"></param>
        public void Mutate(ChromosomeEncoding[] generation, int option)
        {
            // The whole generation is passed to the first encoding, which decides which encodings
            // are mutated.
            generation[0].Mutate(generation, option);

            // Insert reference model at last position of each next generation
            generation[generation.Length - 1] = ReferenceEncoding;
        }

        /// <summary>
        /// Evolution routine which uses all the genetic algorithm operations:
        /// Select: duplicate best evaluated encodings and leave worst ones behind
        /// Shuffle: shuffle next generation to eliminate the high possibility of
        ///  having good combination of cutpoints at higher probability positions.
        /// CrossOver: duplicate the logic and functionaliy of biologic sexual
        ///  recombination. 
        /// Mutate: duplicate the logic of genetic mutagenesis.
        /// </summary>
        /// <returns></returns>
        public ChromosomeEncoding[] Evolution()
        {
            return Evolution(GenerationUpperBound, true);
        }

        public ChromosomeEncoding[] Evolution(int generations, bool insertReference)
        {
            System.Diagnostics.Debug.Assert(InitialGeneration != null);

            CurrentGeneration = InitialGeneration; 

            // Each generation runs Select, Shuffle, CrossOver, Mutate in that order: Shuffle must
            // come after Select because Select places copies of one encoding in adjacent slots,
            // which CrossOver would otherwise pair with each other.
            for (int i = 0; i < generations; i++)
            {
                // Duplicate the structure of next generation to create an intermediate 
                // generation and move edges that are distributed well to the next generation
                Select(CurrentGeneration, IntermediateGeneration, 1);

                // Shuffle the positions of each edge in next generation
                Shuffle(IntermediateGeneration);

                // Crossover each edge in next generation with its neighbor edge
                NextGeneration = CrossOver(IntermediateGeneration, 1);

                // Mutate the edge's cut point
                Mutate(NextGeneration, 1);

                // Insert reference model at last position of next generation
                if (insertReference)
                {
                    NextGeneration[NextGeneration.Length - 1] = ReferenceEncoding;
                }

                // The next generation becomes the input of the following Select, while
                // IntermediateGeneration is reused as scratch space every round.
                CurrentGeneration = NextGeneration;
            }

            return CurrentGeneration;
        }

        /// <summary>
        /// The Adaptive Evolution takes into account different Select, Crossover and Mutate
        /// options at each iteration and can percent-correct chose a better combination of
        /// those options.
        /// </summary>
        public ChromosomeEncoding[] AdaptiveEvolution()
        {
            return AdaptiveEvolution(GenerationUpperBound, true);
        }

        public ChromosomeEncoding[] AdaptiveEvolution(int generations, bool insertReference)
        {
            System.Diagnostics.Debug.Assert(InitialGeneration != null);

            int selectionOption = 0;
            int crossOverOption = 0;
            int mutationOption = 0;

            CurrentGeneration = InitialGeneration;

            for (int i = 0; i < generations; i++)
            {
                // Duplicate the structure of next generation to create an intermediate 
                // generation and move edges that are distributed well to the next generation
                Select(CurrentGeneration, IntermediateGeneration, selectionOption + 1);

                // No tuning after the first Select; from the second generation on, the option
                // indices advance together whenever the population is doing poorly.
                if (i != 0)
                {
                    // Tune up for next iteration
                    int eval = ReferenceEncoding.Evaluate();
                    int sum = EvaluationSum(CurrentGeneration);

                    // Poor means the total evaluation is under half of what a population made
                    // entirely of reference encodings would score; for example, with 10 encodings
                    // and a reference evaluation of 8, a sum under 40 rotates all three options.
                    if (sum < eval * PopulationNumber / 2)
                    {
                        // Each index wraps within its option count, so selection cycles through 1
                        // to 2, crossover through 1 to 3, and mutation through 1 to 2 once the
                        // loop adds 1.
                        selectionOption = (selectionOption + 1) % SelectionOptions;
                        crossOverOption = (crossOverOption + 1) % CrossOverOptions;
                        mutationOption = (mutationOption + 1) % MutationOptions;
                    }
                }

                // Shuffle the positions of each edge in next generation
                Shuffle(IntermediateGeneration);

                // Crossover each edge in next generation with its neighbor edge
                NextGeneration = CrossOver(IntermediateGeneration, crossOverOption + 1);

                // Mutate the edge's cut point
                Mutate(NextGeneration, mutationOption + 1);

                // Insert reference model at last position of next generation
                if (insertReference)
                {
                    NextGeneration[NextGeneration.Length - 1] = ReferenceEncoding;
                }

                CurrentGeneration = NextGeneration;
            }

            return CurrentGeneration;
        }

        public void ShowChromosome(ChromosomeEncoding[] generation, string message)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < generation.Length; i++)
            {
                sb.Append(generation[i].ShowChromosome() + "\n");
            }

            MessageBox.Show(sb.ToString(), message);
        }

        /// <summary>
        /// Compare two chromosomes for the sake of List.Sort, ordering
        /// higher evaluated chromosomes first.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int ChromosomeCompare(ChromosomeEncoding x, ChromosomeEncoding y)
        {
            int xne = x.Evaluate();
            int yne = y.Evaluate();

            if (xne == yne)
            {
                return 0;
            }
            else if (xne < yne)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }                  
}
