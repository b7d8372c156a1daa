/*
 * Calls a client's phone. It cleans the list, then dials the only number directly or offers a
 * chooser when there are several, passing the result to ClienteService.LigarParaTelefone.
 */
using CyleRa.Components;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Entidades
{
    /// <summary>ClienteService members that ObsaRio's client list calls.</summary>
    public static class ClienteServiceTelefonesExtension
    {
        /// <summary>Calls the only number, or lets the person choose one of several.</summary>
        public static async Task LigarParaTelefones(this ClienteService pClienteService, List<string> pTelefones)
        {
            // A null list counts as empty. Blank entries are dropped and exact duplicates removed,
            // so ["", "123", "123"] leaves one number and no chooser.
            List<string> telefones = (pTelefones ?? new List<string>())
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Distinct()
                .ToList();

            if (telefones.Count == 0)
            {
                await Alert.DisplayAlert("Desculpe", "Não existe um número de telefone cadastrado.", "OK");
                return;
            }

            string telefone = telefones[0];
            if (telefones.Count > 1)
            {
                telefone = await Alert.DisplayActionSheet("Selecione o número de telefone desejado:", "Cancelar", null, telefones.ToArray());
                // The sheet can return the cancel text or null; both end without calling.
                if (string.IsNullOrEmpty(telefone) || telefone == "Cancelar")
                    return;
            }

            await pClienteService.LigarParaTelefone(telefone);
        }
    }
}
