/*
 * One number in PhonebookEntry.Numbers, with its type and whether it is the default.
 */
namespace PluginBase
{
  public class PhoneNumber
  {
    public bool IsDefault { get; set; }
    public PhoneNumberType Type { get; set; }
    public string Number { get; set; }
    public string UnknownTypeString { get; set; }
  }
}
