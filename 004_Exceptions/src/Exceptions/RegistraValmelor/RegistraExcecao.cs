/*
 * Uploads a DadosExcecao as a multipart form with an image, a base64 company key and the JSON of
 * the data. When Interno.IsInterno() reports true, it writes the JSON to a local file instead,
 * unless a marker file exists.
 */
using System.Net.Http;
using JaldaTo.Valmelor;

namespace JaldaTo.Exceptions.RegistraValmelor;
public static class RegistraExcecao {

   public static async Task EnviarValmelor(DadosExcecao pDadosExcecao,Stream? pImagem = null) {
      // With no image argument it falls back to Screenshot, then to Stream.Null, so an image part
      // is always sent, possibly empty.
      if(pImagem is null) {
         pImagem= pDadosExcecao.Screenshot??Stream.Null;
      }


      // The key is built and encoded before the internal check, so it is computed even when
      // nothing is posted.
      var chaveEmpresa64=await(await PortalCliente.GenerateChaveEmpresa(pDadosExcecao.Id_Programa,pDadosExcecao.Empresa.Cnpj,pDadosExcecao.Empresa.Nome,pDadosExcecao.Empresa.Area,0,pDadosExcecao.Empresa.Usuario,pDadosExcecao.Sistema.VersaoPrograma,pDadosExcecao.Sistema.DataExecutavel,pDadosExcecao.Internet.IpExterno)).ToBase64();
      var httpClient=await LibHttpPortalCliente.NewClient();

      var exceptionContent=new MultipartFormDataContent();
      var  sJson=JsonLib.JsonSerialize(pDadosExcecao);
      pImagem=await pImagem.CreateMemoryStream();

      var stream=new StreamContent(pImagem??Stream.Null);
      exceptionContent.Add(stream,"pImagem","img.jpg");

      exceptionContent.Add(new StringContent(chaveEmpresa64),"pChaveValidacao");
      exceptionContent.Add(new StringContent(sJson,null,"application/json"),"pExcecao");

      // enviar_email_excecao.txt is looked up relative to the current directory; if it exists,
      // internal machines post for real.
      if(!await Interno.IsInterno()||File.Exists("enviar_email_excecao.txt")) {
         var response=await httpClient.PostAsync("portalcliente/webcontrole.asmx/RegistraFalhaPrograma",exceptionContent);
         await response.ReadStringResponse();
      } else {
         //quando está na nossa empresa, ao invés de enviar, vai salvar em um arquivo e mostrar no console para melhorarmos a visualização e/ou testarmos as informações
         try {
            Console.WriteLine("Tentativa de enviar uma exceção para a valmelor em base interna! \nConsulte o arquivo Envio_Erro_Valmelor.log para visualizar o erro!");
            // Overwrites the file on each call, and write errors are ignored.
            File.WriteAllText("./Envio_Erro_Valmelor.log",sJson);
         } catch(Exception) {
            return;
         }
      }
   }

}
