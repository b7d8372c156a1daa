/*
 * Keeps the app's files under one base folder inside the platform app folder, and every relative
 * name and subfolder is resolved through GetPathFile. Downloads from the server open a stream and
 * hand it to SalvarArquivo, which replaces or keeps any existing copy. SalvarArquivoComProgresso
 * does the same through a buffered copy loop that writes a percentage into a StatusProgresso
 * object. RemoveTodosArquivos deletes the base folder. When a user is logged in, it also clears
 * the stored download markers on product image and attribute rows and resets the configuration
 * properties.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using JaldaTo;
using JaldaTo.Exceptions;
using JaldaTo.Files;
using JaldaTo.Valmelor_Api;
using JaldaTo.Utils;
using TaldaNo.Produtos;
using CyleRa.Configuration;
using CyleRa.DataBase;
using CyleRa.Services.Sincronizacao;
using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace CyleRa.Services
{
    public class FileService
    {
        /// <summary>
        /// Resolved lazily in RemoveTodosArquivos to get the database context factory, LoginService
        /// and so on at call time.
        /// </summary>
        private readonly IServiceProvider ServiceProvider;
        private readonly ISpecificPlatform SpecificPlatform;
        private readonly ConfigService ConfigService;

        public FileService(IServiceProvider pServiceProvider, ISpecificPlatform pSpecificPlatform, ConfigService pConfigService)
        {
            ServiceProvider = pServiceProvider;
            SpecificPlatform = pSpecificPlatform;
            ConfigService = pConfigService;
        }

        public string GetBasePath()
        {
            // Root for GetPathFile, GetFile, the Android assets folder and RemoveTodosArquivos,
            // which deletes this whole folder.
            return Path.Combine(SpecificPlatform.GetAppFolder(), "Valmelor");
        }


        public async Task DownloadImagemServidor(string pFileNameServer, string pFileDest, int pWidth, string pSubPasta = "", bool pIgnorarSeExistir = false)
        {
            // The server path becomes "download/imagem/{name}?width={pWidth}", so a width of 300
            // asks the server for that image at width 300.
            await DownloadArquivoServidor($"imagem/{pFileNameServer}?width={pWidth}", pFileDest, pSubPasta, pIgnorarSeExistir);
        }

        public async Task DownloadArquivoServidor(string pFileNameServer, string pFileDest, string pSubPasta = "", bool pIgnorarSeExistir = false)
        {
            // Checked before any HTTP call so an existing local file costs no request.
            if (pIgnorarSeExistir)
            {
                if (await FileAsync.ExistsAsync(GetPathFile(pFileDest, pSubPasta)))
                {
                    return;
                }
            }
            // A null or empty server name means there is no remote file, so any local copy at the
            // destination is removed instead of downloaded.
            if (!String.IsNullOrEmpty(pFileNameServer))
            {
                using var httpClient = await LibHttpApi.NewClient();
                using var streamArquivo = await httpClient.GetStreamAsync("download/" + pFileNameServer);
                // The ignore flag is passed on, so a file that appears during the request is still
                // kept.
                await SalvarArquivo(streamArquivo, pFileDest, pSubPasta, pIgnorarSeExistir);
            }
            else
            {
                string file = GetPathFile(pFileDest, pSubPasta);
                if (await FileAsync.ExistsAsync(file))
                {
                    await FileAsync.DeleteAsync(file);
                }
            }
        }

        public async Task<string> SalvarArquivo(Stream pStreamArquivo, string pFileName, string pSubPasta = "", bool pIgnorarSeExistir = false)
        {
            // Creates the destination folder first so FileStream can create the file even in a new
            // subfolder.
            string fileDestPath = GetPathFile(pFileName, pSubPasta);
            await DirectoryAsync.CreateDirectoryAsync(Path.GetDirectoryName(fileDestPath));
            // With pIgnorarSeExistir an existing file is returned untouched and the stream is not
            // read.
            if (await FileAsync.ExistsAsync(fileDestPath) && pIgnorarSeExistir)
            {
                return fileDestPath;
            }
            if (await FileAsync.ExistsAsync(fileDestPath))
            {
                await FileAsync.DeleteAsync(fileDestPath);
            }
            // Tells the catch block whether the FileStream was opened, meaning a partial file may
            // exist on disk.
            var arquivoCriado = false;
            try
            {
                using (var fileStream = new FileStream(fileDestPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    arquivoCriado = true;
                    // Reset before and after the copy, so the stream is reset both before and
                    // after it is read.
                    pStreamArquivo.ResetStream();
                    await pStreamArquivo.CopyToAsync(fileStream);
                    pStreamArquivo.ResetStream();
                }
            }
            catch (IOException)
            {
                // If the file was opened, the partial file is deleted and the exception is
                // rethrown. If opening failed but a file still exists at the path, the exception
                // is swallowed and the path is returned.
                if (arquivoCriado){ File.Delete(fileDestPath); }
                if (!File.Exists(fileDestPath)){ throw; }
            }
            return fileDestPath;
        }

        /// <summary>
        /// Unlike SalvarArquivo, this has no IOException handling, and progress goes to
        /// ProgressoDownload. pTamanhoArquivo may be null when the size is unknown.
        /// </summary>
        public async Task<string> SalvarArquivoComProgresso(Stream pStreamArquivo, string pFileName, long? pTamanhoArquivo, StatusProgresso ProgressoDownload, string pSubPasta = "", bool pIgnorarSeExistir = false)
        {
            string fileDestPath = GetPathFile(pFileName, pSubPasta);
            await DirectoryAsync.CreateDirectoryAsync(Path.GetDirectoryName(fileDestPath));
            if (await FileAsync.ExistsAsync(fileDestPath) && pIgnorarSeExistir)
            {
                return fileDestPath;
            }
            if (await FileAsync.ExistsAsync(fileDestPath))
            {
                await FileAsync.DeleteAsync(fileDestPath);
            }
            await CopyToAsyncWithProgress(pTamanhoArquivo, pStreamArquivo, fileDestPath, ProgressoDownload);
            return fileDestPath;
        }


        private async Task CopyToAsyncWithProgress(long? totalDownloadSize, Stream contentStream, string pDestino, StatusProgresso ProgressoDownload)
        {
            // totalBytesRead drives the percentage, and readCount throttles how often it is
            // reported.
            var totalBytesRead = 0L;
            var readCount = 0L;
            // A rented pool buffer can be longer than 8192 bytes, so reads use buffer.Length
            // rather than the requested size.
            var buffer = ArrayPool<byte>.Shared.Rent(8192);
            var isMoreToRead = true;

            ProgressoDownload.MensagemProgresso = "Baixando atualização...";

            using (var fileStream = new FileStream(pDestino, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
            {
                do
                {
                    var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        // Ending the stream reports once more, so the final percentage reflects
                        // every byte written, for example 100 when the known size matches.
                        isMoreToRead = false;
                        await ReportProgress(totalDownloadSize, totalBytesRead, ProgressoDownload);
                        continue;
                    }

                    await fileStream.WriteAsync(buffer, 0, bytesRead);

                    totalBytesRead += bytesRead;
                    readCount++;

                    // Reports on every 100th non-empty read, so at most 100 buffers' worth of
                    // data, roughly 800 KB with an 8 KB buffer, is copied between updates.
                    if (readCount % 100 == 0)
                    {
                        await ReportProgress(totalDownloadSize, totalBytesRead, ProgressoDownload);
                    }
                }
                while (isMoreToRead);
            }

            ArrayPool<byte>.Shared.Return(buffer);
        }

        private async Task ReportProgress(long? totalDownloadSize, long totalBytesRead, StatusProgresso ProgressoDownload)
        {
            // Without a known total size nothing is reported, and the percentage keeps its
            // previous value.
            if (totalDownloadSize.HasValue)
            {
                // Rounded to two decimals. For example, 1,048,576 of 4,194,304 bytes gives 25.0.
                var percentage = Math.Round(totalBytesRead / (double)totalDownloadSize.Value * 100.0, 2);
                ProgressoDownload.Percentual = percentage;
            }
        }


        public async Task<string> CopyFile(string pFileOrigem, string pPastaDestino)
        {
            if (!await FileAsync.ExistsAsync(pFileOrigem))
            {
                throw new ValmelorException("O arquivo informado não existe!");
            }
            // The destination name is the MD5 result from Crypto.HashMd5 for the source plus its
            // original extension, so the same source maps to the same name.
            string filename = await JaldaTo.Cryptos.Crypto.HashMd5(pFileOrigem) + Path.GetExtension(pFileOrigem);

            // Here pPastaDestino is used as a subfolder of the base path, not as an absolute
            // folder.
            string fileDest = GetPathFile(filename, pPastaDestino);

            await DirectoryAsync.CreateDirectoryAsync(Path.GetDirectoryName(fileDest));
            // Creates the subfolder first, because the copy target may be in a folder that does
            // not exist yet.
            await FileAsync.CopyAsync(pFileOrigem, fileDest, false);

            return fileDest;
        }


        public Stream GetResourceFile(string pResource)
        {
            return Assembly.GetExecutingAssembly().GetResourceStream(pResource);
        }

        /// <summary>
        /// Returns null when the file does not exist. Otherwise the caller gets an open read stream
        /// and must dispose it.
        /// </summary>
        public FileStream GetFile(string pArquivo, string pSubPasta = "")
        {
            FileStream file = null;
            string caminho = GetPathFile(pArquivo, pSubPasta);
            if (File.Exists(caminho))
            {
                file = File.OpenRead(caminho);
            }
            return file;
        }

        public string GetPathFile(string pArquivo, string pSubPasta = "")
        {
            // An empty pSubPasta drops out of Path.Combine, giving base/pArquivo.
            return Path.Combine(GetBasePath(), pSubPasta, pArquivo);
        }

        
        /// <summary>
        /// Same null-or-open-stream contract as GetFile, but resolved against the platform assets
        /// folder.
        /// </summary>
        public FileStream GetFilePlatformAssets(string pArquivo) 
        {
            FileStream file = null;
            string caminho = GetPathFilePlatformAssets(pArquivo);
            if (File.Exists(caminho))
            {
                file = File.OpenRead(caminho);
            }
            return file;
        }

        public string GetPathFilePlatformAssets(string pArquivo)
        {
            string caminho = Path.Combine(GetBasePathPlatformAssets(), pArquivo);
            // Asks the platform layer to extract the asset to this path before the path is
            // returned, so callers can open it directly.
            SpecificPlatform.ExtraiAssets(caminho);
            return caminho;
        }

        private string GetBasePathPlatformAssets()
        {
            string retorno = "";
            // Runtime platforms not listed here leave the base empty, so Path.Combine returns just
            // the asset name as a relative path.
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case "iOS":
                    retorno = JaldaTo.Utils.ProgramUtil.GetPathProgram();
                    break;
                case "Android":
                    retorno = Path.Combine(GetBasePath(), "Assets");
                    break;
                case "UWP":
                    retorno = Path.GetDirectoryName(JaldaTo.Utils.ProgramUtil.GetPathProgram());
                    break;
            }
            return retorno;
        }


        /// <summary>
        /// The folder is deleted before the database is touched, so a failed delete stops with a
        /// ValmelorException and leaves the rows unchanged.
        /// </summary>
        public async Task RemoveTodosArquivos()
        {
            try
            {
                string pathBase = GetBasePath();
                if (await JaldaTo.Files.DirectoryAsync.ExistsAsync(pathBase))
                {
                    await JaldaTo.Files.DirectoryAsync.DeleteAsync(pathBase, true);
                }

                var dbContextFactory = ServiceProvider.GetRequiredService<DBContextFactory>();


                LoginService loginService = ServiceProvider.GetRequiredService<LoginService>();
                // Database markers are reset only for a logged-in user; otherwise only the files
                // are removed.
                if (await loginService.IsLogged())
                {
                    // AsTracking is needed so the nulling below is saved by SaveChangesAsync.
                    using (var context = dbContextFactory.NewDBContext())
                    {
                        (await context.ProdutoImagem.Where(i => i.DataDownloadImagem != null).AsTracking().ToListAsync()).ForEach(imagem =>
                        {
                            imagem.DataDownloadImagem = null;
                            imagem.ErroDownloadImagem = null;
                        });

                        (await context.ProdutoAtributo.Where(i => i.DataDownloadImagem != null).AsTracking().ToListAsync()).ForEach(imagem =>
                        {
                            imagem.DataDownloadImagem = null;
                            imagem.ErroDownloadImagem = null;
                        });

                        // Properties are reset before the row changes are saved, inside the same
                        // context's lifetime.
                        await ConfigService.ResetPropriedades();
                        await context.SaveChangesAsync();
                    }
                }
            }
            catch (IOException)
            {

                // Only IOException is translated into this user-facing message. Other failures,
                // including database errors, propagate unchanged.
                throw new ValmelorException("Não foi possível remover todos os arquivos. Caso o problema persistir reabra o aplicativo e tente novamente.");
            }
        }

        /// <summary>
        /// Writes the current directory, the program path and every Environment.SpecialFolder value
        /// to the console, one line each.
        /// </summary>
        public static void LogDevicePaths()
        {
            Console.WriteLine("Caminhos do dispositivo:");

            Console.WriteLine("Current directory: " + System.IO.Directory.GetCurrentDirectory());
            Console.WriteLine("App directory: " + ProgramUtil.GetPathProgram());

            EnumUtil.GetValues<Environment.SpecialFolder>().ForEach(f =>
            {
                Console.WriteLine(f.ToString() + ": " + Environment.GetFolderPath(f));
            });
        }
    }
}
