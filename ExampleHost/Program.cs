/*
 * Reads a context, plus an optional language and an optional maximum internal number length, from
 * the command line, then loads every module in the plugins folder beside the executable and prints
 * one line per module. Each event module gets a console logger, then Init with the config, then
 * OnStartUpAsync, in that order, before any command is read. Each console line is split into a
 * command word and the rest, and is passed to every event module through Forward. Reading stops at
 * end of input or at exit, after which each module is shut down and exited.
 */
namespace ExampleHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    using PluginBase;

    /// <summary>
    /// Example program that does the host client's part: it loads the modules from the plug-in
    /// folder beside it and forwards typed commands to the event modules for one context.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Printed when no context is given and whenever Forward rejects a line. The nine
        /// semicolon-separated fields of an event line are listed in the order Forward reads them.
        /// </summary>
        private const string Usage =
            "usage: mono ExampleHost.exe CONTEXT [LANGUAGE [MAXINTERNLENGTH]]" + "\n" +
            "commands, one a line:" + "\n" +
            "  incoming|outgoing|established|cleared|missed CALLERNUMBER;CALLERNAME;MYNUMBER;MYNAME;CALLID;UNIQUECALLID;DURATION;Incoming|Outgoing;true|false(internal)" + "\n" +
            "  settings | initsettings | language deu|enu|fra | cleanup | exit";

        [STAThread]
        private static int Main(string[] args)
        {
            // Without a context nothing is loaded and the process returns exit code 1.
            if (args.Length < 1)
            {
                Console.WriteLine(Usage);
                return 1;
            }
            var context = args[0];
            var pluginManager = new PluginManager("ExampleCo", "ExampleHost");
            // The folder is taken from the running assembly's base directory, not from the working
            // directory.
            pluginManager.LoadPlugins(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins"));
            foreach (var info in pluginManager.Plugins.Values)
                Console.WriteLine($"{info.PluginId} {info.Type} {info.Name} {info.Version}");

            var events = pluginManager.EventPluginManager;
            // These keys drive all three loops below, so startup, forwarding and shutdown reach
            // the same set of event modules.
            var eventPluginIds = pluginManager.GetPluginsForType(Plugin.PluginType.EventConnector).Keys;
            // Keys left out of the config leave the module's own defaults in place.
            var config = new Dictionary<string, object>();
            if (args.Length > 1)
                config["language"] = args[1];
            if (args.Length > 2)
                config["maxInternLength"] = int.Parse(args[2]);
            foreach (var id in eventPluginIds)
            {
                // Every module gets the same console logger, which prefixes each text with the
                // context it was logged for.
                events.SetLoggerCallback(id, context, (logContext, logText) => Console.WriteLine($"[{logContext}] {logText}"));
                events.Init(id, context, config);
                // Wait blocks until each module's startup task finishes, so the modules start one
                // after another.
                events.OnStartUpAsync(id, context).Wait();
            }

            string line;
            // Because the line is trimmed, " exit " also ends the loop, and a null from ReadLine
            // at end of input ends it as well.
            while ((line = Console.ReadLine()) != null && line.Trim() != "exit")
            {
                // The split happens at the first space only. For "incoming 030;Max B;...",
                // parts[0] is "incoming" and parts[1] keeps the whole rest, spaces included. An
                // empty line gives parts[0] as the empty string, which Forward rejects because it
                // does not yield nine fields.
                var parts = line.Trim().Split(new[] { ' ' }, 2);
                foreach (var id in eventPluginIds)
                {
                    // Whether a line is rejected depends only on the line, not on the module. So
                    // when the first module returns false, no module receives the line and usage
                    // is printed once.
                    if (!Forward(events, id, context, parts[0], parts.Length > 1 ? parts[1] : string.Empty))
                    {
                        Console.WriteLine(Usage);
                        break;
                    }
                }
            }

            // Runs once input ends: each module's shutdown task is awaited before its Exit is
            // called.
            foreach (var id in eventPluginIds)
            {
                events.OnShutDownAsync(id, context).Wait();
                events.Exit(id, context);
            }
            return 0;
        }

        /// <summary>
        /// Returns false for a line it cannot read.
        /// </summary>
        private static bool Forward(EventPluginManager events, string id, string context, string command, string arguments)
        {
            // Control words are handled first. Any other word falls through to the event parsing
            // below, so an unknown word is rejected only after its nine fields have parsed.
            switch (command)
            {
                case "settings":
                    events.OpenSettings(id, context);
                    // The dialog leaves a Windows Forms synchronization context on this thread, and
                    // nothing here pumps it: the calls that wait on the events below would hang.
                    SynchronizationContext.SetSynchronizationContext(null);
                    return true;
                case "initsettings":
                    events.InitialzeSettings(id, context);
                    return true;
                case "cleanup":
                    events.Cleanup(id, context);
                    return true;
                case "language":
                    // A language command with no code is rejected. Any non-empty code is passed to
                    // the module unchanged.
                    if (arguments == string.Empty)
                        return false;
                    events.SetLanguage(id, context, arguments);
                    // Prints the name the module reports after the language change.
                    Console.WriteLine(events.GetPluginInfo(id, context).Name);
                    return true;
            }

            // Trace: "x;Max;200;Anna;7;abc-1;10;Incoming;false" gives nine fields, with callId 7,
            // duration 10, direction Incoming and isIntern false.
            var fields = arguments.Split(';');
            // Exactly nine fields are required, so a name that contains ';' produces ten fields
            // and the line is rejected. Enum.TryParse is case-sensitive here, so "incoming" in the
            // eighth field fails while "Incoming" parses.
            if (fields.Length != 9
                || !int.TryParse(fields[4], out var callId)
                || !int.TryParse(fields[6], out var duration)
                || !Enum.TryParse(fields[7], out EventConnectorCallDirection direction)
                || !bool.TryParse(fields[8], out var isIntern))
                return false;
            var info = new EventConnectorCallInfo
            {
                CallerNumber = fields[0],
                CallerName = fields[1],
                MyNumber = fields[2],
                MyName = fields[3],
                CallId = callId,
                UniqueCallId = fields[5],
                Duration = duration,
                CallDirection = direction,
                IsIntern = isIntern
            };
            // The word "missed" maps to the cancelled-ringing event.
            switch (command)
            {
                case "incoming":
                    events.OnIncomingCallAsync(id, context, info).Wait();
                    return true;
                case "outgoing":
                    events.OnOutgoingCallAsync(id, context, info).Wait();
                    return true;
                case "established":
                    events.OnEstablishedCallAsync(id, context, info).Wait();
                    return true;
                case "cleared":
                    events.OnClearedCallAsync(id, context, info).Wait();
                    return true;
                case "missed":
                    events.OnCancelledRingingAsync(id, context, info).Wait();
                    return true;
            }
            // This is reached only by an unknown command word whose nine fields did parse.
            return false;
        }
    }
}
