
/*
 * Exposes LibDI.GlobalServiceProvider under an older name; reads and writes reach the same static
 * value.
 */
namespace JaldaTo.Configuration;

[Obsolete("Use o LibDI")]
public class LibConfiguration {
   public static IServiceProvider? GlobalServiceProvider { get => LibDI.GlobalServiceProvider; set => LibDI.GlobalServiceProvider=value; }
}
