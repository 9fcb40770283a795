/*
 * Assembles debug trace text from a severity level, a method, an optional event note and an
 * optional exception, and defines the severity scale.
 */
using System;
using System.Reflection;
using System.Text;
using System.Diagnostics;

namespace Dev.Base
{
    public static class MTrace
    {
        /// <summary>
        /// Calls are compiled only where DEBUG is defined, so release builds skip this work
        /// entirely.
        /// </summary>
        [Conditional("DEBUG")] public static void Debug(ETraceLevel eLevel, MethodInfo oMethodInfo, string sLocalEvent, Exception oException)
        {
            StringBuilder oMessageOut = new StringBuilder(500);

            oMessageOut.Append(eLevel.ToString());
            oMessageOut.Append(" ");
            oMessageOut.Append(oMethodInfo.ToString());
            // Null or empty event text adds nothing, not even the separator.
            if (sLocalEvent != null && sLocalEvent.Length > 0) {
                oMessageOut.Append(" : ");
                oMessageOut.Append(sLocalEvent);
            }
            if (oException != null) {
                oMessageOut.Append(oException.ToString());
            }
        }
    }

    [Obfuscation(Feature = "renaming")]
    [Serializable()]
    public enum ETraceLevel
    {
        Critical = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4,
        DiagnosticsOnly = 5
    }
}
