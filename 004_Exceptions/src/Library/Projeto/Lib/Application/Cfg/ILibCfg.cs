namespace JaldaTo
{
    /// <summary>A configuration key (see <see cref="LibCfg{T}"/>).</summary>
    public interface ILibCfg
    {
        /// <summary>
        /// Name of the setting; LibCfg builds it from the declaring type and member.
        /// </summary>
        string Key { get; }
    }
}
