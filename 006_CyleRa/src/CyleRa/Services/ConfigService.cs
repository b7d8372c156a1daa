using Microsoft.EntityFrameworkCore;
using JaldaTo;
using TaldaNo.Configuracoes;
using CyleRa.DataBase;
using CyleRa.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyleRa.Services {
	/// <summary>
	/// Two caches. CachePropriedade holds converted values per key, including null for "not found".
	/// CachePropriedadeDB holds the raw strings loaded in bulk; while it is null, misses go to the
	/// database.
	/// </summary>
	public class ConfigService {
		protected readonly DBContextFactory DBContextFactory;
		protected Dictionary<string, object> CachePropriedade { get; set; } = new Dictionary<string, object>();
		private Dictionary<string, string> CachePropriedadeDB { get; set; }

		public ConfigService(DBContextFactory pDBContextFactory) {
			DBContextFactory = pDBContextFactory;
		}

		/// <summary>
		/// Carrega uma propriedade em memoria caso não esteja no cache, caso não exista a propriedade valor sera default
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="pPropriedade"></param>
		/// <returns></returns>
		public async Task<T> Get<T>(PropriedadeTyped<T> pPropriedade, bool ignoraCache = false) {
			return await Get<T>(pPropriedade, pPropriedade.Value, ignoraCache);
		}

		/// <summary>
		/// Carrega uma propriedade em memoria caso não esteja no cache, caso não exista a propriedade valor sera defaultValue
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="pPropriedade"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public async Task<T> Get<T>(PropriedadeTyped<T> pPropriedade, T defaultValue, bool ignoraCache = false) {
			// Keys are upper-cased and trimmed: " abc " becomes "ABC". Set writes rows with this
			// form, and the bulk cache is keyed by the stored Id as is.
			string key = pPropriedade.Id.ToUpper().Trim();

			object valueEncontrado;
			bool encontrado;
			lock (CachePropriedade) {
				encontrado = CachePropriedade.TryGetValue(key, out valueEncontrado);
			}

			if (ignoraCache || !encontrado) {
				string strEncontrado = null;
				// Read once into a local, so a ClearCache running meanwhile does not null it under
				// this method.
				var cachePropriedadeDB = CachePropriedadeDB;

				/// se cache de propriedadeDB é null, busca propriedade direto do banco
				if (!ignoraCache && cachePropriedadeDB != null) {
					lock (cachePropriedadeDB) {
						// With the bulk cache loaded, a missing key counts as not found and no
						// query is made.
						if (!cachePropriedadeDB.TryGetValue(key, out strEncontrado)) strEncontrado = null;
					}
				}
				else {
					// ignoraCache skips both caches and reads this key from the database.
					var propriedade = await (DBContextFactory.NewDBContextApp(true).Propriedade).GetAsync(key, true);
					strEncontrado = propriedade?.ValueString;
				}

				if (strEncontrado != null) {
					try {
						valueEncontrado = strEncontrado.To<T>();
					}
					catch (Exception e) {
						// A value that fails to convert is reported without any message and
						// treated as absent, so the default is returned.
						await Error.HandleException(e, false, false);
						valueEncontrado = null;
					}
				}
				else {
					valueEncontrado = null;
				}

				lock (CachePropriedade) {
					// Null is cached too, so an absent property is not queried again until
					// ClearCache or ignoraCache.
					CachePropriedade[key] = valueEncontrado;
				}
			}

			return (dynamic) (valueEncontrado ?? defaultValue);
		}

		public T GetSync<T>(PropriedadeTyped<T> pPropriedade) {
			return Get<T>(pPropriedade).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Altera uma propriedade no banco e no cache, caso pNewValue seja null o valor é resetado para o default
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="pPropriedade"></param>
		/// <param name="pNewValue"></param>
		/// <returns></returns>
		public async Task Set<T>(PropriedadeTyped<T> pPropriedade, T pNewValue = default(T)) {
			string key = pPropriedade.Id.ToUpper().Trim();
			// Only a null value resets to pPropriedade.Value. For value types default(T) is never
			// null, so 0 or false is stored as given.
			T newValue = pNewValue ?? pPropriedade.Value;

			lock (CachePropriedade) {
				CachePropriedade[key] = newValue;
			}

			string newValueStr = null;
			if (newValue != null) newValueStr = newValue.To<string>();

			//se cache de propriedadeDB estiver carregada, atualiza a propriedade na memoria
			var cachePropriedadeDB = CachePropriedadeDB;
			// Keeps the bulk cache in step, so later reads from it see the new value.
			if (cachePropriedadeDB != null) {
				lock (cachePropriedadeDB) {
					cachePropriedadeDB[key] = newValueStr;
				}
			}

			var dbContext = DBContextFactory.NewDBContextApp(true);
			var propriedade = await (dbContext.Propriedade).GetAsync(key, true);
			// Upsert: updates the existing row or inserts one with the normalized key.
			if (propriedade != null) {
				propriedade.ValueString = newValueStr;
			}
			else {
				propriedade = new PropriedadeModel { Id = key, ValueString = newValueStr };
				dbContext.Add(propriedade);
			}
			await dbContext.SaveChangesAsync();
		}

		public void SetSync<T>(PropriedadeTyped<T> pPropriedade, T pNewValue = default(T)) {
			Set<T>(pPropriedade, pNewValue).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Limpa o cache de propriedades
		/// </summary>
		public void ClearCache() {
			lock (CachePropriedade) {
				CachePropriedade.Clear();
			}
			// Until CarregaPropriedadesCache runs again, each uncached key is read from the
			// database.
			CachePropriedadeDB = null;
		}

		/// <summary>
		/// Carrega as propriedades do banco para o cache
		/// </summary>
		public async Task CarregaPropriedadesCache() {
			CachePropriedadeDB = await (DBContextFactory.NewDBContextApp(false).Propriedade).ToDictionaryAsync(p => p.Id, p => p.ValueString);
		}

		/// <summary>
		/// Limpa a data de atualização da propriedade
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		private async Task ResetDateUpdated(string key) {
			var dbContext = DBContextFactory.NewDBContextApp(true);
			var propriedade = await (dbContext.Propriedade).GetAsync(key, true);
			if (propriedade != null) {
				propriedade.DateUpdated = null;
			}

			await dbContext.SaveChangesAsync();
		}

		public async Task ResetPropriedades() {
			var ListPropriedade = await ((DBContextFactory.NewDBContextApp(true).Propriedade)).ToObservableCollectionAsync();
			// Each property is reset with its own context and save.
			await ListPropriedade.ForEachAsync(async (PropriedadeModel propriedade) => { await ResetDateUpdated(propriedade.Id); });
		}
	}
}
