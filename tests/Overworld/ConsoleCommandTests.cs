/*
 * Runs overworld console commands through one QuantumConsole and checks three things: the event
 * memory they leave on the player base and on a site, the console's last output, and the refusal
 * when no campaign is loaded.
 */
using PhantomBrigade;
using PhantomBrigade.Overworld;
using QFSW.QC;
using UnityEngine;
using Xunit;

namespace Tests.Overworld
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which matters because they all reset
    /// and share Contexts.sharedInstance.
    /// </summary>
    [Collection("Overworld")]
    public class ConsoleCommandTests
    {
        internal static QuantumConsole Console()
        {
            // The console's GameObject is created only once, and later calls, including those from
            // other test classes, reuse QuantumConsole.Instance.
            if (QuantumConsole.Instance == null)
                new GameObject("console").AddComponent<QuantumConsole>();
            return QuantumConsole.Instance;
        }

        [Fact]
        public void MemoryCommandsSetOffsetAndRemoveTheBaseMemory()
        {
            var console = Console();
            var playerBase = Campaign.Start();
            var site = Campaign.Site("site", "Invaders");

            console.InvokeCommand("ow.ow.mem-set world_tension 2.5");
            // Setting 2.5 and then offsetting by 1 gives the 3.5 asserted below. With no ID
            // argument, both commands act on the player base.
            console.InvokeCommand("ow.ow.mem-offset world_tension 1");
            // The trailing ID sends the write to the site, so the base must not gain site_alert.
            console.InvokeCommand($"ow.ow.mem-set site_alert 1 {site.id.id}");
            Assert.True(playerBase.TryGetMemoryFloat("world_tension", out float tension));
            Assert.Equal(3.5f, tension);
            Assert.False(playerBase.TryGetMemoryFloat("site_alert", out _));
            Assert.True(site.TryGetMemoryFloat("site_alert", out _));

            console.InvokeCommand("ow.ow.mem-get world_tension");
            Assert.EndsWith("Memory world_tension equals 3.5", console.ConsoleText);
            console.InvokeCommand("ow.ow.mem-remove world_tension");
            Assert.False(playerBase.hasEventMemory);
            console.InvokeCommand("ow.ow.mem-get world_tension 999");
            Assert.EndsWith("Couldn't find entity using ID 999", console.ConsoleText);

            // Outside a loaded campaign the commands refuse and change nothing.
            Contexts.sharedInstance.game.ReplaceGameControllerStateCurrent("mainmenu");
            console.InvokeCommand($"ow.ow.mem-set site_alert 5 {site.id.id}");
            Assert.EndsWith("Command only available from loaded game", console.ConsoleText);
            Assert.True(site.TryGetMemoryFloat("site_alert", out float alert) && alert == 1f);
        }
    }
}
