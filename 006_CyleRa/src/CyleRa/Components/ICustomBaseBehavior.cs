namespace CyleRa.Components
{
    /// <summary>Behavior que converte o valor dos bindings feitos pelo BindingExtension.</summary>
    public interface ICustomBaseBehavior
    {
        object BindConverter(object valor, string propertyName);

        object BindConverterBack(object valor, string propertyName);
    }
}
