namespace TaldeVia.Models
{
    /// <summary>
    /// The [versionInformation] values of version.ini that App keeps beside Version.
    /// </summary>
    public class IniConfig
    {
        public string Copyright { get; set; }

        public string Period { get; set; }
    }
}
