/*
 * Checks plugin teardown in a fresh process. After the plugin object is destroyed, the log must
 * still hold earlier lines and record the unsubscription, and no frame driver or plugin label may
 * remain. The scheduler and frame driver are then started again to show that delayed work still
 * runs.
 */
using System;
using System.IO;
using System.Threading;
using BetterInfoUI;
using BetterInfoUI.Framework;
using BetterInfoUI.Services.Infrastructure;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Its own process: the plug-in starts once per process and is gone after this test.</summary>
public sealed class ShutdownTests
{
    [Fact]
    public void Destroying_the_plugin_removes_its_labels_and_closes_the_frame_driver_and_the_log()
    {
        Game.Load(Path.Combine(Path.GetTempPath(), "betterinfoui-" + Guid.NewGuid().ToString("N")));
        Game.SetStatus(CharacterAfflictions.STATUSTYPE.Injury, 0.3f);
        Engine.RunFrame();
        LoggerService.Info("the last line before shutdown", "Test");

        UnityEngine.Object.Destroy(Game.PluginObject);

        var log = File.ReadAllText(Game.LogFile);
        // The earlier line must be present and come before the shutdown message, so nothing logged
        // before shutdown is lost.
        Assert.InRange(log.IndexOf("the last line before shutdown"), 0, log.IndexOf("[TaskRunner]: Shutdown completed"));
        Assert.Contains("Unsubscribed from Application.logMessageReceived", log);
        Assert.Empty(Resources.FindObjectsOfTypeAll<GameFrame>());
        Assert.Equal("InteractNameText", Assert.Single(Resources.FindObjectsOfTypeAll<TextMeshProUGUI>()).name);

        // The scheduler can start again after its shutdown.
        TaskRunner.Initialize();
        GameFrame.Initialize();
        bool ran = false;
        TaskRunner.AddTask(() => ran = true, timeDelay: 0.05f);
        // Polls up to 250 times at 20 ms, about five seconds, running a frame each time until the
        // 0.05 s delayed task has run.
        for (int i = 0; i < 250 && !ran; i++)
        {
            Thread.Sleep(20);
            Engine.RunFrame();
        }
        Assert.True(ran);
    }
}
