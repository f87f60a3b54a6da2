/*
 * Plugin kinds, the logging delegate and single-bit capability constants, e.g. Cap1|Cap3 = 0x05.
 */
namespace PluginBase;

public class Plugin
{
  public enum PluginType
  {
    PhoneBookConnector,
    EventConnector,
    Unknown
  };
  
  public delegate void LoggerCallBack(string context, string logText);
  
  public const int Cap1 = 0x01;
  public const int Cap2 = 0x02;
  public const int Cap3 = 0x04;
  public const int Cap4 = 0x08;
  public const int Cap5 = 0x10;

}
