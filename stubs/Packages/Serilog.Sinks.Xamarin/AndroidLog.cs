// Stand-in for Serilog.Sinks.Xamarin (not served here): WriteTo.AndroidLog() writes each event
// as Android's log shows it (priority letter, tag, message), to the standard error stream.
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class LoggerConfigurationXamarinExtensions
    {
        public static LoggerConfiguration AndroidLog(this LoggerSinkConfiguration sinkConfiguration) =>
            sinkConfiguration.Sink(new AndroidLogSink());

        sealed class AndroidLogSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
                var priority = logEvent.Level switch
                {
                    LogEventLevel.Verbose => 'V',
                    LogEventLevel.Debug => 'D',
                    LogEventLevel.Information => 'I',
                    LogEventLevel.Warning => 'W',
                    LogEventLevel.Error => 'E',
                    _ => 'F'
                };
                var exception = logEvent.Exception == null ? string.Empty : Environment.NewLine + logEvent.Exception;
                Console.Error.WriteLine($"{priority}/fenrator: {logEvent.RenderMessage()}{exception}");
            }
        }
    }
}
