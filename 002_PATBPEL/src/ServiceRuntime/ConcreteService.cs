using System;
using System.Linq;
using PAT.BPEL.ServiceSimulation; //refer the Simuator

namespace PAT.BPEL.ServiceRuntime
{
    /// <summary>
    /// Simulated concrete service whose response time is drawn around a stipulated value.
    /// </summary>
    public class ConcreteService
    {
        public double StipulatedResponseTime;
        public int CurrentResponseTime;
        /// <summary>
        /// Fraction of calls that fall within the stipulated time. At 0.9, about 9 in 10 draws fall
        /// in [0, stipulated).
        /// </summary>
        public static double ResponseTimeConformance = 0.9;
        /// <summary>
        /// Width of the slow band above the stipulated time. With a stipulated 100, a
        /// non-conforming draw falls in [100, 1100).
        /// </summary>
        public static double ExceedThreshold = 1000;
   
        //for each subsequent call on the service
        public void DecideNewAttrs(){
            CurrentResponseTime = DecideResponseTime();       
        }

        //init with stipulat attr
        public ConcreteService(double stipulatedResponseTime)
        {
            StipulatedResponseTime = stipulatedResponseTime;
        }
        
        public double ResponseTime { get { return StipulatedResponseTime; } }

        //创建默认具体服务
        public static ConcreteService GetDefaultConcreteService()
        {
            ConcreteService cs = new ConcreteService(1);
            return cs;
        }


        //decide the probability for 90% of the values conforming to the stipulated values
        //Response times vary over time
        private static bool ResponseTimeConform()
        {
            // Shares the simulator's single Random, so runs with one seed repeat.
            Random r = Simulator.rand; //get common Random value from simulation
            if (r.NextDouble() <= ResponseTimeConformance)
                return true;
            else return false;
        }

        //因为这里的返回值是基于服务标称值的, 所以结果不会是负数, 如果考虑一定幅度下限为负的情况, 则可以预期结果为负, 本模拟器不考虑负的情况
        public int DecideResponseTime()
        {
            if (ResponseTimeConform())
                return (int)GetRandomNumber(0,ResponseTime); //最快的情况可以认为时间为0
            else
                return (int)GetRandomNumber(ResponseTime, ResponseTime + ExceedThreshold);
        }

        public static int DecideResponseTime(int responseTimeUpperBound, bool noConformCheck)
        {
            // noConformCheck forces the conforming range and skips the random draw for
            // conformance.
            if (noConformCheck || ResponseTimeConform())
                return (int)GetRandomNumber(0, responseTimeUpperBound); //最快的情况可以认为时间为0
            else
                return (int)GetRandomNumber(responseTimeUpperBound, responseTimeUpperBound + ExceedThreshold);
        }
        public static int DecideResponseTime(int responseTimeUpperBound)
        {
           return DecideResponseTime(responseTimeUpperBound, false);
        }
        

        private static double GetRandomNumber(double minimum, double maximum)
        {
            Random r = Simulator.rand; //get common Random value from simulation
            return r.NextDouble() * (maximum - minimum) + minimum;
        }
    }
}
