/*
 * Kinds of phone number. Unknown is the first member, so it has the value 0 and is the default of
 * PhoneNumber.Type.
 */
namespace PluginBase
{
  public enum PhoneNumberType
  {
    Unknown,
    Business,
    Business2,
    Private,
    Private2,
    Other,
    Other2,
    Other3,
    Other4,
    FaxPrivate,
    FaxBusiness,
    FaxOther,
    Isdn,
    Pager,
    Main,
    Mobile,
    Mobile2,
    Company,
    Car,
    Assistant,
    Radio,
    Telex,
    Textphone,
    Callback,
    Intern
  }
}
