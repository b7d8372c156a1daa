using System;

namespace TaldaNo
{
    /// <summary>A synchronised entity: key, active flag and last change.</summary>
    public interface IModelo
    {
        string Id { get; set; }
        /// <summary>
        /// The models shown here start with Ativo true and DateUpdated null.
        /// </summary>
        bool Ativo { get; set; }
        DateTime? DateUpdated { get; set; }
    }
}
