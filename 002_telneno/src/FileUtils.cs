namespace telneno;

public static class FileUtils {

    /// <summary>
    /// Creates the folder and its parents when missing; a failure leaves it to the first write.
    /// </summary>
    public static void SafeCreateDir(string sPath) {
        try {
            Directory.CreateDirectory(sPath);
        } catch (Exception) { }
    }
}
