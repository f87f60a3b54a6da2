/*
 * Base class holding one logging callback and the context passed to it.
 */
using System.Threading.Tasks;

namespace PluginBase
{
  public class PluginLogger
  {
    public virtual string SetLoggerCallback(string context, Plugin.LoggerCallBack callback)
    {
      _context = context;
      _logger = callback;
      return string.Empty;
    }

    protected void Log(string logText)
    {
      // Runs the callback on the thread pool, so Log returns at once and lines may arrive out of
      // order. With no callback set, the text is dropped.
      Task.Run(() =>
      {
        if (_logger != null)
          _logger(_context, logText);
      });
    }

    private Plugin.LoggerCallBack? _logger;
    private string? _context;
  }
}
