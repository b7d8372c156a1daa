using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaNor.Internal;
using TaldaNo.Enderecos;
using TaldaNo.Pessoas;
using TaldaNo.Produtos;
using System.Collections.ObjectModel;

namespace NordaNor
{
    /// <summary>
    /// The area context's product attribute set and the builders shared by the address and contact entities.
    /// </summary>
    public partial class DBContext
    {
        public DbSet<ProdutoAtributoModel> ProdutoAtributo { get; set; }

        /// <summary>Addresses (ClienteEndereco, RepresentanteEndereco): Id generated on add, e-mails kept as a JSON column.</summary>
        void ConfigEntityBuilderEndereco<T>(EntityTypeBuilder<T> eb) where T : EnderecoModel
        {
            eb.HasKey(e => e.Id);
            eb.Property(e => e.Id)
                .ValueGeneratedOnAdd();

            ConfigEmails(eb.Property(e => e.Emails));

            // Ignored so EF maps no column for these properties.
            eb.Ignore(e => e.CepComMascara);
            eb.Ignore(e => e.TelefoneComMascara);
            eb.Ignore(e => e.CelularComMascara);
        }

        /// <summary>Contacts (ClienteContato): Id generated on add, e-mails kept as a JSON column.</summary>
        void ConfigEntityBuilderContato<T>(EntityTypeBuilder<T> eb) where T : ContatoModel
        {
            eb.HasKey(c => c.Id);
            eb.Property(c => c.Id)
                .ValueGeneratedOnAdd();

            ConfigEmails(eb.Property(c => c.Emails));

            eb.Ignore(c => c.TelefoneComMascara);
            eb.Ignore(c => c.CelularComMascara);
        }

        /// <summary>
        /// Converter and comparer go together. With the converter alone, EF would compare the
        /// collection by reference, so an e-mail added to or removed from the same collection
        /// instance would not mark the property modified.
        /// </summary>
        static void ConfigEmails(PropertyBuilder<ObservableCollection<EmailModel>> pb)
        {
            pb.HasConversion(DBContextUtil.JsonValueConverter<ObservableCollection<EmailModel>>());
            pb.Metadata.SetValueComparer(DBContextUtil.JsonValueComparer<ObservableCollection<EmailModel>>());
        }
    }
}
