/*
 * Integer percentage of total reached by the step from pre to current.
 */
namespace GroupOffice.Util
{
    class MathUtil
    {
        public static int GetPercent(int current, int pre, int total)
        {
            return (int)((long)(current - pre) * 100 / total);
        }
    }
}
