/*
 * Loads embedded manifest resources as streams or whole strings, from a given assembly or by
 * default the calling one. The string overloads read through GetStream, so lookup errors are
 * reported in one place.
 */
using System;
using System.IO;
using System.Reflection;

namespace Dev.Base
{
    public static class MResource
    {
        public static Stream GetStream(string sResourcePath) {
            // Taken here so the default is the assembly that called GetStream, not this class's
            // own.
            return MResource.GetStream(sResourcePath, Assembly.GetCallingAssembly());
        }
        public static Stream GetStream(string sResourcePath, Assembly oAssembly) {
            if (oAssembly == null) { oAssembly = Assembly.GetCallingAssembly(); }

            try {
                return oAssembly.GetManifestResourceStream(sResourcePath);
            }
            catch (Exception e) {
                // The failure is reported to MError.Process with the path and assembly name, then
                // rethrown unchanged.
                MError.Process(e, "Resource Not Found: {0} [Assembly={1}]", sResourcePath, oAssembly.FullName);
                throw;
            }
        }

        public static string GetString(string sResourcePath) {
            return MResource.GetString(sResourcePath, Assembly.GetCallingAssembly());
        }
        public static string GetString(string sResourcePath, Assembly oAssembly) {
            // Disposing the reader closes the resource stream once the full text is read.
            using(var sr = new StreamReader(MResource.GetStream(sResourcePath, oAssembly))) {
                return sr.ReadToEnd();
            }
        }
    }

}
