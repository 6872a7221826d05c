using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Each test starts from a reset engine with its own device storage folder.
    public abstract class TestWorld : IDisposable
    {
        /// <summary>
        /// A fresh Guid per instance keeps each test's storage apart.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Engine is static, which is why tests in this assembly never run in parallel.
        /// </summary>
        protected TestWorld()
        {
            Engine.Reset();
            Engine.DataFolder = Folder;
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            // Only a failed delete (IOException) is ignored, so cleanup cannot fail a test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
