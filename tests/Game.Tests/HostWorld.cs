using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Game.Tests
{
    // Starts the program as the host does (Host.GameHost) on this test's copy of the stand-in's data and its own device folder.
    // Each start loads the game's assemblies anew in a context of their own, so their statics begin afresh as in a new process.
    public abstract class HostWorld : TestWorld
    {
        /// <summary>
        /// Data is this test's own copy of the server's replies, so Answer and Change never reach
        /// other tests.
        /// </summary>
        protected readonly string Data, Device;
        /// <summary>
        /// Keeps every started host, so Dispose also reaches the hosts replaced by Start.
        /// </summary>
        readonly List<dynamic> hosts = new List<dynamic>();
        /// <summary>
        /// Null until the first Play or Start.
        /// </summary>
        dynamic host;

        protected HostWorld()
        {
            Data = Path.Combine(Folder, "data");
            Device = Path.Combine(Folder, "device");
            // Climbs up from the test binaries. If no folder has stubs/GameServer/data,
            // GetDirectoryName finally returns null and Path.Combine throws.
            string from = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(from, "stubs", "GameServer", "data"))) from = Path.GetDirectoryName(from);
            CopyFolder(Path.Combine(from, "stubs", "GameServer", "data"), Data);
        }

        static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // File.Copy without overwrite throws on an existing file, so the target folder
                // must start without these files.
                File.Copy(file, target);
            }
        }

        // A new start of the program on the same data and device folder.
        protected void Start()
        {
            // A new load context for each start gives the game's statics fresh values.
            Assembly assembly = new Isolated().LoadFromAssemblyPath(typeof(Host.GameHost).Assembly.Location);
            // The type comes from another load context and cannot be cast to Host.GameHost here,
            // hence dynamic.
            host = Activator.CreateInstance(assembly.GetType("Host.GameHost"), Data, Device);
            hosts.Add(host);
        }

        // Runs host command lines; returns what they printed.
        protected string Play(params string[] lines)
        {
            if (host == null) Start();
            StringWriter output = new StringWriter();
            // Lines run in order on one host, all writing to the same output.
            foreach (string line in lines) host.Execute(line, output);
            return output.ToString();
        }

        protected string Screen() { return Play("screen"); }

        // Each request the stand-in received: "api/<path> field=value&..." (fields sorted).
        protected List<string> Requests()
        {
            List<string> list = new List<string>();
            // Only the current host's requests are listed; those from hosts before the last Start
            // are not.
            foreach (dynamic r in host.Server.Requests)
            {
                Dictionary<string, string> fields = r.Fields;
                // E.g. path "api/guild/oblation" with {oblation_id: 1} gives "api/guild/oblation
                // oblation_id=1". TrimEnd drops the space when there are no fields.
                list.Add(((string)r.Path + " " + string.Join("&", fields.OrderBy(f => f.Key).Select(f => f.Key + "=" + f.Value))).TrimEnd());
            }
            return list;
        }

        protected void ToLobby()
        {
            // Confirms the opening alert, starts, then closes the announcement that the lobby
            // opens with.
            Play("wait 2", "click UI Root/UIAlert/UIGrid/Btn_Confirm", "wait 3", "click UI Root/Camera/Login/Buttons/Start", "wait 5",
                 "click UI Root/Camera/Controllers/Main/Announcement(Clone)/Board/Close", "wait 1");
        }

        public override void Dispose()
        {
            foreach (dynamic h in hosts) h.Dispose();
            base.Dispose();
        }

        sealed class Isolated : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                // Returning null leaves every other assembly to the default context. Only these
                // three are loaded afresh; the rest are shared with the tests.
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return name.Name == "Host" || name.Name == "Stubs" || name.Name == "Assembly-CSharp" ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
