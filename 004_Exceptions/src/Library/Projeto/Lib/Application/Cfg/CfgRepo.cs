/*
 * String constants, each equal to its own name, that identify configuration stores: memory, config
 * file, web local and session storage, property and command line.
 */
namespace JaldaTo {
   public class CfgRepo {
      public const string IN_MEMORY = "IN_MEMORY";
      public const string IN_FILE_CONFIG = "IN_FILE_CONFIG";
      public const string WEB_LOCAL_STORAGE = "WEB_LOCAL_STORAGE";
      public const string WEB_SESSION_STORAGE = "WEB_SESSION_STORAGE";
      public const string PROPRIEDADE = "PROPRIEDADE";
      public const string IN_COMMAND_LINE = "IN_COMMAND_LINE";

   }
}
