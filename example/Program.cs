// Plays Unity's part for the GameSystem library: creates the SystemManager component and its module
// assets, sets their [SerializeField] fields as Unity's serializer would, and sends Unity's messages
// by name, in Unity's order. All else runs in the library's own classes.
using System;
using System.Collections.Generic;
using System.Reflection;
using Undying.GameSystem;
using UnityEngine;

var everyFrame = new DemoModule { name = "EveryFrame" };
var interval = new DemoModule { name = "Interval" };
// The type argument is GameSystemBase because reflection on a derived type does not return a
// private field declared on its base class.
Serialize<GameSystemBase>(interval, "updateMode", GameSystemBase.UpdateMode.Interval);
var inactive = new DemoModule { name = "Inactive" };
Serialize<GameSystemBase>(inactive, "systemActive", false);
// The null slot tests how the group handles an empty entry. The tests expect it to be skipped
// while the modules after it still run.
var group = new SystemGroup { name = "Group", systems = new List<GameSystemBase> { everyFrame, interval, null, inactive } };
// Finder sits after the group. Going by the depth-first, list-order lookup the tests check,
// GetSystem<DemoModule> should reach EveryFrame inside the group before Finder itself.
var finder = new DemoModule { name = "Finder", findOthers = true };
var manager = new SystemManager { systems = new List<GameSystemBase> { group, finder } };
// With autoRun on, the modules start without a call to StartRunning. With it off, the tests show
// that no per-frame hook runs until StartRunning is called.
Serialize(manager, "autoRun", true);

// Awake must come before Start: the tests expect every OnLoad before any OnMonoStart.
Send("Awake");
Send("Start");
// There are six frames of 0.125 s each. The tests count 0.5 s down in four skipped frames, so
// Interval should update on frames 1 and 6 only.
for (int frame = 1; frame <= 6; frame++)
{
    // This is set before the frame's messages because the interval countdown is expected to read
    // it.
    Time.unscaledDeltaTime = 0.125f;
    Console.WriteLine($"frame {frame}, unscaledDeltaTime {Time.unscaledDeltaTime}");
    // The messages go in the order Unity calls them within a frame. The tests expect the first
    // frame's FixedUpdate to reach no module, because modules start during Update.
    Send("FixedUpdate");
    Send("Update");
    Send("LateUpdate");
    Send("OnGUI");
    Send("OnDrawGizmos");
}
Console.WriteLine("tick source: UpdateTicks(6), UpdatePerSixtyTicks, UnscaleTimeUpdatePerSixtyTicks");
// The tick methods are public and called directly rather than sent as messages.
manager.UpdateTicks(6);
manager.UpdatePerSixtyTicks();
manager.UnscaleTimeUpdatePerSixtyTicks();
Console.WriteLine("caller: Group.PreUpdate");
// The tests expect Interval to be skipped here, since PreUpdate shares the timer that frame 6's
// update set running.
group.PreUpdate();
// OnApplicationQuit comes before OnDestroy, and the tests expect OnDestroy to unload each module.
Send("OnApplicationQuit");
Send("OnDestroy");

// Send finds a non-public instance method by name. A misspelled message returns null, so Invoke
// throws NullReferenceException.
void Send(string message)
{
    Console.WriteLine($"Unity -> SystemManager.{message}");
    typeof(SystemManager).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, null);
}

static void Serialize<T>(T target, string field, object value)
{
    typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}

/// <summary>
/// Prints a line with its Name from each hook; with findOthers on, it looks up another module
/// through the ISystemManager it was loaded with.
/// </summary>
class DemoModule : GameSystemBase
{
    public bool findOthers;

    private void Say(string what)
    {
        Console.WriteLine($"    {Name}: {what}");
    }

    protected override void OnLoad()
    {
        Say("OnLoad");
    }

    protected override void OnMonoStart()
    {
        Say("OnMonoStart");
    }

    protected override void OnStartRunning()
    {
        Say("OnStartRunning");
        // With findOthers set, the lookup goes through the manager passed to Load, so it only
        // works once the module has been loaded.
        if (findOthers)
            Say($"GetSystem<DemoModule>() found {SystemManager.GetSystem<DemoModule>().Name}");
    }

    protected override void OnPreUpdate()
    {
        Say("OnPreUpdate");
    }

    protected override void OnUpdate()
    {
        Say("OnUpdate");
    }

    protected override void OnFixedUpdate()
    {
        Say("OnFixedUpdate");
    }

    protected override void OnLateUpdate()
    {
        Say("OnLateUpdate");
    }

    protected override void OnUpdateTicks(int ticks)
    {
        Say($"OnUpdateTicks({ticks})");
    }

    protected override void OnUpdatePerSixtyTick()
    {
        Say("OnUpdatePerSixtyTick");
    }

    protected override void OnUnscaleTimeUpdatePerSixtyTick()
    {
        Say("OnUnscaleTimeUpdatePerSixtyTick");
    }

    protected override void OnDrawGizmos()
    {
        Say("OnDrawGizmos");
    }

    protected override void OnDrawGUI()
    {
        Say("OnDrawGUI");
    }

    protected override void OnApplicationQuit()
    {
        Say("OnApplicationQuit");
    }

    protected override void OnUnload()
    {
        Say("OnUnload");
    }
}
