/*
 * One node of a validation tree, holding a field name, its own messages and child nodes; children
 * whose Field is a number are rendered as list elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace JaldaTo.Exceptions {
    public class NestedValidation {
        public string Field { get; set; } = "";
        public List<string> Messages { get; set; }
        public List<NestedValidation> Itens { get; set; }

        public NestedValidation() {

        }

        public NestedValidation(string field, params string[] messages) {
            Field = field;
            Messages = messages?.ToList();
        }

        public NestedValidation(string field, params NestedValidation[] nestedValidations) {
            Field = field;
            Itens = nestedValidations?.ToList();
        }
    }
}
