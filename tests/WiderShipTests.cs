/*
 * Checks that when another add-on makes the quit-terminal method throw, quitting and floor
 * generation still succeed and the terminal flags are cleared only if the named add-on is loaded.
 */
using System;
using Xunit;

public class WiderShipTests : World
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WiderShip_BrokenQuitTerminalStillLetsPlayerOutOnlyWithAnAddOn(bool addOnLoaded)
    {
        Load("", addOnLoaded ? new[] { "TestAccount666.ShipWindows" } : new string[0]);
        Break(typeof(Terminal), "QuitTerminal");
        S.Terminal.terminalInUse = S.Player.inTerminalMenu = true;
        S.Round.currentLevel = null;

        if (addOnLoaded)
        {
            S.Terminal.QuitTerminal();
            S.Round.GenerateNewFloor();
        }
        else
        {
            Assert.Throws<InvalidOperationException>(() => S.Terminal.QuitTerminal());
            Assert.Throws<NullReferenceException>(() => S.Round.GenerateNewFloor());
        }
        // The flags stay set after a failed quit and are cleared when the quit gets through.
        Assert.Equal(!addOnLoaded, S.Terminal.terminalInUse);
        Assert.Equal(!addOnLoaded, S.Player.inTerminalMenu);
    }
}
