namespace JaldaTo.Json.NewtonsoftMigrate
{
    public enum NullValueHandling
    {
        Include = 0,
        Ignore = 1
    }
}
