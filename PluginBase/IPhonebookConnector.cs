/*
 * Contract a phonebook connector exports; PhonebookPluginManager forwards each call with the same
 * context its instance is cached under.
 */
using System.Collections.Generic;

namespace PluginBase
{
  public interface IPhonebookConnector : IPlugin
  {
    List<PhonebookEntry> GetList(string context, bool firstChunk);

    List<PhonebookEntry> Search(string context, string searchParams);

    void OpenSettings(string context);

    bool DeleteEntry(string context, int id);

    bool UpdateEntry(string context, PhonebookEntry entry);

    PhonebookEntry CreateEntry(string context, PhonebookEntry entry);
  }
}
