/*
 * Extension methods that convert any object to a requested type. The untyped To forwards to
 * To<object>, and To<TRetorno> calls TryTo but ignores its success flag. TryTo unwraps a Nullable
 * target and then tries a fixed series of special cases, with the first match returning. If none
 * match, it uses the general TB.ComponentModel converter. Every failure goes through RetornoVazio,
 * which yields null for a Nullable target or the type's default otherwise, so callers of To see
 * null or a default value instead of an exception.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using TB.ComponentModel;

namespace JaldaTo {
	
   /// <summary>
   /// conversores
   /// </summary>
   public static class ObjectConverterExtension {

      /// <summary>
      /// Converte um objeto para outro
      /// </summary>
      /// <param name="pValorOriginal"> Valor a ser convertido</param>
      /// <param name="pTypeRetorno"> Tipo do valor de retorno</param>
      /// <param name="culture"> Culture</param>
      [return: NotNullIfNotNull("pValorOriginal")]
      public static object? To(this object? pValorOriginal, Type? pTypeRetorno = null, CultureInfo? culture = null) =>
         pValorOriginal.To<object>(pTypeRetorno, culture);
      /// <summary>
      /// Converte um objeto para outro
      /// </summary>
      /// <param name="pValorOriginal"> Valor a ser convertido</param>
      /// <param name="culture"> Culture</param>
      /// <typeparam name="TRetorno">Tipo de retorno</typeparam>
      /// <param name="pTypeRetorno">Tipo esperado de retorno</param>
      public static TRetorno To<TRetorno>(this object? pValorOriginal, Type? pTypeRetorno = null,CultureInfo? culture = null) {
            if ( pTypeRetorno == null ) {
                pTypeRetorno = typeof(TRetorno);
            }
            // The boolean result is discarded, so a failed conversion returns whatever
            // RetornoVazio assigned, for example 0 for int or null for int?.
            pValorOriginal.TryTo(out TRetorno retorno, pTypeRetorno ?? typeof(TRetorno), culture);
            return retorno;
        }

      /// <summary>
      /// Tenta converter um objeto em outro
      /// </summary>
      /// <typeparam name="TRetorno">Tipo do objeto de retorno a ser convertido</typeparam>
      /// <param name="pValorOriginal">Valor a ser convertido</param>
      /// <param name="retorno">Valor convertido</param>
      /// <param name="pTypeRetorno"> Tipo do parametro de retorno</param>
      /// <param name="culture"> Culture</param>
      public static bool TryTo<TRetorno>( this object? pValorOriginal, out TRetorno? retorno, Type? pTypeRetorno = null, CultureInfo? culture = null) {
         // Culture defaults to invariant, so "1,5" is not read as 1.5 unless a culture with a
         // comma decimal separator is passed.
         var type = pTypeRetorno ?? typeof(TRetorno);
         culture ??= CultureInfo.InvariantCulture;
         // isVazio records that the caller asked for Nullable<T>; for int? it is true and type
         // becomes int, so every later check compares against the underlying type.
         var isVazio = Nullable.GetUnderlyingType(type) != null;
         type = Nullable.GetUnderlyingType(type) ?? type;
         try {

            // Floating values go through decimal and a cast that truncates toward zero: 3.7
            // becomes 3 and -2.5 becomes -2. Values outside the int range throw OverflowException
            // and yield 0 with false.
            if (type == typeof(int) && pValorOriginal != null && pValorOriginal.GetType().InList(typeof(double), typeof(decimal), typeof(float))) {
               try {
                  retorno = (TRetorno)(object)(int)Convert.ToDecimal(pValorOriginal);
                  return true;
               } catch(OverflowException) {
                  retorno = (TRetorno)(object)0;
                  return false;
               }
               
            }
            // The strings "null" and "undefined" give null only when the requested type passes
            // IsNullableType; otherwise they fall through to the later cases.
            if (pValorOriginal is string pstr && pstr.InList("null", "undefined")) {
               if ((pTypeRetorno ?? typeof(TRetorno)).IsNullableType()) {
                  retorno = (TRetorno?)(object?)null!;
                  return true;
               }
            }
            // Se o typo de retorno for string e o valor a converter for um objeto do tipo Uri
            if (type == typeof(string) && pValorOriginal is Uri muri) {
               retorno = (TRetorno)(object)muri.ToString();
               return true;
            }

            // Se o typo de retorno for string e o valor a converter for numerico
            if (type == typeof(string) && pValorOriginal != null && pValorOriginal.GetType().InList(typeof(double), typeof(decimal), typeof(float), typeof(int), typeof(long))) {
               // Numbers are formatted with the culture's number format, so 1.5 gives "1.5" under
               // the invariant default.
               retorno = (TRetorno)(object)Convert.ToString(pValorOriginal, culture.NumberFormat);
               return true;
            }

            if (type.InList(typeof(double), typeof(decimal), typeof(float), typeof(int), typeof(long))) {
               if (pValorOriginal is string mstr) {
                  mstr = mstr.OrValue("0");
                  // Strings are always parsed as decimal first, then converted by a recursive
                  // TryTo with a decimal source. For an int target that recursion reaches the
                  // truncating branch above, so "1,234.7" under invariant culture becomes 1234.
                  if (decimal.TryParse(mstr, NumberStyles.Number, culture.NumberFormat, out decimal resDecimal) &&
                     TryTo<TRetorno>(resDecimal, out var rDcmSalvar, type, null)) {
                     retorno = rDcmSalvar;
                     return true;
                  }
                  return RetornoVazio(isVazio, type, out retorno);
               }
            }
            // Colour strings are tried in order: empty gives Color.Empty, hex goes to HexToColor,
            // "r,g,b" with exactly three parts goes to FromArgb, and anything else goes to the
            // Color TypeConverter. An ArgumentException from that converter is caught at the end
            // and reported as a failure.
            if (type == typeof(Color) && pValorOriginal is string mstrCor) {
               Color? resTypeColor = mstrCor.IsEmpty() ? Color.Empty :
                  mstrCor.IsHex() ? mstrCor.HexToColor() :
                  mstrCor.Split(',').Length == 3 ? Color.FromArgb(mstrCor.ItemSplit(",", 0).To<int>(culture: culture),
                                                                  mstrCor.ItemSplit(",", 1).To<int>(culture: culture),
                                                                  mstrCor.ItemSplit(",", 2).To<int>(culture: culture)) :
                  (Color?)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromString(mstrCor);

               retorno = (TRetorno)(object)( resTypeColor ?? Color.Empty);
               return resTypeColor.HasValue;
            }
            if (type == typeof(Color) && pValorOriginal is int mintCor) {
               // The int is taken as a packed ARGB value.
               retorno = (TRetorno)(object)Color.FromArgb(mintCor);
               return true;
            }
            if (type == typeof(DateTime)) {
               if (pValorOriginal is string mstrDateTime) {
                  // Parsing uses the supplied culture, so day/month order follows it.
                  if (!DateTime.TryParse(mstrDateTime, culture, DateTimeStyles.None, out var resultado)) {
                     return RetornoVazio(isVazio, type, out retorno);
                  }
                  retorno = (TRetorno)(object)resultado;
                  return true;
               }
            }
            if (type == typeof(string) && pValorOriginal is DateTime mdtValor) {
               // The round-trip style format keeps milliseconds and the offset or Z designator,
               // always with invariant digits.
               retorno = (TRetorno)(object)mdtValor.ToString("yyyy-MM-ddTHH:mm:ss.fffK",CultureInfo.InvariantCulture)!;
               return true;
            }
            if (type == typeof(string) && pValorOriginal is DateTimeOffset mdtoValor) {
               retorno = (TRetorno)(object)mdtoValor.ToString("yyyy-MM-ddTHH:mm:ss.fffK",CultureInfo.InvariantCulture)!;
               return true;
            }
            // Reached only after the string-specific cases above; the string is treated as JSON
            // text for the target type. Malformed JSON yields the type default and false rather
            // than an exception.
            if (!type.IsPrimitive() && pValorOriginal is string mstrPrimitive) {
               try {
                  retorno = (TRetorno)JsonLib.JsonDeserialize(mstrPrimitive, type)!;
                  return true;
               } catch (JsonException) {
                  retorno = (TRetorno)type.GetDefault()!;
                  return false;
               }
            }
            if (type == typeof(Stream) && pValorOriginal is byte[] mbyteArray) {
               retorno = (TRetorno)(object)new MemoryStream(mbyteArray);
               return true;
            }
            // An enum source is first cast to int, so enum-to-enum conversion goes through the
            // numeric value.
            if (type.IsEnum) {
               if (pValorOriginal?.GetType().IsEnum == true) {
                  pValorOriginal = (int)pValorOriginal;
               }
               if (pValorOriginal is string mstrEnum) {
                  // The true argument is passed through to EnumUtil.TryParse with the type and
                  // text; a parse failure goes to RetornoVazio.
                  if (!EnumUtil.TryParse(type, mstrEnum, true, out var resTypeEnum)) {
                     return RetornoVazio(isVazio, type, out retorno);
                  }
                  retorno = (TRetorno)Enum.ToObject(type, resTypeEnum)!;
                  return true;

               } else if(pValorOriginal is int mIntEnum) {
                  // Undefined numbers are rejected except 0, which is accepted even when no member
                  // has that value.
                  if (!Enum.IsDefined(type, mIntEnum) && mIntEnum!=0) {
                     return RetornoVazio(isVazio, type, out retorno);
                  }
                  retorno = (TRetorno)Enum.ToObject(type, mIntEnum)!;
                  return true;
               } else {
                  // Any other source kind, such as a long or null, cannot become an enum here.
                  return RetornoVazio(isVazio, type, out retorno);
               }
            }
            if (pValorOriginal is JsonNode mjsNode) {
               // JSON node, element and document sources are deserialized with the shared JsonLib
               // options, and a null result for a string target is replaced by "".
               retorno = (TRetorno)System.Text.Json.JsonSerializer.Deserialize(mjsNode, type, JsonLib.DefaultOptions)!;
               if (type == typeof(string) && retorno == null) {
                  retorno = (TRetorno)(object)""!;
               }
               return true;
            }
            if (pValorOriginal is JsonElement mjsElement) {
               retorno = (TRetorno)System.Text.Json.JsonSerializer.Deserialize(mjsElement, type, JsonLib.DefaultOptions)!;
               if (type == typeof(string) && retorno == null) {
                  retorno = (TRetorno)(object)""!;
               }
               return true;
            }
            if (pValorOriginal is JsonDocument mjsDocument) {
               retorno = (TRetorno)System.Text.Json.JsonSerializer.Deserialize(mjsDocument, type, JsonLib.DefaultOptions)!;
               if (type == typeof(string) && retorno == null) {
                  retorno = (TRetorno)(object)""!;
               }
               return true;
            }
            
            // Objects that are not primitive become their JSON text when a string is requested.
            if (type == typeof(string) && !pValorOriginal.IsPrimitive()) {
               retorno = (TRetorno)(object)JsonLib.JsonSerialize(pValorOriginal)!;
               return true;
            }

            // All remaining pairs go to the general converter; its InvalidConversionException is
            // caught below and reported as a failure.
            retorno = (TRetorno)TB.ComponentModel.ObjectExtension.To(pValorOriginal, type)!;
            if (type == typeof(string) && retorno == null) {
               retorno = (TRetorno)(object)""!;
            }
            return true;
         } catch (InvalidConversionException) {
         } catch (ArgumentException) when (type == typeof(Color)) {
         }
         // Only reached through a caught exception, because every successful branch returns
         // earlier.
         return RetornoVazio(isVazio, type, out retorno);
      }

      /// <summary>
      /// Atribui o valor vazio ao retorno e indica falha na conversao
      /// </summary>
      private static bool RetornoVazio<TRetorno>(bool pIsVazio, Type pType, out TRetorno? retorno) {
         // Failure always returns false; only the value differs, null for a Nullable target and
         // the underlying type's default otherwise, such as 0 for int.
         if (pIsVazio) {
            retorno = (TRetorno?)(object)null!;
            return false;
         }
         retorno = (TRetorno)pType.GetDefault()!;
         return false;
      }
    }
}
