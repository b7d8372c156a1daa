using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
namespace JaldaTo {
   #nullable enable
   /// <summary>
   /// Classe de configurações
   /// </summary>
   public class LibCfg<T> : ILibCfg {
      /// <summary>
      /// Chave
      /// </summary>
      public string Key { get; init; }
      /// <summary>
      /// Repositorio
      /// </summary>
      public string Repositorio { get; init; } = "";
      /// <summary>
      /// Repositorios - varios repositorios que podem ser usados para obter
      /// o valor - por ordem de prioridade de leitura , ou de salvar o valor
      /// </summary>
      public List<string> Repositorios { get; init; } = new List<string>( );
      /// <summary>
      /// valor default da propriedade 
      /// </summary>
      public required T Default {get;init;}
      /// <summary>
      /// se verdadeiro , cada area deve ter uma cfg escopada - 
      /// </summary>
      public bool PorArea { get; init; }
      /// <summary>
      /// Observação
      /// </summary>
      public string Observacao { get; init; } = "";
      /// <summary>
      /// Ignora o valor em cache
      /// </summary>
      public bool IgnoreCache { get; init; }
      /// <summary>
      /// Obtem/Atribui os grupos
      /// </summary>
      public HashSet<ILibCfg>[]? Grupos { set => value?.ForEach( t => t.Add( this ) ); }

      /// <summary>
      /// Inicialização
      /// </summary>
      public LibCfg( [CallerMemberName] string pKey = "" ) {
            // Frame 1 is the code that calls this constructor, usually the initializer of the
            // class declaring the setting. Its type name prefixes the key, so a setting Timeout in
            // class CfgApp gets CfgApp.Timeout.
            var valType = new StackTrace( ).GetFrame( 1 )?.GetMethod( )?.ReflectedType?.Name;
            Key = valType.StrCat( ".", pKey );
      }
      /// <summary>
      /// Inicialização
      /// </summary>
      [SetsRequiredMembers]
      public LibCfg( LibCfg<T> pCfg ) {
            Key = pCfg.Key;
            Repositorio = pCfg.Repositorio;
            // A new list, so changing the copy's repositories leaves the source untouched.
            Repositorios = new List<string>( pCfg.Repositorios );
            Default = pCfg.Default;
            PorArea = pCfg.PorArea;
            Observacao = pCfg.Observacao;
            // Group membership is not copied: Grupos can only be set, and the copy joins no group.
            IgnoreCache = pCfg.IgnoreCache;
      }

   }
}
