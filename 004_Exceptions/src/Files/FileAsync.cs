/*
 * Offers file checks, reads, deletion and copying as tasks. Only the reads and the copy do
 * asynchronous I/O; the check and the delete complete synchronously.
 */
namespace JaldaTo.Files
{
    /// <summary>File operations as tasks.</summary>
    public static class FileAsync
    {
        /// <summary>
        /// Also usable as a string extension. Null or empty gives false.
        /// </summary>
        public static Task<bool> ExistsAsync(this string? path) => Task.FromResult(!string.IsNullOrEmpty(path) && File.Exists(path));

        public static Task<string[]> ReadAllLinesAsync(string path) => File.ReadAllLinesAsync(path);

        public static Task<string> ReadAllTextAsync(string path) => File.ReadAllTextAsync(path);

        public static Task DeleteAsync(this string path)
        {
            // Deleting an absent file does nothing.
            if (File.Exists(path))
                File.Delete(path);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Copies in 81920-byte buffers with async I/O. Without overwrite, an existing destination
        /// makes the FileMode.CreateNew open throw.
        /// </summary>
        public static async Task CopyAsync(string source, string dest, bool overwrite = false)
        {
            // Both streams are disposed asynchronously when the method ends, even on failure.
            await using var from = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true);
            await using var to = new FileStream(dest, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, true);
            await from.CopyToAsync(to);
        }
    }
}
