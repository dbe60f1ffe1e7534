/*
 * Holds an error count and the collected error texts; Errors starts as an empty list.
 */
using System.Collections.Generic;

namespace PriveTec.ZK.StronaInternetowa.Model
{
    public class ErrorStats
    {
        public int Count { get; set; }

        public List<string> Errors { get; set; } = new List<string>();
    }
}
