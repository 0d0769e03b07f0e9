namespace CoinDiver.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using Xunit;

    /// <summary>
    /// One Main for all the tests, started as the program starts it, in a temporary working folder
    /// (Main reads and writes save.dat there).
    /// </summary>
    public class GameFixture : IDisposable
    {
        public Main main;

        public GameFixture()
        {
            string folder = Path.Combine(Path.GetTempPath(), "coindiver-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            // Nothing listens there, so a finished game in a test never reaches a real score server.
            OnlineHighScores.serverAddress = "http://localhost:" + FreePort() + "/";
            main = new Main();
            main.RunOneFrame();
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            main.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Plays what the test sets: a rotation every frame, and one action when asked.
    /// </summary>
    public class ScriptedInput : Input
    {
        public bool action = false;
        public float rotation = 0f;

        public override bool PressedAction()
        {
            bool pressed = action;
            action = false;
            return pressed;
        }

        public override float GetRotationChange()
        {
            return rotation;
        }
    }
}
