using System;
using System.Collections;
using System.Text;
using System.Threading;
using PAT.Common.Classes.ModuleInterface;

namespace PAT.Common.Classes.Ultility
{
    public static class Ultility
    {
        /// <summary>The initial size of the visited-state tables of the searches.</summary>
        public const int MC_INITIAL_SIZE = 1024;

        private static readonly object SharedDataLock = new object();

        /// <summary>The items joined by ", ", e.g. "a, b, c".</summary>
        public static string PPStringList(IEnumerable list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (object item in list)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(item);
            }
            return sb.ToString();
        }

        /// <summary>Takes the lock that guards the static data of the specification being set up.</summary>
        public static void GrabSharedDataLock()
        {
            Monitor.Enter(SharedDataLock);
        }

        /// <summary>Lets the specification copy its options into the shared static data.</summary>
        public static void LockSharedData(SpecificationBase spec)
        {
            spec.LockSpecificationData();
        }

        public static void UnLockSharedData(SpecificationBase spec)
        {
            Monitor.Exit(SharedDataLock);
        }
    }

    /// <summary>An error in the model text, found while parsing it.</summary>
    public class ParsingException : Exception
    {
        public ParsingException(string message) : base(message)
        {
        }
    }
}
