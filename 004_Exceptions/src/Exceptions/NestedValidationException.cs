/*
 * Collects field errors as a tree of NestedValidation nodes kept in CustomData under
 * 'Validations', which is the key HttpException.CustomToString reads back through Data. The
 * AddErrors overloads merge input into the entry that has the same Field. The overloads that add
 * nodes then regroup the list, so duplicate fields at the top level and one level below collapse
 * into one node. GetNestedValidationMessages renders the tree as tab-indented text.
 */
using System.Collections.Generic;
using System.Linq;

namespace JaldaTo.Exceptions {
    public class NestedValidationException : ValmelorException {
        public List<NestedValidation> Validations {
            get => this.CustomData.GetOrAdd("Validations", new List<NestedValidation>());
            set => this.CustomData["Validations"] = value;
        }
        /// <summary>
        /// Defaults to true, so these errors print without a stack trace unless tests are running.
        /// </summary>
        public override bool Aviso { get; set; } = true;

        public NestedValidationException() {
            this.CustomMessage = "Alguns dos dados informados são inválidos!";
        }

        public NestedValidationException(string campo, List<NestedValidation> nestedValidations) : this() {
            this.Validations.Add(new NestedValidation {
                Field = campo,
                Itens = nestedValidations
            });
        }

        public NestedValidationException(string campo, params string[] erros) : this() {
            AddErrors(campo, erros);
        }

        public void AddErrors(NestedValidation nestedValidation) {
            this.Validations.AddRange(nestedValidation);
            GroupNestedValidations();
        }

        /// <summary>
        /// Merges into an existing entry without regrouping; AddErrors("nome", "a") followed by
        /// AddErrors("nome", "b") leaves one entry with messages a and b.
        /// </summary>
        public NestedValidation AddErrors(string campo, params string[] erros) {
            var v = this.Validations.FirstOrDefault(v => v.Field == campo);
            if (v == null) {
                v = new NestedValidation { Field = campo };
                this.Validations.Add(v);
            }
            
            v.Messages ??= new List<string>();
            v.Messages.AddRange(erros);
            return v;
        }

        public NestedValidation AddErrors(string campo, params NestedValidation[] erros) {
            var v = this.Validations.FirstOrDefault(v => v.Field == campo);
            if (v == null) {
                v = new NestedValidation { Field = campo };
                this.Validations.Add(v);
            }
            
            v.Itens ??= new List<NestedValidation>();
            v.Itens.AddRange(erros);
            
            GroupNestedValidations();
            // Grouping replaces every node with a new object, so the entry is looked up again to
            // return the one now in the list.
            v = this.Validations.First(n => n.Field == campo);
            
            return v;
        }

        /// <summary>
        /// Only the top level and its direct children are grouped, so deeper Itens keep their
        /// duplicates.
        /// </summary>
        private void GroupNestedValidations() {
            this.Validations = GroupListValidations(this.Validations);
            this.Validations.ForEach(v => {
                if (v.Itens != null) {
                    v.Itens = GroupListValidations(v.Itens);
                }
            });
        }

        /// <summary>
        /// Groups by Field in first-seen order and concatenates Messages and Itens, leaving either
        /// one null when the group has none; for example [a:[x], b, a:[y]] becomes [a:[x,y], b].
        /// </summary>
        private static List<NestedValidation> GroupListValidations(List<NestedValidation> nestedValidations) {
            return nestedValidations.GroupBy(n => n.Field)
                .Select(g => new NestedValidation() {
                    Field = g.Key,
                    Messages = g.SelectMany(n => n.Messages ?? new List<string>()).Any() ? g.SelectMany(n => n.Messages ?? new List<string>()).ToList() : null,
                    Itens = g.SelectMany(n => n.Itens ?? new List<NestedValidation>()).Any() ? g.SelectMany(n => n.Itens ?? new List<NestedValidation>()).ToList() : null
                })
                .ToList();
        }

        public static string GetNestedValidationMessages(List<NestedValidation> nestedValidation, int nivel = 0) {
            string errors = "";
            foreach (var v in nestedValidation) {
                // When the first child's Field is an integer, the children are treated as list
                // elements: each gets a header 'Field [index+1]: ', so index 0 prints as [1], and
                // is rendered one tab deeper.
                if (v.Itens?.Count > 0 && int.TryParse(v.Itens[0].Field, out var index)) {
                    if (v.Messages?.Count > 0) {
                        errors = StringExtension.Concat(errors, "\n", $"{new string('\t', nivel)}{v.Field}: {string.Join("; ", v.Messages)}");
                    }

                    foreach (var item in v.Itens) {
                        errors = StringExtension.Concat(errors, "\n", $"{new string('\t', nivel)}{v.Field} [{int.Parse(item.Field) + 1}]: ");
                        errors += "\n" + GetNestedValidationMessages(new List<NestedValidation> { item }, nivel + 1);
                    }
                } else {
                    // Otherwise the output is the field name, then ': ' and its messages joined by
                    // '; ', then its children one level deeper.
                    if (v.Field.IsNotEmpty()) {
                        errors = StringExtension.Concat(errors, "\n", $"{new string('\t', nivel)}{v.Field}");
                    }

                    if (v.Messages?.Count > 0) {
                        errors += $": {string.Join("; ", v.Messages)}";
                    }

                    if (v.Itens?.Count > 0) {
                        errors += $"\n{GetNestedValidationMessages(v.Itens, nivel + 1)}";
                    }
                }
            }

            return errors;
        }
    }
}
