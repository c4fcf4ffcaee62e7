/*
 * Contract for logging an exception with an optional screenshot.
 */
using System;
using System.Drawing;

namespace Log
{
    public interface ILog
    {
        bool WriteLog(csLog.LogTypus _logTypus, Exception _ex, Bitmap _captura);
    }
}
