using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the stand-in engine afresh, with its saves in a folder of its own.
public abstract class World : IDisposable
{
    /// <summary>
    /// Created per test instance, so tests never share saves.
    /// </summary>
    protected readonly string saves = Directory.CreateTempSubdirectory("arborist-").FullName;

    protected World()
    {
        EngineHost.Start(saves);
    }

    public void Dispose()
    {
        // Recursive, so the folder goes with every save the test wrote.
        Directory.Delete(saves, true);
    }
}
