using System.Collections.Generic;

namespace CyleRa.Components
{
    /// <summary>Itens do menu lateral (SideMenuListPage); cada aplicacao fornece a sua lista.</summary>
    public interface ISideMenuList
    {
        /// <summary>
        /// Each application returns its own full list of menu entries.
        /// </summary>
        List<SideMenuItem> GetListMenus();
    }
}
