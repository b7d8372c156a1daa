using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyleRa.Components
{
    /// <summary>Itens do menu lateral (SideMenuListPage); cada aplicacao fornece a sua lista.</summary>
    public interface ISideMenuList
    {
        List<SideMenuItem> GetListMenus();
    }

    /// <summary>Reconhecimento de voz da plataforma; devolve o texto falado ou null.</summary>
    public interface ISpeechToText
    {
        Task<string> StartSpeechToText(string fraseInformativa);
    }

    /// <summary>Behavior que converte o valor dos bindings feitos pelo BindingExtension.</summary>
    public interface ICustomBaseBehavior
    {
        object BindConverter(object valor, string propertyName);

        object BindConverterBack(object valor, string propertyName);
    }
}
