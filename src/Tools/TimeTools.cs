/*
 * Estimates the time left in a batch by scaling the elapsed time per processed item over the items
 * still to do.
 */
using System;


namespace PriveTec.ZK.StronaInternetowa.Tools
{
    public static class TimeTools
    {
        public static string CalculateTime(int counter, int MaxNumberOfItems, DateTime startTime) {
            // A zero counter is treated as one so the division below cannot be by zero.
            if (counter == 0) counter = 1;
            // Example: 5 of 20 items done after 10 s gives 10 s × 15 / 5 = 30 s remaining.
            return TimeSpan.FromTicks((DateTime.Now.Subtract(startTime).Ticks * (MaxNumberOfItems - counter)) / counter).ToString("g");
        }
    }
}
