/*
 * Platform hooks the update service needs: update permission, download folder, package name and
 * starting an install.
 */
using System.Threading.Tasks;

namespace CyleRa.Services
{
	public interface IAtualizador
	{
		public bool PermiteAtualizacao
		{
			get;
		}

		public Task<string> GetDownloadFolder();
		public Task<string> GetPackageName();
		public Task IniciarInstalacao(string pPath);
	}
}
