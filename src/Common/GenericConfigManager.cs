using System.Configuration;

namespace brideVo.Common
{
    /// <summary>
    /// Settings read from the program's App.config; tests may set them.
    /// </summary>
    public static class GenericConfigManager
    {
        public static bool DB_MESSAGE_LOGGING_ENABLED { get; set; } = ConfigurationManager.AppSettings["DB_MESSAGE_LOGGING_ENABLED"] == "true";

        public static string DB_CONNECTION_STRING { get; set; } = ConfigurationManager.ConnectionStrings["brideVo"]?.ConnectionString;
    }
}
