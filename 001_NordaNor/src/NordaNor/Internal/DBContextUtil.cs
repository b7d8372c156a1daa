/*
 * Model-building helpers that reshape an EF Core model through a ModelBuilder, plus the value
 * converters and comparers they attach. Each helper walks the entity types already in the model
 * and reconfigures them. It can store nullable DateTime as invariant text, add an Ativo query
 * filter to IModelo entities, or drop navigations. It can also rebind relationships by the
 * convention that a property Id_X holds the key and Id_XNavigation holds the related object. An
 * owned type is reached through OwnsOne on its owner instead of mb.Entity. The JSON helpers share
 * DBJsonConfig.DefaultOptions, so text written by SerializeObject is read back by
 * DeserializeObject.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Valmelor_Authentication_Interfaces;
using NordaNor.Utils;
using JaldaTo;
using TaldaNo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace NordaNor.Internal
{
    public static class DBContextUtil
    {

        /// <summary>
        /// Attaches ConverterDateTime to every property whose CLR type is exactly DateTime?;
        /// non-nullable DateTime properties keep the provider's default mapping.
        /// </summary>
        public static void ApplyConverterData(ModelBuilder mb)
        {
            mb.Model.GetEntityTypes().ToList().ForEach(entityBuilder =>
            {
                entityBuilder.GetProperties().Where(p => p.ClrType == typeof(DateTime?)).ToList().ForEach(property =>
                {
                    property.SetValueConverter(ConverterDateTime());
                });
            });
        }

        /// <summary>
        /// Adds the query filter e =&gt; e.Ativo to every non-owned entity whose CLR type
        /// implements IModelo, so normal queries return only rows whose Ativo is true.
        /// </summary>
        public static void ApplyFilterAtivo(ModelBuilder mb)
        {
            mb.Model.GetEntityTypes().ToList().ForEach(entityBuilder =>
            {
                // Owned types are skipped because EF Core allows query filters only on non-owned
                // entity types.
                if (typeof(IModelo).IsAssignableFrom(entityBuilder.ClrType) && !entityBuilder.IsOwned())
                {
                    // The filter is written once against IModelo; Convert rebuilds it with a
                    // parameter of the concrete entity type, since HasQueryFilter for an entity
                    // needs a lambda over that entity's own type.
                    Expression<Func<IModelo, bool>> filter = (e => e.Ativo);
                    mb.Entity(entityBuilder.ClrType)
                        .HasQueryFilter(filter.Convert(typeof(IModelo), entityBuilder.ClrType));
                }
            });
        }

        /// <summary>
        /// For every relationship that is not an ownership, ignores the navigation property on the
        /// dependent side and on the principal side, so the model exposes neither navigation.
        /// </summary>
        public static void RemoveForeignKeys(ModelBuilder mb)
        {
            mb.Model.GetEntityTypes().ToList().ForEach(entityBuilder =>
            {
                entityBuilder.GetForeignKeys().Where(f => !f.IsOwnership).ToList().ForEach(foreignKey =>
                {
                    if (foreignKey.DependentToPrincipal != null)
                    {
                        if (!entityBuilder.IsOwned())
                        {
                            mb.Entity(entityBuilder.ClrType).Ignore(foreignKey.DependentToPrincipal?.PropertyInfo.Name);
                        }
                        else
                        {
                            // An owned dependent is configured through OwnsOne on its owner, using
                            // the navigation by which the owner holds it, rather than through
                            // mb.Entity.
                            var ownership = entityBuilder.FindOwnership();
                            mb.Entity(ownership.PrincipalEntityType.ClrType).OwnsOne(entityBuilder.ClrType, ownership.PrincipalToDependent?.PropertyInfo.Name)
                                .Ignore(foreignKey.DependentToPrincipal?.PropertyInfo.Name);
                        }
                    }

                    if (foreignKey.PrincipalToDependent != null)
                    {
                        IMutableEntityType entityType = foreignKey.PrincipalEntityType;
                        IMutableNavigation propertyNavigation = foreignKey.PrincipalToDependent;
                        if (!entityType.IsOwned())
                        {
                            mb.Entity(entityType.ClrType).Ignore(propertyNavigation.PropertyInfo.Name);
                        }
                        else
                        {
                            var ownership = entityType.FindOwnership();
                            mb.Entity(ownership.PrincipalEntityType.ClrType).OwnsOne(entityType.ClrType, ownership.PrincipalToDependent?.PropertyInfo.Name)
                                .Ignore(propertyNavigation.PropertyInfo.Name);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Re-declares relationships that EF Core inferred from the Id_X / Id_XNavigation
        /// convention. A reference with no inverse becomes one-to-many with no collection. A
        /// collection on the principal is paired with the dependent's Id_…Navigation reference,
        /// with cascade delete.
        /// </summary>
        public static void AjustaForeignKeys(ModelBuilder mb)
        {
            mb.Model.GetEntityTypes().ToList().ForEach(entityBuilder =>
            {
                //Ajusta os WithMany pois N pertence a 1 somente 1 pertence a N, mas o EFCore não consegue inferir isto
                entityBuilder.GetForeignKeys().Where(f => !f.IsOwnership).ToList().ForEach(foreignKey =>
                {
                    if (foreignKey.PrincipalToDependent == null)
                    {
                        if (foreignKey.DependentToPrincipal != null)
                        {
                            // Only navigations ending in Navigation are changed; for
                            // Id_ClienteNavigation the key property becomes Id_Cliente. Replace
                            // removes every occurrence of the word, not only the suffix.
                            if (foreignKey.DependentToPrincipal?.Name.EndsWith("Navigation") ?? false)
                            {
                                //Verifica se existe navegação entre ForeignKey e TargetEntityType
                                //então acha o nome da propriedade, e aonulo o WithMany, e especifica a propriedade de FK na propriedade Navegation

                                IMutableEntityType entityType = entityBuilder;
                                IMutableNavigation propertyNavigation = foreignKey.DependentToPrincipal;
                                var forenkeyname = propertyNavigation.Name.Replace("Navigation", "");

                                if (!entityType.IsOwned())
                                {
                                    mb.Entity(entityType.ClrType).HasOne(propertyNavigation.TargetEntityType.ClrType, propertyNavigation.Name).WithMany(null).HasForeignKey(forenkeyname);
                                }
                                else
                                {
                                    var ownership = entityType.FindOwnership();
                                    mb.Entity(ownership.PrincipalEntityType.ClrType).OwnsOne(entityType.ClrType, ownership.PrincipalToDependent?.PropertyInfo.Name)
                                        .HasOne(propertyNavigation.TargetEntityType.ClrType, propertyNavigation.Name).WithMany(null).HasForeignKey(forenkeyname);
                                }
                            }
                        }
                    }
                    else
                    {
                        IMutableEntityType entityType = foreignKey.PrincipalEntityType;
                        IMutableNavigation propertyNavigation = foreignKey.PrincipalToDependent;
                        // Looks on the dependent's CLR type for the first public Id_…Navigation
                        // property whose type is exactly the principal's CLR type. When several
                        // point at the same principal only the first is used, and without one the
                        // relationship is left as inferred.
                        PropertyInfo info = entityBuilder.ClrType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name.StartsWith("Id_") &&
                                                   p.Name.EndsWith("Navigation") &&
                                                   p.PropertyType == entityType.ClrType).FirstOrDefault();

                        if (info != null)
                        {
                            var forenkeyname = info.Name.Replace("Navigation", "");

                            if (!entityType.IsOwned())
                            {
                                // The target of the principal's collection is the dependent type
                                // being walked. This pairs that collection with the reference
                                // found above, so deleting a principal deletes its dependents.
                                mb.Entity(entityType.ClrType).HasMany(propertyNavigation.TargetEntityType.ClrType, propertyNavigation.Name)
                                    .WithOne(info.Name).HasForeignKey(forenkeyname).OnDelete(DeleteBehavior.Cascade);
                            }
                            else
                            {
                                var ownership = entityType.FindOwnership();
                                mb.Entity(ownership.PrincipalEntityType.ClrType).HasMany(entityType.ClrType, ownership.PrincipalToDependent?.PropertyInfo.Name)
                                    .WithOne(info.Name).HasForeignKey(forenkeyname).OnDelete(DeleteBehavior.Cascade);
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Runs CreateFKRelation on the entity type of each DbSet&lt;T&gt; property of the context;
        /// types reached only through navigations are not processed.
        /// </summary>
        public static void CreateFKRelationAllModels(NordaNor.DBContext pContext, ModelBuilder mb)
        {
            GetDbSets(pContext).ForEach(p => CreateFKRelation(mb.Entity(p)));
        }

        /// <summary>
        /// Configures relationships for one entity from its own properties. It first handles each
        /// Id_X key of type string, int or int? that has a matching Id_XNavigation reference. It
        /// then handles each collection whose element type has an Id_…Navigation back to this
        /// entity.
        /// </summary>
        public static void CreateFKRelation(Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder pEb)
        {
            pEb.Metadata.ClrType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name.StartsWith("Id_") && (p.PropertyType == typeof(string) || p.PropertyType == typeof(int) || p.PropertyType == typeof(int?))).ToList().ForEach(idFK =>
            {
                PropertyInfo? property = pEb.Metadata.ClrType.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == idFK.Name + "Navigation");
                if (property != null)
                {
                    // Re-declares the relationship only when the first property of EF Core's
                    // inferred foreign key for the navigation is not the Id_X property, so a
                    // correct inference is left alone.
                    if (pEb.Metadata.FindNavigation(property.Name).ForeignKey.Properties.FirstOrDefault()?.Name != idFK.Name)
                    {
                        pEb.HasOne(property.PropertyType, property.Name).WithMany(null).HasForeignKey(idFK.Name);
                    }
                }
            });

            PropertyUtil.GetCollections(pEb.Metadata.ClrType).ForEach(pPropertyCollection =>
            {
                Type pTypeCollection = pPropertyCollection.PropertyType.GetGenericArguments().First();
                PropertyInfo propertyNavigation = pTypeCollection.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name.StartsWith("Id_") &&
                                                                        p.Name.EndsWith("Navigation") &&
                                                                        p.PropertyType == pEb.Metadata.ClrType).FirstOrDefault();
                if (propertyNavigation != null)
                {
                    // The key must be the back-reference name without Navigation and of type
                    // string, int or int?; for example Id_ClienteNavigation requires Id_Cliente.
                    PropertyInfo? propertyId = pTypeCollection.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == propertyNavigation.Name.Replace("Navigation", "") && (p.PropertyType == typeof(string) || p.PropertyType == typeof(int) || p.PropertyType == typeof(int?)));
                    if (propertyId != null)
                    {
                        // Unlike AjustaForeignKeys, which cascades, relationships declared here
                        // use Restrict, so deleting the principal does not delete its collection
                        // items.
                        pEb.HasMany(pTypeCollection, pPropertyCollection.Name).WithOne(propertyNavigation.Name).HasForeignKey(propertyId.Name).OnDelete(DeleteBehavior.Restrict);
                    }
                }
            });
        }

        /// <summary>
        /// Lists the type argument T of each public instance property declared as exactly
        /// DbSet&lt;T&gt;; a type exposed by two properties appears twice.
        /// </summary>
        public static List<Type> GetDbSets(NordaNor.DBContext pContext)
        {
            return pContext.GetType()
                            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                            .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                            .Select(p => p.PropertyType.GetGenericArguments().First()).ToList();
        }

        /// <summary>
        /// Stores a nullable DateTime as invariant text in year-month-day hours:minutes:seconds
        /// form, with up to seven fraction digits and trailing zero digits omitted. Null is written
        /// as an empty string, and empty or whitespace text reads back as null.
        /// </summary>
        public static ValueConverter<DateTime?, string> ConverterDateTime()
        {
            return new ValueConverter<DateTime?, string>(
                v => v != default(DateTime?) ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:yyyy\\-MM\\-dd HH\\:mm\\:ss.FFFFFFF}", v) : string.Empty,
                v => !string.IsNullOrWhiteSpace(v) ? ParseDateTime(v) : default(DateTime?)
            );
        }

        /// <summary>
        /// Parses with DateTime.TryParse under the current culture; text that does not parse reads
        /// as null instead of throwing.
        /// </summary>
        private static DateTime? ParseDateTime(string pValor)
        {
            return DateTime.TryParse(pValor, out DateTime parsedDateTime) ? parsedDateTime : default(DateTime?);
        }

        /// <summary>
        /// Stores a property as a JSON text column (<see cref="DBJsonConfig.DefaultOptions"/>); a column that does
        /// not parse reads back as a new, empty object (see <see cref="DeserializeObject{TObject}"/>).
        /// </summary>
        public static ValueConverter<TObject, string> JsonValueConverter<TObject>() where TObject : class, new()
        {
            return new ValueConverter<TObject, string>(
                v => SerializeObject(v),
                v => DeserializeObject<TObject>(v));
        }

        /// <summary>
        /// Compares JSON-stored values by their JSON text, so that changes inside the object (an e-mail added
        /// to a collection) are detected, and snapshots them by a JSON round trip.
        /// </summary>
        public static ValueComparer<TObject> JsonValueComparer<TObject>() where TObject : class, new()
        {
            // Two nulls compare equal, since SerializeObject writes each of them as an empty
            // string.
            return new ValueComparer<TObject>(
                (a, b) => SerializeObject(a) == SerializeObject(b),
                v => SerializeObject(v).GetHashCode(),
                v => v == null ? null : DeserializeObject<TObject>(SerializeObject(v)));
        }

        /// <summary>
        /// Null becomes an empty string rather than JSON null text; any other value is serialized
        /// by JaldaTo.JsonLib with the shared options.
        /// </summary>
        public static string SerializeObject<TObject>(TObject pValue)
        {
            return pValue == null ? "" : JaldaTo.JsonLib.JsonSerialize(pValue, DBJsonConfig.DefaultOptions);
        }

        /// <summary>
        /// Never returns null and never throws: a null result or any exception during
        /// deserialization yields a new TObject, and an exception is logged first.
        /// </summary>
        public static TObject DeserializeObject<TObject>(string pJson) where TObject : class, new()
        {
            try
            {
                TObject? lRetorno = JaldaTo.JsonLib.JsonDeserialize<TObject>(pJson, DBJsonConfig.DefaultOptions);
                if (lRetorno == null)
                {
                    lRetorno = new TObject();
                }
                return lRetorno;
            }
            catch (Exception ex)
            {
                Logs.Log(ex, "");
                return new TObject();
            }
        }
    }
}
