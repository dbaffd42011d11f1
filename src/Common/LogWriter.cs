using System;

namespace brideVo.Common
{
    /// <summary>
    /// Writes each log entry as one timestamped line on the console; errors go to standard error.
    /// </summary>
    public static class LogWriter
    {
        public static void WriteErrorLog(string fileName, string className, string methodName, string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} ERROR {1} {2}.{3}: {4}", DateTime.Now, fileName, className, methodName, message);
        }

        public static void WriteInfoLog(string source, string message)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} INFO {1}: {2}", DateTime.Now, source, message);
        }
    }
}
