/*
 * Checks the message, warning flag (Aviso) and data that the library's exception types end up
 * with. It covers wrapping through CreateInstance, validation error lists (flat, prefixed and
 * nested), and HttpException built from a response, from a validation error and after a JSON round
 * trip. Each case builds its exceptions directly, so no server or shared state is involved.
 */
using JaldaTo.Exceptions;

namespace JaldaTo.Tests;

public class ExceptionTests
{
    [Fact]
    public void CreateInstance_wraps_messages_data_and_warning_flag()
    {
        // An exception built from a message alone counts as a warning, and its ToString gives just
        // that message.
        var plain = new ValmelorException("Cliente sem CPF");
        Assert.True(plain.Aviso);
        Assert.Equal("Cliente sem CPF", plain.Message);
        Assert.Equal("Cliente sem CPF", plain.ToString());

        var inner = new InvalidOperationException("boom") { Data = { ["id"] = 7 } };
        // Wrapping an ordinary exception clears Aviso and keeps the inner exception as
        // OriginalException. ErrorType gets the inner type's name, and the inner Data entries are
        // copied, so the id set on the inner exception is read back from the wrapper.
        var wrapped = ValmelorException.CreateInstance(inner, "Ao salvar");
        Assert.False(wrapped.Aviso);
        Assert.Equal("Ao salvar\nboom", wrapped.Message);
        Assert.Equal("InvalidOperationException", wrapped.ErrorType);
        Assert.Same(inner, wrapped.OriginalException);
        Assert.Equal(7, wrapped.Data["id"]);
        // With true as the third argument, the inner message comes first and the context text
        // after it, still joined by a newline.
        Assert.Equal("boom\nAo salvar", ValmelorException.CreateInstance(new Exception("boom"), "Ao salvar", true).Message);

        // An aggregate whose inner exceptions are all warnings stays a warning and lists each
        // message as a dash item. One plain Exception among them, as in the last assertion, makes
        // the result a non-warning.
        var aggregate = new AggregateException(new ValmelorException("a"), new ValmelorException("b"));
        var fromAggregate = ValmelorException.CreateInstance(aggregate);
        Assert.True(fromAggregate.Aviso);
        Assert.Contains("- a", fromAggregate.Message);
        Assert.Contains("- b", fromAggregate.Message);
        Assert.False(ValmelorException.CreateInstance(new AggregateException(new ValmelorException("a"), new Exception("x"))).Aviso);
    }

    [Fact]
    public void Validation_exceptions_list_their_errors()
    {
        // The constructor takes one field name and any number of messages, all kept under that
        // key. AddError puts another key beside it.
        var v = new ValidationException("Nome", "obrigatório", "curto demais");
        v.AddError("Email", "inválido");
        Assert.True(v.Aviso);
        Assert.Equal(new[] { "obrigatório", "curto demais" }, v.Errors["Nome"]);
        var text = v.ToString();
        Assert.Contains("Dados inválidos!", text);
        Assert.Contains("Nome:", text);
        Assert.Contains("inválido", text);

        // Passing a validation exception under a parent name re-keys its errors as parent dot
        // child.
        var prefixed = new ValidationException("Endereco", new ValidationException("Cep", "vazio"));
        Assert.Equal(new[] { "vazio" }, prefixed.Errors["Endereco.Cep"]);

        // Item keys are zero-based, but the built message shows them one-based, so key 0 is
        // expected to appear as [1].
        var nested = new NestedValidationException("Itens", new List<NestedValidation>
        {
            new("0", new NestedValidation("Quantidade", "deve ser maior que zero")),
        });
        nested.AddErrors("Cliente", "obrigatório");
        var msg = NestedValidationException.GetNestedValidationMessages(nested.Validations);
        Assert.Contains("Itens [1]", msg);
        Assert.Contains("Quantidade: deve ser maior que zero", msg);
        Assert.Contains("Cliente: obrigatório", msg);
    }

    [Fact]
    public async Task HttpException_from_response_and_json_round_trip()
    {
        var response = new HttpResponseMessage(System.Net.HttpStatusCode.NotFound)
        {
            Content = new StringContent("sem registro"),
            RequestMessage = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/x"),
        };
        var ex = await HttpException.CreateInstance(response);
        Assert.Equal(404, ex.StatusCode);
        Assert.True(ex.Aviso);
        Assert.Contains("sem registro", ex.Message);
        Assert.Equal("GET", ex.Method);

        var server = new HttpException("falhou") { StatusCode = 503, Errors = new() { ["Campo"] = new() { "erro" } }, CodigoErro = 12 };
        server.Data["Chave"] = "valor";
        var json = JsonLib.JsonSerialize(server);
        Assert.Contains("\"Message\":\"falhou\"", json);
        Assert.Contains("\"ErrorCode\":12", json);
        var back = JsonLib.JsonDeserialize<HttpException>(json)!;
        Assert.Equal("falhou", back.Message);
        Assert.Equal(503, back.StatusCode);
        Assert.False(back.Aviso);
        Assert.Equal("erro", back.Errors["Campo"][0]);
        Assert.Equal("valor", back.Data["Chave"]!.ToString());
        Assert.Equal(12, back.CodigoErro);

        var fromValidation = HttpException.CreateInstance(new ValidationException("X", "y"));
        Assert.Equal("y", fromValidation.Errors["X"][0]);
    }
}
