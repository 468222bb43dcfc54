using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Sylenex.Tests
{
    /// <summary>
    /// Runs xunit's console runner inside this process, so that the program under test finds
    /// itself as it does when started: this exe is the entry program (product sylenex, its
    /// version), its settings file is the program's, and its folder holds the program's data.
    /// </summary>
    public static class TestMain
    {
        public static int Main(string[] args)
        {
            Assembly runner = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xunit.console.exe"));
            string[] runnerArgs = new[] { typeof(TestMain).Assembly.Location, "-noshadow", "-noappdomain" }.Concat(args).ToArray();
            return (int)runner.EntryPoint.Invoke(null, new object[] { runnerArgs });
        }
    }
}
