/*
 * Reports facts about the running program: the entry assembly's folder, file name, versions and
 * last write time, the runtime version, and which ProgramasEnum it is. Every query goes through
 * GetEntryAssembly, so setting CustomEntryAssembly redirects all of them. CustomCurrentProgramEnum
 * likewise overrides the lookup by file name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using JaldaTo.Applications;
using JaldaTo.Applications.Versions;
using System.Diagnostics;

namespace JaldaTo.Utils;

public static class ProgramUtil
{
    public static Assembly? CustomEntryAssembly { get; set; }
    public static ProgramasEnum? CustomCurrentProgramEnum { get; set; }

    public static Assembly GetEntryAssembly()
    {
        // Falls back from the override to the entry assembly, then to this library's own assembly,
        // because GetEntryAssembly can return null.
        var assembly = CustomEntryAssembly ?? Assembly.GetEntryAssembly();
        assembly ??= Assembly.GetExecutingAssembly();
        return assembly;
    }

    public static string GetPathProgram()
    {
        // A null directory, as for a root path, becomes an empty string.
        return Path.GetDirectoryName(GetEntryAssembly().Location) ?? "";
    }

    public static string GetProgramFileName()
    {
        return Path.GetFileName(GetEntryAssembly().Location);
    }

    public static string GetProgramFileNameWithoutExtension()
    {
        return Path.GetFileNameWithoutExtension(GetEntryAssembly().Location);
    }

    public static string GetProgramVersion()
    {
        // Outside the browser, versions are read from the file metadata at Location; browser
        // builds read the assembly attributes instead.
        if (!OperatingSystemLib.IsBrowser())
        {
            return FileVersionInfo.GetVersionInfo(GetEntryAssembly().Location).FileVersion ?? "";
        }
        
        return GetEntryAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? "";
    }

    public static string GetProgramProductVersion() {
        if (!OperatingSystemLib.IsBrowser())
        {
            return FileVersionInfo.GetVersionInfo(GetEntryAssembly().Location).ProductVersion ?? "";
        }
        
        return GetEntryAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
    }

    public static string? GetProgramCustomStringVersion()
    {
        return GetEntryAssembly().GetCustomAttribute<CustomVersionAttribute>()?.Version;
    }

    public static int? GetProgramCustomIntVersion()
    {
        return GetEntryAssembly().GetCustomAttribute<CustomVersionAttribute>()?.IntVersion;
    }
    
    /// <summary>
    /// Uses the file's last write time, in local time, as the program date.
    /// </summary>
    public static DateTime GetProgramData()
    {
        return File.GetLastWriteTime(GetEntryAssembly().Location);
    }
    
    public static string GetDotnetVersion()
    {
        try
        {
            var coreAssembly = typeof(System.Object).Assembly;
            // Candidates are chained through OrValue in this order: the core library's file
            // version, its assembly version, then ImageRuntimeVersion. An error is returned as
            // text instead of being thrown.
            return (coreAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version).OrValue(coreAssembly.GetCustomAttribute<AssemblyVersionAttribute>()?.Version ?? "")
                   .OrValue(coreAssembly.ImageRuntimeVersion);
        }
        catch (Exception e)
        {
            return e.ToString();
        }
    }
        
    public static string GetDotnetFriendlyName()
    {
        try
        {
            var version = new Version(GetDotnetVersion());
            // Version 4.0.30319 covers .NET Framework 4.5.x, so the revision picks the release.
            // For example, revision 18408 falls within 18400–18500 and reads 4.5.1. A string that
            // is not a version makes the constructor throw, and the exception text is returned.
            if (version.Major == 4 && version.Minor == 0 && version.Build == 30319)
            {
                var defaultName = ".NET Framework ";
                if (version.Revision <= 18399)
                {
                    return defaultName + "4.5";
                }

                if (version.Revision >= 18400 && version.Revision <= 18500)
                {
                    return defaultName + "4.5.1";
                }

                if (version.Revision >= 18501)
                {
                    return defaultName + "4.5.2";
                }
            }

            // .NET Core 
            return RuntimeInformation.FrameworkDescription;
        }
        catch (Exception e)
        {
            return e.ToString();
        }
    }

    public static ProgramasEnum GetCurrentProgramEnum()
    {
        // An override set to NAO_IDENTIFICADO counts as unset, so detection falls back to the file
        // name.
        if (CustomCurrentProgramEnum != null && CustomCurrentProgramEnum != ProgramasEnum.NAO_IDENTIFICADO)
            return CustomCurrentProgramEnum.Value;
        
        // The file name is upper-cased, so 'myapp.exe' gives 'MYAPP'. Two names map to members by
        // hand, and any other name is parsed as a member name; a numeric name also parses.
        var nome = GetProgramFileNameWithoutExtension().ToUpper();
        switch (nome)
        {
            case "VALMELOR_API_SERVER":
                return ProgramasEnum.VALMELOR_API;
            case "SIMPLES_API":
                return ProgramasEnum.VALMELOR_SIMPLES;
            default:
                if (Enum.TryParse(nome, out ProgramasEnum programa))
                    return programa;
                break;
        }
        
        return ProgramasEnum.NAO_IDENTIFICADO;
    }
}
