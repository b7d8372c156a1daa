/*
 * Attribute holding integer type codes; [TipoEnum(1, 2)] stores {1, 2}.
 */
using System;

namespace JaldaTo.Utils.Types.Enums.Atributos;

public class TipoEnumAttribute : Attribute
{
    public virtual int[] Tipos { get; set; }

    public TipoEnumAttribute(params int[] pTipos)
    {
        Tipos = pTipos;
    }
}
