/*
 * Writes plain messages and exception details (the message, any inner exception's message and the
 * stack trace) to one shared Soneta log held in a static field.
 */
using Soneta.Business;
using System;

namespace PriveTec.ZK.StronaInternetowa.Tools
{
    public static class EnovaLog
    {
        public static Log log = new Log("--==Strona Internetowa==--", true);
        public static void SaveToEnovaLog(Exception ex)
        {
            EnovaLog.log.WriteLine(ex.Message);
            if (ex.InnerException != null)
            {
                EnovaLog.log.WriteLine(ex.InnerException.Message);
            }
            EnovaLog.log.WriteLine(ex.StackTrace);
        }

        public static void SaveToEnovaLog(string message)
        {
            EnovaLog.log.WriteLine(message);
        }
    }
}
