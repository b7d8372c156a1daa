using System;
using System.Diagnostics.CodeAnalysis;

namespace JaldaTo {

   /// <summary>
   /// LibCfgRetorno
   /// </summary>
   public class LibCfgRetorno {
      /// <summary>
      /// Chave da configuração
      /// </summary>
      public required string Key { get; init; }
      /// <summary>
      /// Valor da configuração em string
      /// </summary>
      public string? ValueString { get; init; }
      /// <summary>
      /// Valor da configuração
      /// </summary>
      public object? Value { get; set; }
      /// <summary>
      /// Data de atualização
      /// </summary>
      public DateTime? DateUpdated {get;init;}
      /// <summary>
      /// construtor
      /// </summary>
      public LibCfgRetorno() { }

      /// <summary>
      /// Inicialização
      /// </summary>
      [SetsRequiredMembers]
      public LibCfgRetorno(LibCfgRetorno pCfg) {
         // SetsRequiredMembers lets this copy be built without an initializer for Key. Value is
         // copied by reference, so a mutable object is shared between both instances.
         Key = pCfg.Key;
         ValueString = pCfg.ValueString;
         Value = pCfg.Value;
         DateUpdated = pCfg.DateUpdated;
      }
   }
}
