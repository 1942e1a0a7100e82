/*
 * Checks the plug-in's infrastructure in the shared loaded game: LoggerService buffering lines
 * into files under the Logs folder, the archiving of an earlier start's log, GameFrame's lag
 * measuring, and TaskRunner's scheduling. Tasks are queued with AddTask or AddUniqueTask and run
 * as frames pass, so tests either sleep past a delay and run one frame, or call RunUntil and
 * LogShows, which keep running frames for up to 7 s. Because the fixture and TaskRunner's state
 * persist between tests, counts are read before a step and compared after, and named tasks are
 * removed or left to end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BetterInfoUI;
using BetterInfoUI.Common;
using BetterInfoUI.Framework;
using BetterInfoUI.Services.Infrastructure;
using UnityEngine;
using Xunit;

[Collection("game")]
public sealed class LogFrameAndSchedulerTests : GameTest
{
    [Fact]
    public void Log_lines_reach_their_files_through_the_5_s_task_and_at_50_lines()
    {
        // The Combat type is registered before use; asking for an unregistered type throws, as the
        // next test shows.
        LoggerService.Create().RegisterLogType("Combat", "Combat");
        // The returned logger takes the message and a flag, and its lines reach Combat.log tagged
        // [Combat][Test].
        LoggerService.CreateCustomTypeLogger("Combat", "Test")("a combat line", false);
        LoggerService.Info("a line for the 5 s task", "Test");
        Assert.True(LogShows("a line for the 5 s task"));
        Assert.True(LogShows("[Combat][Test]: a combat line", "Combat.log"));
        // The writer stays queued as a named task under this name.
        Assert.True(TaskRunner.HasTask("LoggerService::WriteBuffer"));

        // Fifty buffered lines make the logger write straight away: the file is read with no frame
        // run and no wait.
        for (int i = 0; i < 50; i++) LoggerService.Info($"burst line {i}", "Test");
        Assert.Contains("burst line 0", File.ReadAllText(Path.Combine(LoadedGame.Logs, "BetterInfoUI.log")));
    }

    [Fact]
    public void A_start_archives_the_old_logs_and_an_unregistered_log_type_is_refused()
    {
        // LoadedGame wrote a line into the log before loading, so exactly one archived .log sits
        // in a subfolder named by date and time.
        var archived = Assert.Single(Directory.GetFiles(Path.Combine(LoadedGame.Logs, "ArchiveLogs"), "*.log", SearchOption.AllDirectories));
        Assert.Matches(@"^\d\d-\d\d-\d{4}_\d\d-\d\d-\d\d$", Path.GetFileName(Path.GetDirectoryName(archived)));
        Assert.Equal("a line of an earlier start", File.ReadAllText(archived));

        Assert.Throws<InvalidOperationException>(() => LoggerService.CreateCustomTypeLogger("Unregistered"));
    }

    [Fact]
    public void A_frame_held_past_200_ms_is_critical_lag_counted_and_logged()
    {
        // Read first, since the count also grows with every frame the other tests run.
        var before = TaskRunner.GetDetailedStats().ServerPerformanceStats.DelayedFrameCount;
        // A 400 ms handler makes this one frame pass the 200 ms mark.
        GameFrame.GameFrameUpdateEventHandler hold = () => Thread.Sleep(400);
        GameFrame.OnUpdate += hold;
        Engine.RunFrame();
        GameFrame.OnUpdate -= hold;

        var stats = TaskRunner.GetDetailedStats();
        Assert.Equal(FrameType.CriticalLag, stats.LastFramePerformance.Type);
        Assert.True(stats.ServerPerformanceStats.DelayedFrameCount > before);
        // The lag report goes to DEBUG.log, not the main log.
        Assert.True(LogShows("Critical lag detected", "DEBUG.log"));
    }

    [Fact]
    public void Delayed_and_async_tasks_run_once_their_time_is_up()
    {
        int runs = 0;
        var asyncDone = new TaskCompletionSource();
        // Three tasks: one after 1 s, an async one after 0.01 s, and one with a one-frame delay
        // that runNow still runs in the first frame.
        TaskRunner.AddTask(() => runs++, timeDelay: 1f);
        TaskRunner.AddTask(async () => { await Task.Yield(); asyncDone.SetResult(); }, timeDelay: 0.01f);
        int runsNow = 0;
        TaskRunner.AddTask(() => runsNow++, frameDelay: 1, runNow: true);
        Engine.RunFrame();
        // After one frame only the runNow task has run.
        Assert.Equal((0, 1), (runs, runsNow));

        Assert.True(RunUntil(() => runs == 1 && asyncDone.Task.IsCompleted));
        // Another frame after both ran shows that a task without loop runs only once.
        Engine.RunFrame();
        Assert.Equal(1, runs);
    }

    [Fact]
    public void A_looping_task_runs_again_until_removed()
    {
        int runs = 0;
        TaskRunner.AddTask(() => runs++, timeDelay: 0.01f, loop: true, name: "loop");
        Assert.True(RunUntil(() => runs >= 2));

        Assert.True(TaskRunner.RemoveTask("loop"));
        Assert.False(TaskRunner.HasTask("loop"));
        int stopped = runs;
        // 100 ms is well past the 0.01 s delay, so a task still queued would run in the next
        // frame.
        Thread.Sleep(100);
        Engine.RunFrame();
        Assert.Equal(stopped, runs);

        // A task that removes itself while running goes back to the pool once.
        TaskRunner.AddTask(() => TaskRunner.RemoveTask("self"), timeDelay: 0.01f, loop: true, name: "self");
        // The pool count is read before the task ends, so the +1 below is that task's own return.
        int pooled = TaskRunner.GetDetailedStats().PooledTasksAvailable;
        Assert.True(RunUntil(() => !TaskRunner.HasTask("self")));
        Assert.Equal(pooled + 1, TaskRunner.GetDetailedStats().PooledTasksAvailable);
    }

    [Fact]
    public void High_priority_runs_first_and_a_unique_name_replaces_the_older_task()
    {
        var ran = new List<string>();
        TaskRunner.AddTask(() => ran.Add("normal"), timeDelay: 0.05f, name: "normal");
        TaskRunner.AddTask(() => ran.Add("high"), timeDelay: 0.05f, highPriority: true, name: "high");
        TaskRunner.AddUniqueTask(() => ran.Add("older"), "unique", timeDelay: 0.05f);
        // Only the newer task appears in the run order below: the older one is dropped, not run
        // first.
        TaskRunner.AddUniqueTask(() => ran.Add("newer"), "unique", timeDelay: 0.05f);
        // Each list prints its entries as name: flag, and the high one is the only high-priority
        // entry.
        Assert.Equal("high: True", TaskRunner.PrintHpTasksList());
        Assert.Contains("unique: True", TaskRunner.PrintNTasksList());
        Assert.Equal(1, TaskRunner.GetDetailedStats().HighPriorityQueueSize);

        // 200 ms covers every 0.05 s delay, so one frame runs all due tasks and shows their order.
        Thread.Sleep(200);
        Engine.RunFrame();
        Assert.Equal(["high", "normal", "newer"], ran);

        // A second task under a taken name is not registered, and its end leaves the first registered.
        TaskRunner.AddTask(() => ran.Add("first"), timeDelay: 5f, name: "twin");
        TaskRunner.AddTask(() => ran.Add("second"), timeDelay: 0.01f, name: "twin");
        Assert.True(RunUntil(() => ran.Contains("second")));
        // True because the 5 s task still holds the name.
        Assert.True(TaskRunner.RemoveTask("twin"));
    }

    [Fact]
    public void A_failing_task_is_logged_and_dropped_and_bad_tasks_are_refused()
    {
        // new Action picks the synchronous overload for a lambda that only throws.
        TaskRunner.AddTask(new Action(() => throw new InvalidOperationException("boom")), timeDelay: 0.01f, name: "failing");
        // The failing task leaves the runner after its exception.
        Assert.True(RunUntil(() => !TaskRunner.HasTask("failing")));
        Assert.True(LogShows("Task 'failing' execution failed: boom"));

        // An action alone, with no delay arguments, is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => TaskRunner.AddTask(() => { }));
        // A null action is refused even with a valid delay.
        Assert.Throws<ArgumentNullException>(() => TaskRunner.AddTask((Action)null, timeDelay: 1f));
    }
}
