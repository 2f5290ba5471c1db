// IDE stand-in: the active runtime (its install folder holds the data the analysis reads).
using System;
using System.IO;

namespace SolbeTec.Runtime
{
    public class RuntimeEntry
    {
        public static RuntimeEntry Active { get; set; } = new RuntimeEntry
        {
            InstallFolder = Path.Combine(AppContext.BaseDirectory, "runtime"),
            Version = "1.0.0.0"
        };

        public string InstallFolder { get; set; }

        public string Version { get; set; }
    }
}
