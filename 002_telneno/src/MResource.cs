/*
 * Reads manifest resources embedded in an assembly, as a stream or as whole text; the one-argument
 * overloads pass on their caller's assembly.
 */
using System.Reflection;


namespace telneno;

public static class MResource {
    public static Stream GetStream(string sResourcePath) {
        return GetStream(sResourcePath, Assembly.GetCallingAssembly());
    }

    public static Stream GetStream(string sResourcePath, Assembly oAssembly) {

        // A null assembly resolves to the caller of this overload, which is MResource's own
        // assembly when reached through GetString.
        if (oAssembly == null) { oAssembly = Assembly.GetCallingAssembly(); }

        return oAssembly.GetManifestResourceStream(sResourcePath);
    }

    public static string GetString(string sResourcePath) {
        return GetString(sResourcePath, Assembly.GetCallingAssembly());
    }

    public static string GetString(string sResourcePath, Assembly oAssembly) {

        using (var pSreamReader = new StreamReader(GetStream(sResourcePath, oAssembly))) {

            return pSreamReader.ReadToEnd();
        }
    }

}
