
namespace JaldaTo.Valmelor_Api
{
    /// <summary>
    /// Condição para filtro
    /// </summary>
    public enum CondicaoFiltroEnum
    {
        /// <summary>
        /// No formato @1 == @2 ou IN (valores) caso informado lista valores
        /// </summary>
        Eq,

        /// <summary>
        /// No formato @1 != @2 ou NOT IN (valores) caso informado lista valores
        /// </summary>
        NEq,

        /// <summary>
        /// No formato LIKE '%valor%'
        /// /// </summary>
        Like,

        /// <summary>
        /// No formato LIKE 'valor%'
        /// /// </summary>
        LikeRight,

        /// <summary>
        /// No formato LIKE '%valor'
        /// /// </summary>
        LikeLeft,

        /// <summary>
        /// No formato @1 > @2
        /// </summary>
        Gt,

        /// <summary>
        /// No formato @1 >= @2
        /// </summary>
        GtEq,

        /// <summary>
        /// No formato @1 < @2
        /// </summary>
        Lt,

        /// <summary>
        /// No formato @1 <= @2
        /// </summary>
        LtEq,

        /// <summary>
        /// BETWEEN @1 AND @2
        /// </summary>
        Between,

        /// <summary>
        /// No formato @1 IS NULL
        /// </summary>
        EqEmpty,

        /// <summary>
        /// No formato @1 IS NOT NULL
        /// </summary>
        NEqEmpty,

        /// <summary>
        /// ROUND(@1) = ROUND(@2)
        /// </summary>
        RoundEq,

        /// <summary>
        /// ROUND(@1) != ROUND(@2)
        /// </summary>
        RoundNEq,

        /// <summary>
        /// ROUND(@1) > ROUND(@2)
        /// </summary>
        RoundGt,

        /// <summary>
        /// ROUND(@1) >= ROUND(@2)
        /// </summary>
        RoundGtEq,

        /// <summary>
        /// ROUND(@1) < ROUND(@2)
        /// </summary>
        RoundLt,

        /// <summary>
        /// ROUND(@1) <= ROUND(@2)
        /// </summary>
        RoundLtEq,
    }
}
