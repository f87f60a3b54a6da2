using System.Collections.Generic;
using System.ComponentModel.Composition;

using PluginBase;

namespace TestPhonebook
{
  /// <summary>
  /// A phonebook module for the tests only: the host hands in the real ones. It keeps its entries
  /// in memory, so each context's instance has a list of its own.
  /// </summary>
  [Export(typeof(IPhonebookConnector))]
  public class TestPhonebook : PluginLogger, IPhonebookConnector
  {
    private readonly List<PhonebookEntry> _entries = new();
    private int _nextId = 1;

    public PluginInfo GetPluginInfo() => new PluginInfo { PluginId = "TEST-PHONEBOOK", Name = "Test phonebook" };
    public List<PhonebookEntry> GetList(string context, bool firstChunk) => new(_entries);
    public List<PhonebookEntry> Search(string context, string searchParams) => new();
    public void OpenSettings(string context) { }
    public bool DeleteEntry(string context, int id) => _entries.RemoveAll(e => e.Id == id.ToString()) > 0;

    public bool UpdateEntry(string context, PhonebookEntry entry)
    {
      int index = _entries.FindIndex(e => e.Id == entry.Id);
      if (index < 0)
        return false;
      _entries[index] = entry;
      return true;
    }

    public PhonebookEntry CreateEntry(string context, PhonebookEntry entry)
    {
      entry.Id = (_nextId++).ToString();
      _entries.Add(entry);
      return entry;
    }

    public void SetWhitelabelInfo(string whitelabelCompanyNameShort, string whitelabelProductName) { }
    public void SetLanguage(string languagecode) { }
    public void Init(string context, Dictionary<string, object> config) { }
    public void Exit(string context) { }
    public void Cleanup(string context) { }
  }
}
