/*
 * Times nested actions with a stack of stopwatches. Begin pushes a stopwatch, End pops the
 * innermost one, stops it and records a log line, and Run wraps a delegate in a Begin/End pair.
 * Calls must be balanced, because End throws when no action is open. Log lines are added as
 * actions finish, so inner actions come before the outer one; GetStack returns them reversed.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;
using ObdaNix.Utils;

namespace ObdaNix.InstanceUtils;

public class ActionTimer
{
    private readonly Stack<ActionTimerState> actionStack = new();
    private readonly List<string> logStack = [];

    public int Depth => actionStack.Count;

    public long TotalMillis { get; private set; }

    public bool HasEnded => actionStack.Count == 0;

    public void Begin(string actionName)
    {
        actionStack.Push(new ActionTimerState(actionName, Stopwatch.StartNew()));
    }

    public void End()
    {
        if (actionStack.Count == 0)
        {
            throw new InvalidOperationException("No action is currently being tracked.");
        }

        var actionState = actionStack.Pop();
        actionState.Stopwatch.Stop();

        // The prefix is built from the number of actions still open, so deeper actions get a
        // longer prefix, e.g. GetDisabledWaypointComponents ending at 3ms inside Render Waypoints
        // is written at depth 1 as " GetDisabledWaypointComponents: 3ms".
        var logMessage = $"{"  ".Repeat(actionStack.Count)} {actionState.Name}: {actionState.Stopwatch.ElapsedMilliseconds}ms";
        logStack.Add(logMessage);

        // Overwritten on every End, so after the outermost End it holds that action's time, which
        // includes its nested actions.
        TotalMillis = actionState.Stopwatch.ElapsedMilliseconds;
    }

    public string GetStack()
    {
        return Enumerable.Reverse(logStack).ToJoinedString("\n");
    }

    public void Run(Action measuredAction, string actionName)
    {
        // The Action is wrapped in a Func returning a dummy true so both overloads share one
        // Begin/End path.
        Run(() =>
        {
            measuredAction();
            return true;
        }, actionName);
    }

    public T Run<T>(Func<T> measuredAction, string actionName)
    {
        Begin(actionName);
        var result = measuredAction();
        End();
        return result;
    }

    private class ActionTimerState(string name, Stopwatch stopwatch)
    {
        public string Name { get; } = name;

        public Stopwatch Stopwatch { get; } = stopwatch;
    }
}
