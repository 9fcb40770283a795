/*
 * Assembles a trace line from the level, the method, optional event text after " : " and any
 * exception text appended directly; the Conditional attribute removes every call, its arguments
 * included, from builds without DEBUG.
 */
using System.Diagnostics;
using Dev.Base;
using System.Text;

namespace telneno;

public static class MTrace {
    [System.Diagnostics.Conditional("DEBUG")]
    public static void Debug(ETraceLevel eLevel, MethodInfo oMethodInfo, string sLocalEvent, Exception oException) {

        StringBuilder oStringBuilder = new StringBuilder(500);

        oStringBuilder.Append(eLevel.ToString());
        oStringBuilder.Append(" ");
        oStringBuilder.Append(oMethodInfo.ToString());

        if (!(string.IsNullOrEmpty(sLocalEvent))) {
            oStringBuilder.Append(" : ");
            oStringBuilder.Append(sLocalEvent);
        }

        if (oException != null) {
            oStringBuilder.Append(oException.ToString());
        }

    }

}
