/*
 * Satisfies IApiConfig without any configuration: each member throws NotImplementedException as
 * soon as it is called, before any task is returned.
 */
using System;
using System.Threading.Tasks;

namespace JaldaTo.Valmelor_Api
{
	internal class ApiConfigFakeService : IApiConfig
	{
		public Task<string> GetToken() => throw new NotImplementedException();

		public Task<int> GetTokenExpiration() => throw new NotImplementedException();

		public Task<string> GetTokenKey() => throw new NotImplementedException();

		public Task<string> GetUrlApi() => throw new NotImplementedException();

		public Task SetToken(string pToken) => throw new NotImplementedException();
	}
}
