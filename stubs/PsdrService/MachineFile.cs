// Stand-in for the elevated service behind the RPC endpoint: the stand-in PC it acts on, a JSON file.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PsdrService
{
    /// <summary>
    /// The stand-in PC file, read anew for each command and written back (whole, then renamed into
    /// place) when a command changed it.
    /// </summary>
    public class MachineFile
    {
        private readonly string path;

        public MachineFile(string path)
        {
            this.path = path;
        }

        public JObject Load()
        {
            return JObject.Parse(File.ReadAllText(path));
        }

        public void Save(JObject machine)
        {
            string temporary = path + ".tmp";
            File.WriteAllText(temporary, machine.ToString(Formatting.Indented));
            File.Move(temporary, path, true);
        }
    }
}
