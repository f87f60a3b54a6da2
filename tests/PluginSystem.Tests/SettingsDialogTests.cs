using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using PluginBase;
using Xunit;

namespace PluginSystem.Tests
{
    /// <summary>
    /// Needs a display: run under xvfb-run.
    /// </summary>
    public class SettingsDialogTests
    {
        private static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(AllControls(control)));

        /// <summary>
        /// Opens the dialog through the host's call and, once it shows, types newUrl over the stored
        /// incoming URL and presses OK or Cancel. Returns the dialog's title.
        /// </summary>
        private static string EditIncomingUrl(Host host, string storedUrl, string newUrl, bool ok)
        {
            string title = null;
            Task.Run(() =>
            {
                for (int i = 0; i < 100 && title == null; i++)
                {
                    Thread.Sleep(100);
                    var dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Visible);
                    dlg?.Invoke((Action)(() =>
                    {
                        title = dlg.Text;
                        // The button is pressed even when the stored URL is not shown, so that a
                        // broken dialog fails the assertions instead of hanging the test.
                        try
                        {
                            AllControls(dlg).OfType<TextBox>().Single(textBox => textBox.Text == storedUrl).Text = newUrl;
                        }
                        finally
                        {
                            ((Button)(ok ? dlg.AcceptButton : dlg.CancelButton)).PerformClick();
                        }
                    }));
                }
            });
            // The dialog leaves a Windows Forms synchronization context on this thread, which nothing
            // pumps after it: put back the test's own.
            var testContext = SynchronizationContext.Current;
            host.Events.OpenSettings(Host.EventPluginId, host.Context);
            SynchronizationContext.SetSynchronizationContext(testContext);
            return title;
        }

        [Fact]
        public async Task OkSavesTheDialogAndCancelDoesNot()
        {
            using var host = new Host();
            host.WriteSettings("incoming", host.BaseUrl + "stored");
            host.Init(new Dictionary<string, object> { ["language"] = "enu" });

            Assert.Equal("Settings", EditIncomingUrl(host, host.BaseUrl + "stored", host.BaseUrl + "cancelled", false));
            Assert.Equal(host.BaseUrl + "stored", host.ReadSetting("incoming"));

            host.Events.SetLanguage(Host.EventPluginId, host.Context, "deu");
            Assert.Equal("Einstellungen", EditIncomingUrl(host, host.BaseUrl + "stored", host.BaseUrl + "typed", true));
            Assert.Equal(host.BaseUrl + "typed", host.ReadSetting("incoming"));
            await host.Fire("incoming", new EventConnectorCallInfo());
            Assert.Equal("/typed", host.NextRequest());
        }
    }
}
