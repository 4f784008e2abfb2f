// Shared set-up for the tests: one data folder for the run (the game fixes its file paths on first use) and a
// clean engine for each test. Tests run one at a time: the engine is one static world.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LuckyTower.Tests
{
    /// <summary>
    /// The constructor and Dispose both reset the engine loop and input, so each test starts from a
    /// reset engine and leaves one behind.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// The process id in the name keeps separate test processes apart. Being static readonly,
        /// the folder is fixed once for the whole run.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "luckytower-tests-" + Environment.ProcessId);

        /// <summary>
        /// Runs once, before the first test object is built or DataFolder is used, so the variable
        /// and the data are in place before the game reads any path.
        /// </summary>
        static GameTest()
        {
            Environment.SetEnvironmentVariable("LUCKYTOWER_DATA", DataFolder);
            // The shipped data (FrameText, LocaDatabase) into the data folder, before anything touches FilePaths.
            LuckyTower.Play.ShippedData.Seed();
        }

        protected GameTest()
        {
            // The reset runs in the base constructor, before any subclass constructor loads a
            // scene.
            EngineLoop.Reset();
            Rewired.ReInput.Reset();   // no action still held from an earlier test
        }

        public virtual void Dispose()
        {
            // Subclasses overriding Dispose keep this reset only by calling the base.
            EngineLoop.Reset();
        }
    }
}
