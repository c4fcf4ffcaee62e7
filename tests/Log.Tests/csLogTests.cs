using System;
using System.Configuration;
using System.IO;
using Xunit;

namespace Log
{
    public class csLogTests
    {
        #region Fichero

        /// <summary>
        ///     Las entradas Info y Show se añaden a AppLog.log, creando la carpeta si falta.
        /// </summary>
        [Fact]
        public void WriteLog_anota_Info_y_Show_en_AppLog()
        {
            string path = ConfigurationSettings.AppSettings["path_log"];
            if (Directory.Exists(path))
                Directory.Delete(path, true);

            ILog log = new csLog();
            Assert.True(log.WriteLog(csLog.LogTypus.Info, new Exception("entrada info"), null));
            Assert.True(log.WriteLog(csLog.LogTypus.Show, new Exception("entrada show"), null));

            string[] lines = File.ReadAllLines(Path.Combine(path, "AppLog.log"));
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\[\d{2}/\d{2}/\d{4} \d{2}:\d{2}:\d{2}:\d{3}\]: INFO: entrada info", lines[0]);
            Assert.Matches(@"^\[[^\]]+\]: entrada show", lines[1]);
        }

        #endregion
    }
}
