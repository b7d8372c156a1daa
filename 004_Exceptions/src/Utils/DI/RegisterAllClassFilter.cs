/*
 * Collects type predicates that decide which classes get registered. A type is accepted only when
 * every added condition returns true.
 */
namespace JaldaTo.Utils.DI
{
    /// <summary>Which classes <see cref="RegisterAllClassExtension.RegisterAllClass"/> takes (all, when no condition is given).</summary>
    public class RegisterAllClassFilter
    {
        private readonly List<Func<Type, bool>> Condicoes = new List<Func<Type, bool>>();

        public RegisterAllClassFilter AssignableTo<T>() => AssignableTo(typeof(T));

        /// <summary>
        /// Keeps tipo itself and every type assignable to it, such as its subclasses or
        /// implementations.
        /// </summary>
        public RegisterAllClassFilter AssignableTo(Type tipo) => Where(tipo.IsAssignableFrom);

        public RegisterAllClassFilter Where(Func<Type, bool> condicao)
        {
            Condicoes.Add(condicao);
            return this;
        }

        /// <summary>
        /// All returns true for an empty list, so a filter with no conditions accepts every type.
        /// </summary>
        internal bool Aceita(Type tipo) => Condicoes.All(c => c(tipo));
    }
}
