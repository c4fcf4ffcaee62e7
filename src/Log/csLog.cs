/*
 * Appends exception details to AppLog.log in a configured folder and, for errors and events, mails
 * the same text with an optional screenshot attached. The public WriteLog reads the folder from
 * the path_log setting and passes it to the private overload. That overload builds the line,
 * writes it, then calls SendEmail, and notes a failed send as a second log line. Each step catches
 * its own exceptions, so callers get only true or false.
 */
using System;
using System.Net.Mail;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Configuration;

namespace Log
{
    public class csLog : ILog
    {
        public enum LogTypus { Info, Error, Show, Send }

        #region WriteLog

        /// <summary>
        ///     Escribe en el fichero registrando la entrada marcadola y enviando un mensaje por email. 
        ///     Utilizando archivo configuración.
        /// </summary>
        public bool WriteLog(LogTypus _logTypus, Exception _ex, Bitmap _captura)
        {
            try
            {
                // A missing path_log key makes ToString throw here, and the catch turns that into
                // false instead of an exception for the caller.
                return WriteLog(_logTypus, _ex, ConfigurationSettings.AppSettings["path_log"].ToString(), _captura);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        ///     Escribe en el fichero registrando la entrada marcadola y enviando un mensaje por email.
        /// </summary>
        private bool WriteLog(LogTypus _logTypus, Exception _ex, string _path, Bitmap _captura)
        {
            StreamWriter streamWriter = null;

            try
            {
                // Creates the folder on first use so AppendText has somewhere to create or extend
                // the file.
                if (!Directory.Exists(_path))
                    Directory.CreateDirectory(_path);

                streamWriter = File.AppendText(Path.Combine(_path, "AppLog.log"));

                bool sendMail = false;
                string tag = "";
                // Each entry starts with the timestamp, then a type label; Show matches no case,
                // so it gets neither a label nor a mail.
                string textLog = "[" + GetDateTimeNow() + "]: ";
                switch (_logTypus)
                {
                    case LogTypus.Info:
                        tag = "INFO";
                        textLog += "INFO: ";
                        break;
                    case LogTypus.Error:
                        tag = "ERROR";
                        textLog += "ERROR: ";
                        sendMail = true;
                        break;
                    case LogTypus.Send:
                        tag = "EVENT";
                        textLog += "EVENT: ";
                        sendMail = true;
                        break;
                }

                #region Exception

                // A null _ex throws here, so the method returns false with nothing written. Parts
                // are joined with ": " and null ones are skipped.
                textLog += _ex.Message;
                if (_ex.Source != null)
                    textLog += ": " + _ex.Source;
                if (_ex.TargetSite != null)
                    textLog += ": " + _ex.TargetSite;
                if (_ex.StackTrace != null)
                    textLog += ": " + _ex.StackTrace;
                if (_ex.Data != null)
                    textLog += ": " + _ex.Data;
                if (_ex.InnerException != null)
                    textLog += ": " + _ex.InnerException;

                #endregion

                // The entry is written before mailing, so it stays in the file even if the send
                // fails.
                streamWriter.WriteLine(textLog);

                if (sendMail)
                {
                    // The email_alert address serves as recipient, sender and SMTP user name, with
                    // email_password as its password; the subject is the type label.
                    if (!SendEmail(ConfigurationSettings.AppSettings["email_alert"].ToString(), 
                                   ConfigurationSettings.AppSettings["email_alert"].ToString(), 
                                   tag,
                                   textLog, 
                                   ConfigurationSettings.AppSettings["email_alert"].ToString(),
                                   ConfigurationSettings.AppSettings["email_password"].ToString(), 
                                   _captura))
                    {
                        // Goes through the same open writer, so the failure note lands right after
                        // the entry it concerns.
                        streamWriter.WriteLine("[" + GetDateTimeNow() + "]: SendEmail(): No se ha podido enviar el email.");
                    }
                }
                // True means the entry was written, even if the mail failed.
                return true;
            }
            catch { return false; }
            finally { if (streamWriter != null) streamWriter.Close(); }
        }

        #endregion

        #region Send_Email

        /// <summary>
        ///     Enviar email de asunto _subject a una dirección determinada cuando salte una notificación.
        /// </summary>
        private static bool SendEmail(string _toAddress, string _fromAddress, string _subject, string _body, string _user, string _password, Bitmap _captura)
        {

            try
            {
                MailMessage mailMessage = new MailMessage();
                mailMessage.To.Add(new MailAddress(_toAddress));
                mailMessage.From = new MailAddress(_fromAddress);
                mailMessage.Subject = _subject;
                mailMessage.Body = _body;

                // The screenshot is encoded as JPEG into memory and rewound to the start so the
                // attachment reads the whole image.
                if (_captura != null)
                {
                    MemoryStream ms = new MemoryStream();
                    _captura.Save(ms, ImageFormat.Jpeg);
                    ms.Seek(0, SeekOrigin.Begin);
                    mailMessage.Attachments.Add(new Attachment(ms, "Captura de pantalla.Jpeg"));
                }

                // The host comes from smtp_host when that key exists, otherwise the fallback name;
                // the connection always uses SSL on port 587 with explicit credentials.
                SmtpClient smtpClient = new SmtpClient(ConfigurationSettings.AppSettings["smtp_host"] ?? "smtp.gmail.com");
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = new System.Net.NetworkCredential(_user, _password);
                smtpClient.EnableSsl = true;
                smtpClient.Port = 587;

                smtpClient.Send(mailMessage);
                return true;
            }
            catch
            {
                // Any failure building or sending the message is reported only as false, which the
                // caller records in the log.
                return false;
            }
        }

        #endregion

        #region GetDateTimeNow

        /// <summary>
        ///     Obtener fecha para el log con milisegundos.
        /// </summary>
        private string GetDateTimeNow()
        {
            try
            {
                // Builds day/month/year hour:minute:second:millisecond with zero padding, e.g.
                // hour 7 gives 07 and millisecond 5 gives 005.
                return DateTime.Now.Day.ToString().PadLeft(2, '0') + '/' +
                       DateTime.Now.Month.ToString().PadLeft(2, '0') + '/' +
                       DateTime.Now.Year.ToString() + ' ' +
                       DateTime.Now.Hour.ToString().PadLeft(2, '0') + ':' +
                       DateTime.Now.Minute.ToString().PadLeft(2, '0') + ':' +
                       DateTime.Now.Second.ToString().PadLeft(2, '0') + ':' +
                       DateTime.Now.Millisecond.ToString().PadLeft(3, '0');
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
