using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in is one process-wide player: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Falcon.Tests
{
    static class TestSetup
    {
        // The game fixes its folders the first time it reads them: every test of this run shares one data folder.
        [ModuleInitializer]
        internal static void UseTemporaryDataFolder() =>
            System.Environment.SetEnvironmentVariable("FALCON_DATA_PATH", Path.Combine(Path.GetTempPath(), "falcon-tests-" + Guid.NewGuid().ToString("N")));
    }
}
