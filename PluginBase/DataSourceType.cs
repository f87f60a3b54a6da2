/*
 * Names the source a phonebook entry came from, as stored in PhonebookEntry.Source.
 */
namespace PluginBase
{
  public enum DataSourceType
  {
    Other,
    Outlook,
    Teambase,
    Favorite,
    ODBC,
    Datev,
    SpeedDials,
    CallHistory,
    MicrosoftCloud,
    HubSpot
  }
}
