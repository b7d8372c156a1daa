// Gap filled: small JaldaTo types named by the first commit but declared nowhere (DI, config repositories,
// program identity, logging, files, tasks, crypto helpers, JSON exception converter).
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using JaldaTo.Exceptions.Log;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace JaldaTo
{
    /// <summary>The process-wide service provider that JaldaTo resolves its services from.</summary>
    public static class LibDI
    {
        public static IServiceProvider? GlobalServiceProvider { get; set; }

        /// <summary>The provider to resolve from (the global one).</summary>
        public static IServiceProvider? ServiceProvider
        {
            get => GlobalServiceProvider;
            set => GlobalServiceProvider = value;
        }
    }

    /// <summary>A configuration key (see <see cref="LibCfg{T}"/>).</summary>
    public interface ILibCfg
    {
        string Key { get; }
    }

    public enum Arquitetura
    {
        x86,
        x64
    }

    /// <summary>Writes lines and exceptions to the program's daily log file (Logs/log_yyyy-MM-dd.log) and to the debug output.</summary>
    public static class Logs
    {
        private static readonly CustomLoggerFile File = new();

        public static void Log(string pMensagem)
        {
            Debug.WriteLine(pMensagem);
            try
            {
                File.EscreverArquivo($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {pMensagem}");
            }
            catch
            {
                // a log must never break the caller
            }
        }

        public static void Log(Exception pException, string pMensagem = "")
        {
            Debug.WriteLine(pMensagem.StrCat("\n", pException.ToString()));
            try
            {
                File.Log(pException, pMensagem);
            }
            catch
            {
                // a log must never break the caller
            }
        }
    }
}

namespace JaldaTo.Utils
{
    public static class OperatingSystemLib
    {
        public static bool IsBrowser() => OperatingSystem.IsBrowser();
    }
}

namespace JaldaTo.Cfgs
{
    /// <summary>A place where configuration values live (command line, file, memory, database...).</summary>
    public interface IConfigRepository
    {
        List<string> SupportedRepositories { get; }
        Task<LibCfgRetorno?> Get<T>(LibCfg<T> pCfg, int? idArea = null);
        Task<List<LibCfgRetorno>> GetList(List<ILibCfg> pCfgs, int? idArea = null);
        Task Set<T>(LibCfg<T> pCfg, string pNewValueString, T pNewValueOriginal, int? idArea = null);
        Task Delete<T>(LibCfg<T> pCfg, int? idArea = null);
    }

    public interface IConfigRepositorySync
    {
        LibCfgRetorno? GetSync<T>(LibCfg<T> pCfg);
    }
}

namespace JaldaTo.Utils.DI
{
    /// <summary>Marks a class for registration in the container, with its lifetime (Transient when not given).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class InjectableAttribute : Attribute
    {
        public ServiceLifetime Lifetime { get; }

        public InjectableAttribute() : this(ServiceLifetime.Transient) { }

        public InjectableAttribute(ServiceLifetime lifetime)
        {
            Lifetime = lifetime;
        }
    }

    public static class IServiceCollectionExtension
    {
        /// <summary>
        /// Registers JaldaTo's own services: every [Injectable] class of JaldaTo as itself and as its JaldaTo interfaces,
        /// plus the crash-report and e-mail services. Uses TryAdd, so what the application registers wins.
        /// </summary>
        public static IServiceCollection RegisterAllServices(IServiceCollection services)
        {
            var assembly = typeof(IServiceCollectionExtension).Assembly;
            foreach (var type in assembly.GetTypes())
            {
                if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition)
                    continue;
                var attr = type.GetCustomAttribute<InjectableAttribute>();
                if (attr == null)
                    continue;
                services.TryAdd(new ServiceDescriptor(type, type, attr.Lifetime));
                foreach (var itf in type.GetInterfaces().Where(i => i.Assembly == assembly))
                    services.TryAdd(new ServiceDescriptor(itf, type, attr.Lifetime));
            }
            services.TryAddTransient<JaldaTo.Exceptions.RegistraValmelor.RegistraExceptionService>();
            services.TryAddSingleton<JaldaTo.Email.EmailConnectionFactory>();
            services.TryAddTransient<JaldaTo.Integrations.Correios.CorreiosService>();
            return services;
        }
    }
}

namespace JaldaTo.Applications
{
    /// <summary>The vendor's programs; the value is the program id sent to the vendor portal.</summary>
    public enum ProgramasEnum
    {
        NAO_IDENTIFICADO = 0,
        VALMELOR_API = 1,
        VALMELOR_SIMPLES = 2,
        Caronte = 3,
    }
}

namespace JaldaTo.Applications.Versions
{
    /// <summary>A program version of the vendor's own, beside the assembly version.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class CustomVersionAttribute : Attribute
    {
        public string Version { get; }
        public int? IntVersion { get; }

        public CustomVersionAttribute(string version)
        {
            Version = version;
            IntVersion = int.TryParse(new string(version.Where(char.IsDigit).ToArray()), out var v) ? v : null;
        }

        public CustomVersionAttribute(string version, int intVersion)
        {
            Version = version;
            IntVersion = intVersion;
        }
    }
}

namespace JaldaTo.Files
{
    /// <summary>File operations as tasks.</summary>
    public static class FileAsync
    {
        public static Task<bool> ExistsAsync(this string? path) => Task.FromResult(!string.IsNullOrEmpty(path) && File.Exists(path));

        public static Task<string[]> ReadAllLinesAsync(string path) => File.ReadAllLinesAsync(path);

        public static Task<string> ReadAllTextAsync(string path) => File.ReadAllTextAsync(path);

        public static Task WriteAllTextAsync(string path, string text) => File.WriteAllTextAsync(path, text);

        public static Task DeleteAsync(this string path)
        {
            if (File.Exists(path))
                File.Delete(path);
            return Task.CompletedTask;
        }

        public static async Task CopyAsync(string source, string dest, bool overwrite = false)
        {
            await using var from = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true);
            await using var to = new FileStream(dest, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, true);
            await from.CopyToAsync(to);
        }
    }

    /// <summary>Directory operations as tasks.</summary>
    public static class DirectoryAsync
    {
        public static Task<bool> ExistsAsync(string? path) => Task.FromResult(!string.IsNullOrEmpty(path) && Directory.Exists(path));

        public static Task CreateDirectoryAsync(string? path)
        {
            if (!string.IsNullOrEmpty(path))
                Directory.CreateDirectory(path);
            return Task.CompletedTask;
        }

        public static Task DeleteAsync(string path, bool recursive = false)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, recursive);
            return Task.CompletedTask;
        }

        public static Task<string[]> GetFilesAsync(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly) =>
            Task.FromResult(Directory.Exists(path) ? Directory.GetFiles(path, searchPattern, searchOption) : Array.Empty<string>());
    }
}

namespace JaldaTo.Tasks
{
    public static class TaskUtil
    {
        /// <summary>Continues the caller on a thread-pool thread, with no synchronization context (off the UI thread).</summary>
        public static async Task ChangeThread()
        {
            await new ThreadPoolAwaitable();
        }

        private readonly struct ThreadPoolAwaitable : System.Runtime.CompilerServices.ICriticalNotifyCompletion
        {
            public ThreadPoolAwaitable GetAwaiter() => this;
            public bool IsCompleted => SynchronizationContext.Current == null && Thread.CurrentThread.IsThreadPoolThread;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => ThreadPool.QueueUserWorkItem(_ => continuation());
            public void UnsafeOnCompleted(Action continuation) => ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);
        }

        /// <summary>Starts the work and does not wait for it; a failure is written to the log.</summary>
        public static void RunNoWait(Func<Task> pFunc)
        {
            _ = RunLogged(pFunc);
        }

        private static async Task RunLogged(Func<Task> pFunc)
        {
            try
            {
                await pFunc();
            }
            catch (Exception ex)
            {
                Logs.Log(ex, "Erro em tarefa executada sem espera");
            }
        }

        /// <summary>Runs async work to its end from synchronous code (on the thread pool, so no UI deadlock).</summary>
        public static T RunSync<T>(Func<Task<T>> pFunc) => Task.Run(pFunc).GetAwaiter().GetResult();

        public static void RunSync(Func<Task> pFunc) => Task.Run(pFunc).GetAwaiter().GetResult();
    }

    public static class TaskExtensions
    {
        /// <summary>Awaits a task that may be null (giving default).</summary>
        public static async Task<T?> NullAwait<T>(this Task<T>? pTask) => pTask == null ? default : await pTask;

        public static async Task<IEnumerable<R>> SelectAsync<T, R>(this IEnumerable<T> pItens, Func<T, Task<R>> pSelector) =>
            await Task.WhenAll(pItens.Select(pSelector));
    }
}

namespace JaldaTo.Cryptos
{
    public enum SymetricCryptoType
    {
        AES,
        DES
    }

    public static class LibRandom
    {
        /// <summary>Cryptographically strong random bytes.</summary>
        public static byte[] GetBytes(int pQuantidade) => RandomNumberGenerator.GetBytes(pQuantidade);
    }
}

namespace JaldaTo.Json.NewtonsoftMigrate
{
    public enum NullValueHandling
    {
        Include = 0,
        Ignore = 1
    }
}

namespace JaldaTo.Json
{
    /// <summary>
    /// JSON form of the JaldaTo exceptions: their own public properties (JsonPropertyName honoured, JsonIgnore and
    /// System.Exception's members left out); reading fills the same properties, ignoring unknown ones.
    /// </summary>
    public class ValmelorExceptionJsonConverter<T> : JsonConverter<T> where T : Exception
    {
        private static List<(string Name, PropertyInfo Prop)> Props(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0
                            && p.DeclaringType != typeof(Exception)
                            && p.GetCustomAttribute<JsonIgnoreAttribute>() == null
                            && p.GetMethod?.GetBaseDefinition().DeclaringType != typeof(Exception))
                .Select(p => (p.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? p.Name, p))
                .GroupBy(x => x.Item1, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();

        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;
            if (reader.TokenType != JsonTokenType.StartObject)
                throw new JsonException($"Objeto esperado para {typeToConvert.Name}");
            var result = (T)Activator.CreateInstance(typeToConvert)!;
            var props = Props(typeToConvert);
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                    return result;
                var name = reader.GetString() ?? "";
                reader.Read();
                var found = props.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                var prop = found.Prop;
                if (prop == null || prop.SetMethod == null || !prop.SetMethod.IsPublic)
                {
                    reader.Skip();
                    continue;
                }
                var targetType = prop.PropertyType == typeof(IDictionary) ? typeof(Dictionary<string, object?>) : prop.PropertyType;
                var value = JsonSerializer.Deserialize(ref reader, targetType, options);
                if (value != null || !prop.PropertyType.IsValueType)
                    prop.SetValue(result, value);
            }
            throw new JsonException("JSON incompleto");
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            foreach (var (name, prop) in Props(value.GetType()))
            {
                object? v;
                try { v = prop.GetValue(value); }
                catch { continue; }
                writer.WritePropertyName(name);
                WriteValue(writer, v, options);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object? v, JsonSerializerOptions options)
        {
            if (v == null)
            {
                writer.WriteNullValue();
                return;
            }
            if (v is IDictionary dic)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry e in dic)
                {
                    writer.WritePropertyName(e.Key?.ToString() ?? "");
                    WriteValue(writer, e.Value, options);
                }
                writer.WriteEndObject();
                return;
            }
            JsonElement element;
            try
            {
                element = JsonSerializer.SerializeToElement(v, v.GetType(), options);
            }
            catch (Exception)
            {
                writer.WriteStringValue(v.ToString());
                return;
            }
            element.WriteTo(writer);
        }
    }
}

namespace JaldaTo.Exceptions.RegistraValmelor
{
    /// <summary>Collects what a crash report carries.</summary>
    public interface IColetorExcecaoService
    {
        Task<DadosExcecao> GetDadosExcecao(Exception pEx);
    }
}
