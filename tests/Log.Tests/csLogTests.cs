/*
 * Tests csLog through ILog against the configured settings. Info and Show entries go to AppLog.log
 * under path_log. Error entries are mailed to email_alert, and the mail is read back as an .eml
 * file from the folder named by SMTP_STUB_DIR. Configuration errors are checked by running
 * WriteLog in a separate AppDomain that reads its own configuration file.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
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
            // Deleting the folder first makes the two-line count exact and shows that WriteLog
            // creates the folder itself.
            string path = ConfigurationSettings.AppSettings["path_log"];
            if (Directory.Exists(path))
                Directory.Delete(path, true);

            ILog log = new csLog();
            Assert.True(log.WriteLog(csLog.LogTypus.Info, new Exception("entrada info"), null));
            Assert.True(log.WriteLog(csLog.LogTypus.Show, new Exception("entrada show"), null));

            string[] lines = File.ReadAllLines(Path.Combine(path, "AppLog.log"));
            Assert.Equal(2, lines.Length);
            // Info lines start with a bracketed timestamp of two-, two- and four-digit date parts
            // and a time with three-digit milliseconds, followed by the INFO label.
            Assert.Matches(@"^\[\d{2}/\d{2}/\d{4} \d{2}:\d{2}:\d{2}:\d{3}\]: INFO: entrada info", lines[0]);
            // Show entries carry no type label, so only the timestamp comes before the message.
            Assert.Matches(@"^\[[^\]]+\]: entrada show", lines[1]);
        }

        #endregion

        #region Email

        /// <summary>
        ///     Una entrada Error se envía por email, con la captura adjunta, al stand-in de stubs/.
        /// </summary>
        [Fact]
        public void WriteLog_envia_Error_por_email()
        {
            string email = ConfigurationSettings.AppSettings["email_alert"];
            ILog log = new csLog();
            Assert.True(log.WriteLog(csLog.LogTypus.Error, new Exception("entrada error"), new Bitmap(4, 4)));

            string[] lines = File.ReadAllLines(Path.Combine(ConfigurationSettings.AppSettings["path_log"], "AppLog.log"));
            Assert.DoesNotContain(lines, line => line.Contains("No se ha podido enviar el email."));
            // Assert.Single needs exactly one .eml file, so the folder must not hold earlier
            // messages.
            string mail = File.ReadAllText(Assert.Single(Directory.GetFiles(Environment.GetEnvironmentVariable("SMTP_STUB_DIR"), "*.eml")));
            Assert.Contains("From: " + email + "\r\nTo: " + email + "\r\nSubject: ERROR", mail);
            // The mail body is the same ERROR line that was logged. It follows the blank line
            // after the headers and ends with CRLF.
            Assert.Contains("\r\n\r\n" + lines.Last(line => line.Contains("ERROR: entrada error")) + "\r\n", mail);
            // The 4×4 bitmap is attached as a JPEG named Captura de pantalla.
            Assert.Contains("filename=\"Captura de pantalla.Jpeg\"", mail);
        }

        /// <summary>
        ///     Un email_alert que no es una dirección deja constancia en el log; sin path_log, WriteLog devuelve false.
        /// </summary>
        [Fact]
        public void WriteLog_errores_de_configuracion()
        {
            // A folder of its own keeps this failure line out of path_log's AppLog.log, which the
            // email test scans.
            string path = Path.GetFullPath("logs_config");
            // An email_alert value that is not an address makes sending fail, yet WriteLog still
            // returns true and logs the failure as the last line.
            Assert.True(WriteLogWith("<add key='path_log' value='" + path + "'/><add key='email_alert' value='no es una dirección'/><add key='email_password' value='clave'/>"));
            Assert.EndsWith("]: SendEmail(): No se ha podido enviar el email.", File.ReadAllLines(Path.Combine(path, "AppLog.log")).Last());
            // With no path_log setting, WriteLog returns false.
            Assert.False(WriteLogWith("<add key='email_alert' value='alertas@localhost'/>"));
        }

        /// <summary>
        ///     Ejecuta WriteLog(Error) en otro AppDomain cuyo archivo de configuración lleva los appSettings _settings.
        /// </summary>
        private static bool WriteLogWith(string _settings)
        {
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<configuration><appSettings>" + _settings + "</appSettings></configuration>");
            // ApplicationBase reuses this build's folder so the new domain can load csLog, and
            // ConfigurationFile makes ConfigurationSettings read the temporary file.
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("config", null, setup);
            // The lambda runs inside the other domain, so its result comes back through that
            // domain's data slot named result.
            domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("result", new csLog().WriteLog(csLog.LogTypus.Error, new Exception("entrada error"), null)));
            bool result = (bool)domain.GetData("result");
            AppDomain.Unload(domain);
            return result;
        }

        #endregion
    }
}
