/*
 * A one-member enum, Ignore = 1, named like Newtonsoft.Json's null-handling option.
 */
namespace JaldaTo.Json.NewtonsoftMigrate
{
    public enum NullValueHandling
    {
        Ignore = 1
    }
}
