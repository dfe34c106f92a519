/*
 * Holds the errors from a JavaScript check. A result counts as valid exactly when its Errors
 * collection is empty.
 */
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;

namespace RalmeNex.Reporting.Helper
{
    public class JavascriptCompilerResult
    {

         public JavascriptCompilerResult()
         {
             Errors = new Collection<CompilerError>();
         }

         public bool IsValid { get { return !HasErrors; } }

         public bool HasErrors { get { return Errors.Count > 0; } }

         public ICollection<CompilerError> Errors { get; set; }
     }
}
