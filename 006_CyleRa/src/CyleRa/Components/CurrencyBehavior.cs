namespace CyleRa.Components
{
    /// <summary>Valor monetario: duas casas decimais (o simbolo da moeda fica num complemento ao lado).</summary>
    public class CurrencyBehavior : NumericBehavior
    {
        public CurrencyBehavior()
        {
            Decimais = 2;
        }
    }
}
