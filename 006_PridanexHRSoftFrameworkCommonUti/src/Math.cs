/*
 * Computes n factorial by repeated multiplication; any n of zero or less gives 1, and results
 * above n = 12 exceed int range.
 */
namespace Pridanex.HRSoft.Framework.Common.Utils
{
    public static class Math
    {
        public static int Faculty(int n)
        {
            var x = 1;
            for (var i = 1; i <= n; i++)
            {
                x *= i;
            }
            return x;
        }
    }
}
