/*
 * Sends every log line to two writers, a log writer and a console writer, and serves both as a
 * TextWriter and as the NetSparkleUpdater ILogger. Most WriteLine overloads prefix the text with
 * the current local time in the general "G" format. They then write to LogWriter first and the
 * console second. Every overload first checks that both writers report an Encoding and writes
 * nothing otherwise. PrintMessage, the ILogger entry point, routes through the format overload, so
 * updater messages get the same prefix.
 */
using System;
using System.IO;
using System.Text;
using NetSparkleUpdater.Interfaces;

namespace CallAdmin.Core.Logger {
    /// <summary>
    /// Overrides only WriteLine overloads and Encoding; other TextWriter members come from the base
    /// class.
    /// </summary>
    internal class AppLogger : TextWriter, ILogger {
        /// <summary>
        /// Console target, fixed at construction and written second in every call.
        /// </summary>
        private readonly TextWriter _Console;

        /// <summary>
        /// Settable after construction, so the log target can be swapped while the console target
        /// stays fixed.
        /// </summary>
        public TextWriter LogWriter { get; set; }

        public AppLogger(TextWriter logger, TextWriter console) {
            LogWriter = logger;
            _Console = console;
        }

        /// <summary>
        /// Reports UTF-8 for this writer itself; the two targets keep their own encodings.
        /// </summary>
        public override Encoding Encoding => Encoding.UTF8;

        public override void WriteLine(string format, object arg0) {
            // The check repeats in each overload because each override writes to both targets
            // directly rather than through a shared helper.
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            // The timestamp is joined before formatting, so placeholders in format still refer to
            // the arguments: "Port {0}" with 80 logs "[time] Port 80".
            string result = $"[{d}] {format}";
            LogWriter.WriteLine(result, arg0);
            // If LogWriter throws, the console write is skipped.
            _Console.WriteLine(result, arg0);
        }

        /// <summary>
        /// The params array is passed on whole; with no arguments, format must contain no
        /// placeholders or String.Format throws a FormatException.
        /// </summary>
        public override void WriteLine(string format, params object[] arg) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {format}";
            LogWriter.WriteLine(result, arg);
            _Console.WriteLine(result, arg);
        }

        /// <summary>
        /// The three- and two-argument forms work like the one-argument form, passing their
        /// arguments on unchanged.
        /// </summary>
        public override void WriteLine(string format, object arg0, object arg1, object arg2) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {format}";
            LogWriter.WriteLine(result, arg0, arg1, arg2);
            _Console.WriteLine(result, arg0, arg1, arg2);
        }

        public override void WriteLine(string format, object arg0, object arg1) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {format}";
            LogWriter.WriteLine(result, arg0, arg1);
            _Console.WriteLine(result, arg0, arg1);
        }

        /// <summary>
        /// A null value yields just the timestamp prefix and a trailing space.
        /// </summary>
        public override void WriteLine(object value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        public override void WriteLine(int value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        public override void WriteLine(decimal value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        /// <summary>
        /// Blank lines carry no timestamp.
        /// </summary>
        public override void WriteLine() {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            LogWriter.WriteLine();
            _Console.WriteLine();
        }

        public override void WriteLine(char value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        /// <summary>
        /// Plain strings are not formatted, so text containing "{0}" is logged as written.
        /// </summary>
        public override void WriteLine(string value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        /// <summary>
        /// Character buffers are passed through without a prefix; index and count must lie inside
        /// buffer.
        /// </summary>
        public override void WriteLine(char[] buffer, int index, int count) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            LogWriter.WriteLine(buffer, index, count);
            _Console.WriteLine(buffer, index, count);
        }

        /// <summary>
        /// Booleans print as "True" or "False".
        /// </summary>
        public override void WriteLine(bool value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        public override void WriteLine(char[] buffer) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            LogWriter.WriteLine(buffer);
            _Console.WriteLine(buffer);
        }

        public override void WriteLine(long value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        public override void WriteLine(ulong value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        /// <summary>
        /// Numbers are formatted with the current culture, so 1.5 may appear as "1,5".
        /// </summary>
        public override void WriteLine(float value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        public override void WriteLine(double value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        public override void WriteLine(uint value) {
            if(_Console.Encoding == null || LogWriter.Encoding == null) return;
            string d = DateTime.Now.ToString("G");
            string result = $"[{d}] {value}";
            LogWriter.WriteLine(result);
            _Console.WriteLine(result);
        }

        /// <summary>
        /// For example, PrintMessage("Found {0} servers", 3) writes "[time] Found 3 servers" to
        /// both targets.
        /// </summary>
        public void PrintMessage(string message, params object[] arguments) {
            WriteLine(message, arguments);
        }
    }
}
