/*
 * Plain record of a program name, version and date; the strings default to empty.
 */
using System;


namespace JaldaTo.Exceptions.Models {
   public class Programa {
      public DateTime Date { get; set; }
      public string Program { get; set; } = "";
      public string Version { get; set; } = "";
   }
}
