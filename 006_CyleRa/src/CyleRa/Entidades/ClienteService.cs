/*
 * Manages client records: it cleans and checks a client before saving it to the local database,
 * sends a pending client to the server and swaps the local copy for the server's reply, and opens
 * email, phone, map and WhatsApp actions on the device. InsertOrUpdate marks the record with
 * RegistroPendente before saving, and EnviaRegistroApi later posts that record. After the post,
 * EnviaRegistroApi re-points the client's representative links and pending orders to the Id the
 * server returned. Each database method opens its own context from DBContextFactory.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils.HttpClients;

using CyleRa.DataBase;
using CyleRa.Util;
using CyleRa.Services;

using NordaNor;

using TaldaNo;
using TaldaNo.Pessoas;
using TaldaNo.Pessoas.Validacoes;
using TaldaNo.Enderecos;
using TaldaNo.Pedidos;
using TaldaNo.Configuracoes;
using TaldaNo.Validacoes;

using Xamarin.Essentials;
using Xamarin.Forms.OpenWhatsApp;
using TaldaNo.Produtos;
using Xamarin.Forms;

namespace CyleRa.Entidades
{
    public class ClienteService : PessoaService<ClienteModel>
    {
        private readonly ClienteValidator ClienteValidator;
        public ClienteService
        (
            IServiceProvider pServiceProvider,
            ClienteValidator pClienteValidator
        ) : base(pServiceProvider)
        {
            ClienteValidator = pClienteValidator;
        }
        /// <summary>
        /// The new model is attached to a fresh context so that context tracks it, and it is
        /// returned without being saved.
        /// </summary>
        public async Task<ClienteModel> NewCliente()
        {
            DBContext dBContext = DBContextFactory.NewDBContext();

            ClienteModel clienteModel = new ClienteModel();
            dBContext.Cliente.Attach(clienteModel);
            return clienteModel;
        }

        public async Task InsertOrUpdate(ClienteModel pCliente, bool inclusao = false)
        {
            DBContext dbContext = DBContextFactory.NewDBContext();

            // Addresses with an empty Cep are dropped, and empty email entries inside each kept
            // address are removed, so blank form rows never reach validation or the database.
            pCliente.Enderecos = pCliente
                .Enderecos
                .Where(e => !e.Cep.IsEmpty())
                .Select(e =>
                {
                    e.Emails = e.Emails
                        .Where(a => !a.IsEmpty())
                        .ToObservableCollection();
                    return e;
                })
                .ToObservableCollection();
            // Contacts are filtered the same way, keyed on an empty Nome instead of Cep.
            pCliente.Contatos = pCliente
                .Contatos
                .Where(e => !e.Nome.IsEmpty())
                .Select(e =>
                {
                    e.Emails = e.Emails
                        .Where(a => !a.IsEmpty())
                        .ToObservableCollection();
                    return e;
                })
                .ToObservableCollection();

            // Each remaining address must have a city, and its Estado must match that city's
            // state; a city Id not found in the database yields null and fails the comparison.
            await pCliente.Enderecos.ForEachAsync(async endereco =>
            {
                if (string.IsNullOrEmpty(endereco.Id_Cidade))
                    throw new ValmelorException("Há um endereço sem uma cidade informada!");

                CidadeModel cidade = await dbContext.Cidade.GetAsync(endereco.Id_Cidade);
                if (endereco.Estado != cidade?.Estado)
                    throw new ValmelorException("Há um endereço sem uma cidade informada!");
            });

            // The duplicate-document check runs only on insert with a non-empty document, so an
            // update never collides with its own stored row.
            if (inclusao && !pCliente.Documento.IsEmpty())
            {
                if (await dbContext.Cliente.AnyAsync(cliente => cliente.Documento == pCliente.Documento))
                {
                    throw new ValmelorException($"Cliente com documento {pCliente.DocumentoComMascara} já está cadastrado!");
                }
            }

            await ClienteValidator.ValidateAndThrowAsync(pCliente);
            // Saved records are flagged pending so they can later be picked up for sending by
            // EnviaRegistroApi.
            pCliente.RegistroPendente = true;
            if (inclusao)
                dbContext.Cliente.Add(pCliente);
            else
                dbContext.Cliente.Update(pCliente);
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// A caller may pass an HttpClient to reuse it across several sends; otherwise a new one is
        /// built.
        /// </summary>
        public async Task EnviaRegistroApi(string pIdCliente, HttpClient pHttpClient = null)
        {
            DBContext dbContext = DBContextFactory.NewDBContext(true);
            HttpClient httpClient = pHttpClient ?? await LibHttpApi.NewClient();

            ClienteModel registroLocal = await dbContext.Cliente.GetClienteForEnvioAPI(dbContext, pIdCliente);

            if (registroLocal is null)
            {
                throw new Exception($"Cliente com ID {pIdCliente} não encontrado!");
            }

            ClienteModel registroApi;
            try
            {
                registroApi = await httpClient.PostAsync<ClienteModel, ClienteModel>("mobile/cliente", registroLocal);
            }
            catch (Exception ex)
            {
                throw ValmelorException.CreateInstance(ex, $"Não foi possível enviar o cliente com documento {registroLocal.DocumentoComMascara} para o Servidor", false);
            }

            // When the server assigns a different Id, representative links still pointing at the
            // local Id are rewritten on tracked entities, so the next SaveChangesAsync stores them
            // along with the client swap.
            if (registroLocal.Id != registroApi.Id)
            {
                await dbContext.ClienteRepresentante
                    .AsTracking()
                    .Where(clienteRepresentante => clienteRepresentante.Id_Cliente == registroLocal.Id)
                    .ForEachAsync(clienteRepresentante => clienteRepresentante.Id_Cliente = registroApi.Id ?? "");

            }

            registroApi.DateUpdated = null;
            // The local record is replaced by the server's version, and registroLocal keeps the
            // old Id, which the order query below still needs.
            dbContext.Cliente.Remove(registroLocal);
            dbContext.Cliente.Add(registroApi);
            await dbContext.SaveChangesAsync();

            // Only pending orders of the old client Id are moved to the new Id.
            await dbContext.PedidoFV
                .AsTracking()
                .Where(pedido => pedido.Id_Cliente == registroLocal.Id)
                .ApenasPendentes()
                .ForEachAsync(pedido =>
                {
                    pedido.Id_Cliente = registroApi.Id ?? "";

                    ClienteEnderecoModel enderecoLocal = registroLocal
                        .Enderecos
                        .FirstOrDefault(e => e.Id == pedido.Id_EnderecoEntrega);

                    if (enderecoLocal != null)
                    {
                        // A delivery address is matched first by Id, then by trimmed Cep plus
                        // Numero; for example, a local address "01000-000 " number 10 matches a
                        // server address "01000-000" number 10. With no match the order's address
                        // becomes an empty string.
                        ClienteEnderecoModel endereco = registroApi
                            .Enderecos
                            .FirstOrDefault(e => e.Id == enderecoLocal.Id || (e.Cep.Trim() == enderecoLocal.Cep.Trim() && e.Numero == enderecoLocal.Numero));

                        pedido.Id_EnderecoEntrega = endereco?.Id ?? "";
                    }
                });
            registroApi.DateUpdated = null;
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// A null Id returns an empty collection without a query; an unknown Id also yields an
        /// empty collection, never null.
        /// </summary>
        public async Task<ObservableCollection<ClienteEnderecoModel>> GetEnderecosCliente(string pIdCliente)
        {
            if (pIdCliente is null)
            {
                return new ObservableCollection<ClienteEnderecoModel>();
            }
            DBContext dbContext = DBContextFactory.NewDBContext();
            var cliente = await dbContext.Cliente.GetAsync(pIdCliente);
            if (cliente != null)
            {
                // Addresses are loaded explicitly because GetAsync returns the client without
                // them.
                await dbContext.Entry(cliente).Collection(c => c.Enderecos).LoadAsync();
            }
            return cliente?.Enderecos ?? new ObservableCollection<ClienteEnderecoModel>();
        }


        public async Task EnviarEmail(string email)
        {
            if (!String.IsNullOrEmpty(email))
            {
                List<string> toAddress = new List<string>() { email };
                // The compose screen is opened on the main thread with only the recipient filled
                // in; an empty address does nothing.
                await DeviceUtil.InvokeOnMainThreadAsync(() =>
                {
                    EmailMessage emailMessage = new Xamarin.Essentials.EmailMessage
                    {
                        Subject = "",
                        Body = "",
                        To = toAddress
                    };

                    return Email.ComposeAsync(emailMessage);
                });
            }
        }

        public async Task LigarParaTelefone(string telefone)
        {
            if (!String.IsNullOrEmpty(telefone))
            {
                // The dialer is queued on the main thread and not awaited, so the method returns
                // before the dialer opens.
                DeviceUtil.BeginInvokeOnMainThread(() => PhoneDialer.Open(telefone));
            }
        }

        public async Task AbrirMapa(EnderecoModel endereco, string nome = "")
        {
            // Nothing happens unless both street and city Id are set; a city missing from the
            // database is sent as an empty name.
            if (!String.IsNullOrEmpty(endereco.Logradouro) && !String.IsNullOrEmpty(endereco.Id_Cidade))
            {
                DBContext dBContext = DBContextFactory.NewDBContext();
                var cidade = await dBContext.Cidade.GetAsync(endereco.Id_Cidade);
                GeoLocalizacao geolocalizacao = new GeoLocalizacao();
                await geolocalizacao.OpenMapByAddress(endereco.Logradouro, endereco.Numero.ToString(), cidade?.Nome ?? "", endereco.Estado.ToString(), "");
            }
        }

        public async Task MensagemWhatsApp(string numeroTelefone, string mensagem = "")
        {
            DeviceUtil.BeginInvokeOnMainThread(() =>
            {
                // "55" is prefixed to the number as given, and the chat is queued on the main
                // thread without being awaited.
                Chat.Open($"55{numeroTelefone}", mensagem);
            });
        }
    }
}
