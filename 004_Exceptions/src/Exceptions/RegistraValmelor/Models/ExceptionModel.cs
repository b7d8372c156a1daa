/*
 * Flattened, serializable view of an exception: HResult, plus message, target site and type name
 * as strings, and its stack as a list of frames. StringException holds the full text.
 * ExceptionStack holds one frame's line, column, class and method.
 */
using System.Collections.Generic;

namespace JaldaTo.Exceptions.RegistraValmelor.Models {
    public class ExceptionModel {
        public int HResult { get; set; }
        public string Message { get; set; } = "";
        public string TargetSite { get; set; } = "";
        public string ExceptionType { get; set; } = "";
        
        public List<ExceptionStack> StackTrace { get; set; } = new List<ExceptionStack>();


        /// <summary>
        /// Esta propriedade te dá a descritiva completa Exceção
        /// </summary>
        public string StringException { get; set; } = "";

    }




    public class ExceptionStack {
        public int LineNumber { get; set; }
        public int ColumnNumber { get; set; }
        public string ClassName { get; set; } = "";
        public string MethodName { get; set; } = "";
    }

}
