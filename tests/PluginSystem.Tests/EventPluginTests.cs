/*
 * Exercises the event connector end to end through the plug-in manager. Host loads the plug-in
 * folder, writes registry settings for a fresh context and catches the HTTP requests the module
 * sends to a local listener. Each test writes its settings before Init, fires events and then
 * checks the raw URLs received. A short 500 ms wait that times out shows that no further request
 * came. Call builds the same sample call every time, varying only duration, internal flag and
 * direction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using PluginBase;
using Xunit;

namespace PluginSystem.Tests
{
    public class EventPluginTests
    {
        /// <summary>
        /// The defaults are duration 10, an external call and the incoming direction. CallId 7 and
        /// UniqueCallId abc-1 show up in the expected URLs below.
        /// </summary>
        private static EventConnectorCallInfo Call(int duration = 10, bool isIntern = false, EventConnectorCallDirection direction = EventConnectorCallDirection.Incoming) =>
            new EventConnectorCallInfo
            {
                CallerNumber = "030123456", CallerName = "Max Müller", MyNumber = "200", MyName = "Anna B",
                CallId = 7, UniqueCallId = "abc-1", Duration = duration, CallDirection = direction, IsIntern = isIntern
            };

        [Fact]
        public void LoadPluginsFindsTheModules()
        {
            using var host = new Host();
            // Two modules are expected: the event connector and the test phonebook.
            Assert.Equal(2, host.Manager.Plugins.Count);
            var info = Assert.Single(host.Manager.GetPluginsForType(Plugin.PluginType.EventConnector)).Value;
            Assert.Same(info, host.Manager.GetPlugin(Host.EventPluginId));
            Assert.Equal(Plugin.PluginType.EventConnector, info.Type);
            Assert.Equal("QuaroLin Silent URL Event Connector", info.Name);
            // Bytes 1 to 3 of a PNG file spell "PNG", so this checks that the icon holds PNG data.
            Assert.Equal("PNG", Encoding.ASCII.GetString(info.Icon, 1, 3));
            Assert.Equal("TEST-PHONEBOOK", Assert.Single(host.Manager.GetPluginsForType(Plugin.PluginType.PhoneBookConnector)).Key);
            // Loading again replaces the infos under their ids.
            Assert.Equal(2, host.Manager.LoadPlugins(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins")));
            Assert.Equal(2, host.Manager.Plugins.Count);
        }

        [Theory]
        [InlineData("incoming")]
        [InlineData("outgoing")]
        [InlineData("established")]
        [InlineData("cleared")]
        [InlineData("missed")]
        public async Task EachEventSendsToItsOwnUrl(string eventName)
        {
            using var host = new Host();
            foreach (var name in new[] { "incoming", "outgoing", "established", "cleared", "missed" })
                host.WriteSettings(name, host.BaseUrl + name + "?id=%CALL_ID%");
            host.Init();
            await host.Fire(eventName, Call());
            Assert.Equal("/" + eventName + "?id=7", host.NextRequest());
            // Nothing else arriving within 500 ms shows that only the fired event's URL was
            // requested.
            Assert.Null(host.NextRequest(500));
        }

        [Fact]
        public async Task PlaceholdersAreFilledByDirection()
        {
            using var host = new Host();
            var placeholders = "?a=%CALLER_NAME%&b=%CALLER_NUMBER%&c=%CALLEE_NAME%&d=%CALLEE_NUMBER%&e=%CALL_ID%&f=%CALL_GUID%&g=%DURATION%&h=%DIRECTION%";
            host.WriteSettings("incoming", host.BaseUrl + "in" + placeholders, "outgoing", host.BaseUrl + "out" + placeholders,
                "numberFormat", "+C A N", "userName", "Me Myself", "userNumber", "1234");
            host.Init();
            await host.Fire("incoming", Call());
            // For an incoming call, the caller fields come from the call and the callee fields
            // come from the userName and userNumber settings. The formatted number "+49 30 123456"
            // arrives percent-encoded as %2B and %20, and ü arrives as its UTF-8 bytes %C3%BC.
            Assert.Equal("/in?a=Max%20M%C3%BCller&b=%2B49%2030%20123456&c=Me%20Myself&d=1234&e=7&f=abc-1&g=10&h=Incoming", host.NextRequest());
            // Outgoing, the user is the caller; a number up to maxInternLength (4) is left as it is.
            await host.Fire("outgoing", Call(direction: EventConnectorCallDirection.Outgoing));
            // The call's own number, 030123456, now fills the callee fields and is sent
            // unformatted.
            Assert.Equal("/out?a=Me%20Myself&b=1234&c=Max%20M%C3%BCller&d=030123456&e=7&f=abc-1&g=10&h=Outgoing", host.NextRequest());
            // A number the client leaves null is sent empty.
            var noNumber = Call(direction: EventConnectorCallDirection.Outgoing);
            noNumber.CallerNumber = null;
            await host.Fire("outgoing", noNumber);
            Assert.Equal("/out?a=Me%20Myself&b=1234&c=Max%20M%C3%BCller&d=&e=7&f=abc-1&g=10&h=Outgoing", host.NextRequest());
        }

        [Fact]
        public async Task ClearedCallShorterThanTheMinimumDurationSendsNothing()
        {
            using var host = new Host();
            host.WriteSettings("cleared", host.BaseUrl + "cleared?d=%DURATION%", "minimumDuration", "5");
            host.Init();
            // Duration 4 is below the minimum of 5 and sends nothing, while 5 equals it and is
            // sent, so the minimum is inclusive.
            await host.Fire("cleared", Call(duration: 4));
            await host.Fire("cleared", Call(duration: 5));
            Assert.Equal("/cleared?d=5", host.NextRequest());
            Assert.Null(host.NextRequest(500));
        }

        [Fact]
        public async Task OnlyExternalFlagAndEmptyUrlSendNothing()
        {
            using var host = new Host();
            // Incoming is limited to external calls, outgoing has no such flag, and established
            // has an empty URL.
            host.WriteSettings("incoming", host.BaseUrl + "in", "onlyExternIncoming", "true", "outgoing", host.BaseUrl + "out", "established", "");
            host.Init();
            await host.Fire("incoming", Call(isIntern: true));
            await host.Fire("established", Call());
            await host.Fire("outgoing", Call(isIntern: true));
            await host.Fire("incoming", Call());
            // Only the internal outgoing call and the external incoming call produce requests. The
            // sorted set makes the check independent of the order in which they arrive.
            Assert.Equal(new[] { "/in", "/out" }, new SortedSet<string> { host.NextRequest(), host.NextRequest() });
            Assert.Null(host.NextRequest(500));
        }

        [Fact]
        public async Task InitTakesMaxInternLengthFromTheConfig()
        {
            using var host = new Host();
            host.WriteSettings("incoming", host.BaseUrl + "in?b=%CALLER_NUMBER%");
            // With a maxInternLength of 9, the nine-digit 030123456 falls within the limit and is
            // sent unformatted.
            host.Init(new Dictionary<string, object> { ["maxInternLength"] = 9 });
            await host.Fire("incoming", Call());
            Assert.Equal("/in?b=030123456", host.NextRequest());
        }

        [Fact]
        public async Task InitialzeSettingsWritesAndCleanupDeletesTheContextAndItsInstance()
        {
            using var host = new Host();
            host.Init();
            // After Init alone, the context's key holds no onlyExternIncoming value;
            // InitialzeSettings then writes it as "false".
            Assert.Null(host.ReadSetting("onlyExternIncoming"));
            host.Events.InitialzeSettings(Host.EventPluginId, host.Context);
            Assert.Equal("false", host.ReadSetting("onlyExternIncoming"));
            // Cleanup removes the value that InitialzeSettings wrote.
            host.Events.Cleanup(Host.EventPluginId, host.Context);
            Assert.Null(host.ReadSetting("onlyExternIncoming"));
            // A new instance for the context loads the settings again in its Init.
            host.WriteSettings("incoming", host.BaseUrl + "again");
            host.Init();
            await host.Fire("incoming", Call());
            Assert.Equal("/again", host.NextRequest());
        }

        [Fact]
        public async Task LoggerCallbackReceivesTheRequestLines()
        {
            using var host = new Host();
            var lines = new BlockingCollection<string>();
            host.Events.SetLoggerCallback(Host.EventPluginId, host.Context, (context, logText) => lines.Add(context + ": " + logText));
            host.WriteSettings("incoming", host.BaseUrl + "in");
            host.Init();
            await host.Fire("incoming", Call());
            Assert.NotNull(host.NextRequest());
            var received = new SortedSet<string>();
            // Log lines can arrive after the request, so the loop waits up to 10 s for each line
            // until it has two. The sorted set ignores the order in which they arrive.
            while (received.Count < 2 && lines.TryTake(out var line, 10000))
                received.Add(line);
            Assert.Equal(new[] { host.Context + ": Request succeeded: OK OK", host.Context + ": Requesting URL: " + host.BaseUrl + "in" }, received);
        }

        [Fact]
        public async Task UnknownPluginIdDoesNothing()
        {
            using var host = new Host();
            host.WriteSettings("incoming", host.BaseUrl + "in");
            // Every manager call with an unknown id is ignored: nothing throws, the lookups return
            // null and no request reaches the listener.
            host.Events.Init("unknown", host.Context, new Dictionary<string, object>());
            await host.Events.OnIncomingCallAsync("unknown", host.Context, Call());
            Assert.Null(host.Events.GetPluginInfo("unknown", host.Context));
            Assert.Null(host.Events.SetLoggerCallback("unknown", host.Context));
            Assert.Null(host.Manager.PhonebookPluginManager.GetList("unknown", host.Context, true));
            Assert.Null(host.NextRequest(500));
        }
    }
}
