/*
 * Declares three internal static lookup tables from string keys to integer codes, shared within
 * the assembly.
 */
using System.Collections.Generic;

namespace COM
{
    static class ErrorConstants
    {
        internal static Dictionary<string, int> MotorStateMapping;

        internal static Dictionary<string, int> MotorSate;

        internal static Dictionary<string, int> AdditionalError;
    }
}
