/*
 * Writes one Info entry, one Error entry with a 16×16 image and one Send entry through ILog,
 * printing each WriteLog result to the console.
 */
using System;
using System.Drawing;

namespace Log
{
    class Program
    {
        static void Main()
        {
            ILog log = new csLog();
            Console.WriteLine("Info: " + log.WriteLog(csLog.LogTypus.Info, new Exception("Inicio del ejemplo"), null));
            Console.WriteLine("Error: " + log.WriteLog(csLog.LogTypus.Error, new Exception("Error de ejemplo"), new Bitmap(16, 16)));
            Console.WriteLine("Send: " + log.WriteLog(csLog.LogTypus.Send, new Exception("Evento de ejemplo"), null));
        }
    }
}
