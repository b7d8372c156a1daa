/*
 * Plain holder for an APK's numeric version code and version name.
 */
namespace TaldaNo.Geral.Model
{
    public class ApkInfoModel
    {
        public int VersionCode { get; set; }
        public string VersionName { get; set; } = "";
    }
}
