/*
 * Runs the master and a menu client in one process and checks that the client connects to the
 * master without waiting for a login.
 */
using Barebones.MasterServer;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void MasterAndMenuSceneInOneRunReachTheMaster()
    {
        Master();
        Assert.True(MasterServerBehaviour.IsMasterRunning);
        Client("StartAlice", waitForLogin: false);
        Assert.True(Until(() => Msf.Connection.IsConnected));
        Assert.True(Logged("Connecting to the server"));
    }
}
