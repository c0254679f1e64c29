/*
 * Writes local-time-stamped lines to the console and to log.txt beside the executable, under one
 * lock so concurrent callers don't interleave lines.
 */
using System;
using System.IO;

namespace SmartBoardService.Helper
{
    static class LogHelper
    {
        static readonly object kilit = new object();
        static readonly string logDosyasi = Path.Combine(AppContext.BaseDirectory, "log.txt");

        public static void Ekle(string mesaj)
        {
            string satir = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {mesaj}";
            lock (kilit)
            {
                Console.WriteLine(satir);
                File.AppendAllText(logDosyasi, satir + Environment.NewLine);
            }
        }
    }
}
