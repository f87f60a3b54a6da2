/*
 * Checks that phonebook calls go to a separate test phonebook instance for each context. An entry
 * created under context "a" gets id 1 and is updated and deleted there. Meanwhile context "b" sees
 * an empty list, and its delete of id 1 fails.
 */
using PluginBase;
using Xunit;

namespace PluginSystem.Tests
{
    public class PhonebookPluginTests
    {
        [Fact]
        public void CallsGoToTheModuleOfTheContext()
        {
            using var host = new Host();
            var phonebooks = host.Manager.PhonebookPluginManager;
            var created = phonebooks.CreateEntry("TEST-PHONEBOOK", "a", new PhonebookEntry { Lastname = "Muster" });
            Assert.Equal("1", created.Id);
            Assert.Empty(phonebooks.GetList("TEST-PHONEBOOK", "b", true));
            Assert.True(phonebooks.UpdateEntry("TEST-PHONEBOOK", "a", new PhonebookEntry { Id = "1", Lastname = "Beispiel" }));
            Assert.Equal("Beispiel", Assert.Single(phonebooks.GetList("TEST-PHONEBOOK", "a", true)).Lastname);
            Assert.False(phonebooks.DeleteEntry("TEST-PHONEBOOK", "b", 1));
            Assert.True(phonebooks.DeleteEntry("TEST-PHONEBOOK", "a", 1));
            Assert.Empty(phonebooks.GetList("TEST-PHONEBOOK", "a", true));
        }
    }
}
