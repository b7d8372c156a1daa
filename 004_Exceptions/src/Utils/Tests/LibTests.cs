/*
 * Static flag reported by InTests; it stays false until something sets _InTests.
 */
namespace JaldaTo.Utils.Tests;

public class LibTests
{
    public static bool _InTests { get; set; }

    public static bool InTests()
    {
        return _InTests;
    }
}
