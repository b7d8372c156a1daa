/*
 * Tests the client, address and client-representative validators, plus the CPF/CNPJ and state
 * registration (IE) check-digit helpers. Each case takes a valid record from Dados, breaks it in
 * one place and asserts the exact messages through the shared Erros helper imported from
 * PedidoValidatorTests. The address validator is also used on its own, and inside the client
 * validator, so address faults can appear in both kinds of result.
 */
using JaldaTo.Utils.Geradores;
using JaldaTo.Validations;
using TaldaNo.Enderecos;
using TaldaNo.Enderecos.Validacoes;
using TaldaNo.Pessoas;
using TaldaNo.Pessoas.Validacoes;
using Xunit;
using static TaldaNo.Tests.PedidoValidatorTests;

namespace TaldaNo.Tests;

public class ClienteValidatorTests
{
    /// <summary>
    /// One validator instance is shared by every test in the class; the client validator is built
    /// with an address validator, which in turn is built with an e-mail validator.
    /// </summary>
    private readonly ClienteValidator Validador = new(new EnderecoValidator(new EmailValidator()));
    /// <summary>
    /// Expected text of the IE rule; the test below compares only the first line of each message
    /// against it.
    /// </summary>
    private const string IeInvalida = "O número da Inscrição Estadual não é válido para o estado definido no endereço principal.";

    [Fact]
    public async Task Complete_client_passes()
    {
        // Both the message list and ValidateAndThrowAsync are exercised, so the record must give
        // no errors and also must not throw.
        Assert.Empty(await Erros(Validador, Dados.Cliente()));
        await Validador.ValidateAndThrowAsync(Dados.Cliente());
    }

    [Theory]
    [InlineData("52998224725", true)]
    [InlineData("529.982.247-25", true)]
    [InlineData("52998224724", false)]
    [InlineData("11111111111", false)]
    [InlineData("11222333000181", true)]
    [InlineData("11.222.333/0001-81", true)]
    [InlineData("11222333000182", false)]
    [InlineData("1122233300018", false)]
    [InlineData(null, false)]
    public void Cpf_and_cnpj_check_digits(string documento, bool valido) => Assert.Equal(valido, CnpjCpf.Validar(documento));

    [Fact]
    public async Task Document_must_match_the_person_type_and_its_check_digits()
    {
        // A freshly generated CNPJ must pass the same digit check, tying the generator to the
        // validator.
        Assert.True(CnpjCpf.Validar(GeradorCnpj.Gerar()));
        // The default client is a legal entity, so an 11-digit document gives the digit-count
        // message rather than a check-digit one.
        var cpfComoJuridica = Dados.Cliente(cnpj: "52998224725");
        Assert.Contains("'Documento' deve conter 11 dígitos (Pessoa Física) ou 14 dígitos (Pessoa Jurídica)", await Erros(Validador, cpfComoJuridica));

        // With the person type set to individual and an empty IE, the CPF record produces no
        // errors at all.
        var fisica = Dados.Cliente(cnpj: "52998224725", ie: "");
        fisica.TipoPessoa = TipoPessoaEnum.Fisica;
        Assert.Empty(await Erros(Validador, fisica));
        // Only the two check digits change here, so the one expected message is the generic
        // invalid-document one.
        fisica.Documento = "52998224700";
        Assert.Equal(new[] { "O documento informado não é um CPF / CNPJ válido" }, await Erros(Validador, fisica));
    }

    // Examples from each state's published IE check rule.
    [Theory]
    [InlineData("AC", "0100482300112")] [InlineData("AL", "240000048")] [InlineData("AP", "030123459")]
    [InlineData("BA", "12345663")] [InlineData("BA", "61234557")] [InlineData("BA", "100000306")]
    [InlineData("CE", "060000015")] [InlineData("DF", "0730000100109")] [InlineData("ES", "999999990")]
    [InlineData("GO", "109876547")] [InlineData("MA", "120000385")] [InlineData("MT", "00130000019")]
    [InlineData("MS", "283115947")] [InlineData("MG", "062.307.904/0081")] [InlineData("PA", "159999995")]
    [InlineData("PB", "060000015")] [InlineData("PR", "123.45678-50")] [InlineData("PE", "0321418-40")]
    [InlineData("PE", "18100100000049")] [InlineData("PI", "012345679")] [InlineData("RJ", "99.999.99-3")]
    [InlineData("RN", "200400401")] [InlineData("RN", "2000400400")] [InlineData("RS", "224/3658792")]
    [InlineData("RO", "00000000625213")] [InlineData("RO", "101625213")] [InlineData("RR", "240066281")]
    [InlineData("SC", "251.040.852")] [InlineData("SP", "110.042.490.114")] [InlineData("SP", "P-01100424.3/002")]
    [InlineData("SE", "271234563")] [InlineData("TO", "29010227836")]
    public void State_registration_follows_each_states_rule(string uf, string ie)
    {
        // Beyond the valid example, every state must accept "isento" in lower case and reject an
        // empty string.
        Assert.True(InscricaoEstadual.Validar(ie, uf));
        Assert.True(InscricaoEstadual.Validar("isento", uf));
        Assert.False(InscricaoEstadual.Validar("", uf));
        // The form starting with 'P' is not put through the wrong-digit check below.
        if (ie.StartsWith('P')) return;
        string digitos = new(ie.Where(char.IsDigit).ToArray());
        // Keeps all digits but the last and adds one to the last modulo 10, e.g. a final 3 becomes
        // 4 and a final 9 becomes 0, so the number differs only in its final check digit.
        string trocado = digitos[..^1] + (char)('0' + (digitos[^1] - '0' + 1) % 10);
        Assert.False(InscricaoEstadual.Validar(trocado, uf)); // a wrong check digit
    }

    [Fact]
    public async Task Client_ie_is_checked_against_the_principal_address_state_unless_exempt_or_not_contributor()
    {
        // Messages are cut at the first line break (dropping a trailing \r) before comparing, so
        // any extra lines after the IE text do not matter. "123" fails against the default SC
        // address.
        Assert.Contains(IeInvalida, (await Erros(Validador, Dados.Cliente(ie: "123"))).Select(m => m.Split('\n')[0].TrimEnd('\r')));
        Assert.Empty(await Erros(Validador, Dados.Cliente(ie: "ISENTO")));

        // This is the PR example from the theory without punctuation. It only passes once the
        // principal address is moved from SC to PR, which shows the state comes from the address.
        var parana = Dados.Cliente(ie: "1234567850");
        parana.Enderecos[0].Estado = EstadoEnum.PR;
        Assert.Empty(await Erros(Validador, parana));

        var naoContribuinte = Dados.Cliente(ie: "");
        // A non-contributor client with an empty IE raises no error.
        naoContribuinte.NaoContribuinte = true;
        Assert.Empty(await Erros(Validador, naoContribuinte));
    }

    [Fact]
    public async Task Exactly_one_principal_address()
    {
        const string msg = "É obrigatório ter um endereço definido como principal no cliente!";
        var dois = Dados.Cliente();
        // Dados.Endereco defaults to a principal address, so the client now has two principal
        // addresses. The rule rejects that with the same message used when there is none.
        dois.Enderecos.Add(Dados.Endereco());
        Assert.Equal(new[] { msg }, await Erros(Validador, dois));

        // "ISENTO" keeps the IE rule quiet, so the expected list holds only the principal-address
        // message.
        var nenhum = Dados.Cliente(ie: "ISENTO");
        nenhum.Enderecos[0].Tipo = TipoEnderecoEnum.Entrega;
        Assert.Equal(new[] { msg }, await Erros(Validador, nenhum));
    }

    [Fact]
    public async Task Address_cep_phones_email_and_state()
    {
        var validador = new EnderecoValidator(new EmailValidator());
        Assert.Empty(await Erros(validador, Dados.Endereco()));

        var e = Dados.Endereco();
        e.Cep = "88010-000";
        e.Telefone = "333344";
        e.Celular = "4899999";
        e.Emails[0].Email = "sem-arroba";
        e.Logradouro = "";
        // Six faults are set: a hyphenated CEP, a short phone, a short mobile, an e-mail without
        // '@', an empty street and a zero state.
        e.Estado = 0;
        var resultado = await validador.ValidateAsync(e);
        Assert.Equal(6, resultado.Errors.Count);
        // The CEP error carries an empty property name, unlike the phone, mobile and state errors,
        // which are matched by property.
        Assert.Contains(resultado.Errors, f => f.ErrorMessage == "CEP não está em um formato válido." && f.PropertyName == "");
        Assert.Contains(resultado.Errors, f => f.ErrorMessage == "Endereço de e-mail inválido.");
        Assert.Contains(resultado.Errors, f => f.ErrorMessage == "Logradouro não foi informado.");
        Assert.Contains(resultado.Errors, f => f.PropertyName == "Telefone");
        Assert.Contains(resultado.Errors, f => f.PropertyName == "Celular");
        Assert.Contains(resultado.Errors, f => f.PropertyName == "Estado");

        e = Dados.Endereco();
        // Empty phone fields and a CEP with surrounding spaces are all accepted.
        e.Telefone = e.Celular = "";
        e.Cep = " 88010000 ";
        Assert.Empty(await Erros(validador, e));
    }

    [Fact]
    public async Task Client_representative_link_needs_both_ids()
    {
        var validador = new ClienteRepresentanteValidator();
        Assert.True((await validador.ValidateAsync(new ClienteRepresentanteModel { Id_Cliente = "C1", Id_Representante = "R1" })).IsValid);
        var r = await validador.ValidateAsync(new ClienteRepresentanteModel { Id_Cliente = "C1" });
        // Only the missing representative id is reported; a set client id alone is not enough.
        Assert.Equal("Id_Representante", Assert.Single(r.Errors).PropertyName);
    }
}
