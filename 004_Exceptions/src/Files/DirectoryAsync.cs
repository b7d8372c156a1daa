/*
 * Wraps synchronous directory calls in already-completed tasks so callers can await them. All the
 * work runs on the calling thread before the task is returned.
 */
namespace JaldaTo.Files
{
    /// <summary>Directory operations as tasks.</summary>
    public static class DirectoryAsync
    {
        /// <summary>
        /// A null or empty path answers false without touching the file system.
        /// </summary>
        public static Task<bool> ExistsAsync(string? path) => Task.FromResult(!string.IsNullOrEmpty(path) && Directory.Exists(path));

        public static Task CreateDirectoryAsync(string? path)
        {
            // A null or empty path is skipped silently. CreateDirectory also succeeds when the
            // directory already exists.
            if (!string.IsNullOrEmpty(path))
                Directory.CreateDirectory(path);
            return Task.CompletedTask;
        }

        public static Task DeleteAsync(string path, bool recursive = false)
        {
            // A missing directory is a no-op. A non-empty one still throws unless recursive is
            // true.
            if (Directory.Exists(path))
                Directory.Delete(path, recursive);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A missing directory yields an empty array instead of an exception.
        /// </summary>
        public static Task<string[]> GetFilesAsync(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly) =>
            Task.FromResult(Directory.Exists(path) ? Directory.GetFiles(path, searchPattern, searchOption) : Array.Empty<string>());
    }
}
