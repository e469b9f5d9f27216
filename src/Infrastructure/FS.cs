/*
 * Static file-system helpers: a recursive directory delete that clears read-only flags and keeps
 * going past files it cannot delete, a copy that retries on I/O errors, and two functions that
 * rewrite path strings.
 */
namespace Starter.Core.Infrastructure; 

public static class FS {
    /// <summary>
    /// Returns true only when every file and subdirectory below path was removed. The directory
    /// itself is deleted only in that case, so any failure leaves the partly emptied tree in place.
    /// </summary>
    public static bool DeleteDirectory(string path, bool recursive) {
        var aggregateSuccess = true;

        // Delete subdirectories first
        if (recursive) {
            foreach (var subFolderName in Directory.GetDirectories(path)) {
                aggregateSuccess &= DeleteDirectory(subFolderName, recursive);
            }
        }

        // Don't delete any file that can't be deleted 
        // but record its failure and continue, attempting to delete other files
        foreach (var fileName in Directory.GetFiles(path)) {
            var attributes = File.GetAttributes(fileName);
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                // XOR clears only the read-only bit, because File.Delete refuses read-only files.
                File.SetAttributes(fileName, attributes ^ FileAttributes.ReadOnly);
            }

            try {
                File.Delete(fileName);
            }
            catch (Exception) {
                aggregateSuccess = false;
            }
        }

        if (aggregateSuccess) {
            Directory.Delete(path);
        }

        return aggregateSuccess;
    }

    public static void TryCopy(string source, string destination) {
        TryCopyInternal(source, destination, 0);
    }

    /// <summary>
    /// Waits 100 ms after each IOException and tries again. errCount passes 10 on the eleventh
    /// failure, so there are at most eleven attempts before that exception is rethrown. Other
    /// exception types are not retried.
    /// </summary>
    private static void TryCopyInternal(string source, string dest, int errCount) {
        try {
            File.Copy(source, dest, true);
        }
        catch (IOException) {
            errCount += 1;
            if (errCount > 10)
                throw;

            Task.Delay(100).Wait();
            TryCopyInternal(source, dest, errCount);
        }
    }

    public static string NormaizePath(string path) {
        return path.Replace('\\', Path.DirectorySeparatorChar)
            .Replace('/', Path.DirectorySeparatorChar);
    }

    /// <summary>
    /// Only a leading ~/ or ~\ is expanded: ~/docs becomes the user profile folder combined with
    /// docs. Any other path is returned unchanged.
    /// </summary>
    public static string ExpandUserProfilePath(string path) {
        if (path.StartsWith("~/") || path.StartsWith(@"~\")) {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                path[2..]);
        }

        return path;
    }
}
