using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;

namespace JaldaTo {

   /// <summary>
   /// extensões para classes de assembly
   /// </summary>
   public static class LibAssembly {

      /// <summary>
      /// Obtem verdadeiro - se o assembly for do valmelor
      /// </summary>
      public static bool IsValmelorAssembly( this Assembly assembly ) {
         try {
            // Only the first company attribute is checked, with case-sensitive Contains. An
            // attribute whose type cannot load counts as not matching.
            return assembly.GetCustomAttributes( typeof( AssemblyCompanyAttribute ) )
               .OfType<AssemblyCompanyAttribute>( )
               .FirstOrDefault( )?.Company.Contains( "Valmelor" ) ?? false;
         } catch ( TypeLoadException ) {
            return false;
         }
      }

      /// <summary>
      /// retorna verdadeiro se o assembly pertence a valmelor
      /// </summary>
      [UnsupportedOSPlatform("browser") ]
      public static bool IsValmelorAssembly( string pathAssembly ) {
         // Reads the file's version resource without loading the assembly. A missing file throws
         // FileNotFoundException instead of returning false.
         return FileVersionInfo.GetVersionInfo( pathAssembly ).CompanyName?.Contains( "Valmelor" ) ?? false;
      }
   }
}
