/*
 * Receives the registration card that CartaoCnpjPage fetches, under the API's lowercase field
 * names, and UpdateCliente copies it into a ClienteModel. Digitos, Estado and Normaliza are static
 * helpers that both this class and the page use. They strip a text to its digits, turn a state
 * abbreviation into an EstadoEnum, and fold case and accents so names can be compared. Id_Cidade
 * is set by the page before the card comes back, and UpdateCliente applies it only when it was
 * found.
 */
using JaldaTo;
using TaldaNo.Enderecos;
using TaldaNo.Pessoas;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ObsaRio.Views.Cliente
{
    /// <summary>The card as the API answers it (the Receita Federal's field names).</summary>
    public class CartaoCnpjModel
    {
        /// <summary>
        /// Fields start as "" so an absent field reads as empty. The code below still guards
        /// against null where it reads them.
        /// </summary>
        public string cnpj { get; set; } = "";
        public string nome { get; set; } = "";
        public string fantasia { get; set; } = "";
        public string abertura { get; set; } = "";
        public string situacao { get; set; } = "";
        public string porte { get; set; } = "";
        public string natureza_juridica { get; set; } = "";
        public List<CartaoCnpjAtividade> atividade_principal { get; set; } = new List<CartaoCnpjAtividade>();
        public string logradouro { get; set; } = "";
        public string numero { get; set; } = "";
        public string complemento { get; set; } = "";
        public string cep { get; set; } = "";
        public string bairro { get; set; } = "";
        public string municipio { get; set; } = "";
        public string uf { get; set; } = "";
        public string email { get; set; } = "";
        public string telefone { get; set; } = "";

        /// <summary>The app's city for municipio/uf, found by the page (not part of the card).</summary>
        public string Id_Cidade { get; set; }

        /// <summary>Copies the card into the client: company name, trade name, foundation date and the first address.</summary>
        public void UpdateCliente(ClienteModel pCliente)
        {
            // Document, name, trade name and date are overwritten only when the card has a usable
            // value, so blank card fields keep what the client already had.
            pCliente.TipoPessoa = TipoPessoaEnum.Juridica;
            if (!string.IsNullOrEmpty(cnpj))
                pCliente.Documento = Digitos(cnpj);
            if (!string.IsNullOrWhiteSpace(nome))
                pCliente.Nome = nome.Trim().ToUpper();
            if (!string.IsNullOrWhiteSpace(fantasia))
                pCliente.Fantasia = fantasia.Trim().ToUpper();
            // Only the exact dd/MM/yyyy form is parsed; any other text leaves Nascimento
            // unchanged.
            if (DateTime.TryParseExact(abertura ?? "", "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dataAbertura))
                pCliente.Nascimento = dataAbertura;

            // Only the first address is updated. A client with no address gets a new Comercial
            // one.
            ClienteEnderecoModel endereco = pCliente.Enderecos.FirstOrDefault();
            if (endereco == null)
            {
                endereco = new ClienteEnderecoModel { Tipo = TipoEnderecoEnum.Comercial };
                pCliente.Enderecos.Add(endereco);
            }

            // Unlike the name fields, these address fields are overwritten even when the card is
            // blank. An empty cep gives "".
            endereco.Cep = Digitos(cep);
            endereco.Logradouro = logradouro?.Trim().ToUpper() ?? "";
            // A numero of "123A" becomes "123", which parses to 123. A numero of "S/N" becomes "",
            // which fails TryParse and gives 0.
            endereco.Numero = int.TryParse(Digitos(numero), out int numeroEndereco) ? numeroEndereco : 0;
            endereco.Complemento = complemento?.Trim().ToUpper() ?? "";
            endereco.Bairro = bairro?.Trim().ToUpper() ?? "";

            // Estado and city are set only when the card's uf is a known state and the page found
            // a matching city; otherwise the address keeps its own.
            EstadoEnum? estado = Estado(uf);
            if (estado != null)
                endereco.Estado = estado.Value;
            if (!string.IsNullOrEmpty(Id_Cidade))
                endereco.Id_Cidade = Id_Cidade;

            // Only the part before the first '/' is used. Eleven digits go to Celular and any
            // other non-empty length goes to Telefone, so a 10-digit number lands in Telefone.
            string telefonePrincipal = Digitos((telefone ?? "").Split('/').FirstOrDefault());
            if (telefonePrincipal.Length == 11)
                endereco.Celular = telefonePrincipal;
            else if (telefonePrincipal.Length > 0)
                endereco.Telefone = telefonePrincipal;

            // Existing emails are compared case-insensitively against the trimmed card email, so
            // the same address is never added twice. New emails are stored in lower case.
            if (!string.IsNullOrWhiteSpace(email) && !endereco.Emails.Any(e => string.Equals(e.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)))
                endereco.Emails.Add(new EmailModel { Email = email.Trim().ToLower() });
        }

        /// <summary>
        /// A null input gives "". "12.345-678" gives "12345678".
        /// </summary>
        public static string Digitos(string pTexto)
        {
            return new string((pTexto ?? "").Where(char.IsDigit).ToArray());
        }

        public static EstadoEnum? Estado(string pUf)
        {
            // A numeric text can also parse into the enum. IsDefined rejects such values unless
            // they match a real member, and any rejected input gives null.
            return Enum.TryParse(pUf?.Trim().ToUpper() ?? "", out EstadoEnum estado) && Enum.IsDefined(typeof(EstadoEnum), estado) ? estado : (EstadoEnum?)null;
        }

        public static string Normaliza(string pTexto)
        {
            // FormD splits an accented letter into its base letter plus combining marks, and the
            // filter drops the marks. "São Paulo" becomes "SAO PAULO".
            string decomposto = (pTexto ?? "").Trim().ToUpperInvariant().Normalize(NormalizationForm.FormD);
            return new string(decomposto.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
        }
    }
}
