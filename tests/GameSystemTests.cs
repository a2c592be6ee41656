/*
 * These are xUnit tests that boot a SystemManager from Probe modules, drive it through its
 * messages and public tick methods, and assert on the ordered list of hooks recorded. All Probes
 * in one test share that list, so each assertion pins down the order across modules, groups and
 * nesting. Take empties the list between steps, letting a test ignore boot noise and check only
 * what a later step did. Exceptions thrown from hooks are checked through the redirected standard
 * error, where Debug.LogException writes. xUnit creates a new class instance per test, so the log
 * and error writer start empty each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Undying.GameSystem.Tests
{
    /// <summary>
    /// Records each hook that runs as "asset.Hook" in the log it is given, and throws from the hooks
    /// named in throws.
    /// </summary>
    public class Probe : GameSystemBase
    {
        /// <summary>
        /// Every Probe built by Module gets the test's single list, so entries from different
        /// modules interleave in call order.
        /// </summary>
        public List<string> log;
        public string[] throws;

        /// <summary>
        /// This exposes the protected manager reference so tests can check which manager Load
        /// handed over.
        /// </summary>
        public ISystemManager Host => SystemManager;

        private void Record(string hook)
        {
            // The entry is added before any throw, so a hook that throws still shows up in the
            // log, as the StartRunning throw test expects.
            log.Add(name + "." + hook);
            if (Array.IndexOf(throws, hook) >= 0)
                throw new InvalidOperationException(name + " throws in " + hook);
        }

        protected override void OnLoad()
        {
            Record("Load");
        }

        protected override void OnMonoStart()
        {
            Record("MonoStart");
        }

        protected override void OnStartRunning()
        {
            Record("StartRunning");
        }

        protected override void OnPreUpdate()
        {
            Record("PreUpdate");
        }

        protected override void OnUpdate()
        {
            Record("Update");
        }

        protected override void OnFixedUpdate()
        {
            Record("FixedUpdate");
        }

        protected override void OnLateUpdate()
        {
            Record("LateUpdate");
        }

        protected override void OnUpdateTicks(int ticks)
        {
            Record("UpdateTicks(" + ticks + ")");
        }

        protected override void OnUpdatePerSixtyTick()
        {
            Record("UpdatePerSixtyTick");
        }

        protected override void OnUnscaleTimeUpdatePerSixtyTick()
        {
            Record("UnscaleTimeUpdatePerSixtyTick");
        }

        protected override void OnUnload()
        {
            Record("Unload");
        }

        protected override void OnDrawGizmos()
        {
            Record("DrawGizmos");
        }

        protected override void OnDrawGUI()
        {
            Record("DrawGUI");
        }

        protected override void OnApplicationQuit()
        {
            Record("ApplicationQuit");
        }
    }

    /// <summary>
    /// Drives a SystemManager as Unity does: serialized fields set by reflection, messages sent by
    /// name. One class, so the tests that share the console and Time run one at a time.
    /// </summary>
    public class GameSystemTests
    {
        private readonly List<string> log = new List<string>();
        private readonly StringWriter errors = new StringWriter();

        public GameSystemTests()
        {
            // SetError is process-wide. Together with the static Time value, this is why the tests
            // live in one class and run one at a time.
            Console.SetError(errors);
            // A fixed 0.125 s frame makes the interval countdown come out in whole frames.
            Time.unscaledDeltaTime = 0.125f;
        }

        private Probe Module(string name, params string[] throws)
        {
            return new Probe { name = name, log = log, throws = throws };
        }

        private static SystemGroup Group(params GameSystemBase[] systems)
        {
            return new SystemGroup { name = "Group", systems = new List<GameSystemBase>(systems) };
        }

        /// <summary>
        /// Awake then Start matches the order the library expects, with Load before MonoStart.
        /// </summary>
        private static SystemManager Boot(bool autoRun, params GameSystemBase[] systems)
        {
            var manager = new SystemManager { systems = new List<GameSystemBase>(systems) };
            Serialize(manager, "autoRun", autoRun);
            Send(manager, "Awake");
            Send(manager, "Start");
            return manager;
        }

        private static void Frame(SystemManager manager)
        {
            Send(manager, "FixedUpdate");
            Send(manager, "Update");
            Send(manager, "LateUpdate");
        }

        private static void Send(SystemManager manager, string message)
        {
            typeof(SystemManager).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, null);
        }

        private static void Serialize<T>(T target, string field, object value)
        {
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Take returns the log and clears it, so the next assertion sees only hooks run since this
        /// call.
        /// </summary>
        private string[] Take()
        {
            string[] taken = log.ToArray();
            log.Clear();
            return taken;
        }

        [Fact]
        public void Boot_LoadsEachModuleWithTheManagerAndItsName_AndAutoRunStartsThem()
        {
            Probe a = Module("A");
            Probe b = Module("B");
            SystemManager manager = Boot(true, a, Group(b));
            Assert.Equal(("A", "B"), (a.Name, b.Name));
            Assert.Same(manager, a.Host);
            Assert.Same(manager, b.Host);
            // The expected log puts all Loads in list order, then all MonoStarts, then each
            // StartRunning before the first Update. B in its group is reached right after A.
            Send(manager, "Update");
            Assert.Equal(new[] { "A.Load", "B.Load", "A.MonoStart", "B.MonoStart", "A.StartRunning", "B.StartRunning", "A.Update", "B.Update" }, Take());
        }

        [Fact]
        public void StartRunning_NothingRunsBeforeIt_ThenEachModuleStartsOnce_EvenWhenOnlyLateUpdateFollows()
        {
            SystemManager manager = Boot(false, Module("A"));
            Take();
            Frame(manager);
            // With autoRun off, a whole frame reaches no hook.
            Assert.Empty(Take());
            manager.StartRunning();
            // LateUpdate alone follows StartRunning. The expected log shows StartRunning once,
            // with the following Frame not repeating it.
            Send(manager, "LateUpdate");
            Frame(manager);
            Assert.Equal(new[] { "A.StartRunning", "A.LateUpdate", "A.FixedUpdate", "A.Update", "A.LateUpdate" }, Take());
        }

        [Fact]
        public void StartRunning_AThrowIsLogged_ThatModuleGetsNoUpdates_ItsSiblingsStart()
        {
            SystemManager manager = Boot(true, Module("A", "StartRunning"), Module("B"));
            Take();
            Frame(manager);
            Frame(manager);
            Assert.Contains("A throws in StartRunning", errors.ToString());
            // A's throw in StartRunning leaves A out of every later hook. The first frame's
            // FixedUpdate records nothing, so two frames yield one B.FixedUpdate.
            Assert.Equal(new[] { "A.StartRunning", "B.StartRunning", "B.Update", "B.LateUpdate", "B.FixedUpdate", "B.Update", "B.LateUpdate" }, Take());
        }

        [Fact]
        public void PerFrame_UpdateFixedUpdateAndLateUpdateReachStartedModules()
        {
            SystemManager manager = Boot(true, Module("A"));
            Frame(manager);
            // The first frame is discarded because its FixedUpdate precedes the start; the second
            // frame shows all three hooks.
            Take();
            Frame(manager);
            Assert.Equal(new[] { "A.FixedUpdate", "A.Update", "A.LateUpdate" }, Take());
        }

        [Fact]
        public void Interval_RunsThenSkipsWhileTheTimerCountsDown_AndLoadResetsTheTimer()
        {
            Probe a = Module("A");
            Serialize<GameSystemBase>(a, "updateMode", GameSystemBase.UpdateMode.Interval);
            SystemManager manager = Boot(true, a);
            var updated = new List<int>();
            for (int frame = 1; frame <= 7; frame++)
            {
                Send(manager, "Update");
                if (Array.IndexOf(Take(), "A.Update") >= 0)
                    updated.Add(frame);
            }
            // 0.5 counted down by 0.125 takes four skipped frames; frame 7 leaves the timer running.
            Assert.Equal(new[] { 1, 6 }, updated);
            // OnDestroy unloads A. Rebooting the same asset reloads it, and the Update recorded on
            // the first new frame shows the load reset the timer that frame 7 left running.
            Send(manager, "OnDestroy");
            Send(Boot(true, a), "Update");
            Assert.Contains("A.Update", Take());
        }

        [Fact]
        public void Inactive_NeverLoads_KeepsUnknownName_OnlyMonoStartAndApplicationQuitRun()
        {
            Probe a = Module("A");
            Serialize<GameSystemBase>(a, "systemActive", false);
            SystemManager manager = Boot(true, a);
            Frame(manager);
            manager.UpdateTicks(1);
            a.PreUpdate();
            Send(manager, "OnGUI");
            Send(manager, "OnApplicationQuit");
            Send(manager, "OnDestroy");
            // The name is set during Load, so a module that never loads keeps "Unknown".
            Assert.Equal("Unknown", a.Name);
            Assert.Equal(new[] { "A.MonoStart", "A.ApplicationQuit" }, Take());
        }

        [Fact]
        public void Group_ForwardsInListOrderSkippingNulls_AndLogsAChildsThrowWhileItsSiblingsGoOn()
        {
            string[] hooks = { "Load", "MonoStart", "StartRunning", "Unload", "ApplicationQuit" };
            // A throws in every hook listed above. The null between A and B tests that the group
            // skips empty slots.
            SystemManager manager = Boot(true, Group(Module("A", hooks), null, Module("B")));
            Frame(manager);
            Frame(manager);
            Send(manager, "OnApplicationQuit");
            Send(manager, "OnDestroy");
            Assert.Equal(new[]
            {
                "A.Load", "B.Load", "A.MonoStart", "B.MonoStart", "A.StartRunning", "B.StartRunning",
                "B.Update", "B.LateUpdate", "B.FixedUpdate", "B.Update", "B.LateUpdate",
                "A.ApplicationQuit", "B.ApplicationQuit", "A.Unload", "B.Unload"
            }, Take());
            // Each of A's five throws must appear in standard error, showing the group logged it
            // and went on to B.
            foreach (string hook in hooks)
                Assert.Contains("A throws in " + hook, errors.ToString());
        }

        [Fact]
        public void GetSystem_FirstMatchByIndexDepthFirst_AGroupMatchReturnedWhole_NullWithoutMatch()
        {
            Probe a = Module("A");
            Probe b = Module("B");
            Probe c = Module("C");
            SystemGroup inner = Group(c);
            // The tree is: manager holds [outer, a], outer holds [b, nested], nested holds
            // [inner], and inner holds [c].
            SystemGroup nested = Group(inner);
            SystemGroup outer = Group(b, nested);
            // autoRun is off because the lookup needs the manager from Load, not started modules.
            Boot(false, outer, a);
            // b comes first in outer, which sits at index 0, so b is returned ahead of a.
            Assert.Same(b, a.Host.GetSystem<Probe>());
            Assert.Same(c, nested.GetSystem<Probe>());
            // outer matches SystemGroup itself and is returned whole, before the search descends
            // into it.
            Assert.Same(outer, a.Host.GetSystem<SystemGroup>());
            // inner holds only c, so no SystemGroup is found below it.
            Assert.Null(inner.GetSystem<SystemGroup>());
        }

        [Fact]
        public void Ticks_ReachStartedModulesThroughGroups()
        {
            SystemManager manager = Boot(true, Group(Module("A")), Module("B"));
            Send(manager, "Update");
            Take();
            manager.UpdateTicks(3);
            manager.UpdatePerSixtyTicks();
            manager.UnscaleTimeUpdatePerSixtyTicks();
            Assert.Equal(new[] { "A.UpdateTicks(3)", "B.UpdateTicks(3)", "A.UpdatePerSixtyTick", "B.UpdatePerSixtyTick", "A.UnscaleTimeUpdatePerSixtyTick", "B.UnscaleTimeUpdatePerSixtyTick" }, Take());
        }

        [Fact]
        public void PreUpdate_ReachesStartedModulesOfAGroup_SharingTheIntervalTimerWithUpdate()
        {
            Probe a = Module("A");
            Serialize<GameSystemBase>(a, "updateMode", GameSystemBase.UpdateMode.Interval);
            SystemGroup group = Group(a, Module("B"));
            // One Update starts the modules and runs A's interval once, which leaves A's timer
            // counting down.
            Send(Boot(true, group), "Update");
            Take();
            group.PreUpdate();
            // A is skipped because PreUpdate reads the same interval timer that Update just set.
            Assert.Equal(new[] { "B.PreUpdate" }, Take());
        }

        [Fact]
        public void Drawing_OnGUIAndOnDrawGizmosReachStartedModulesThroughGroups()
        {
            SystemManager manager = Boot(true, Group(Module("A")), Module("B"));
            Send(manager, "Update");
            Take();
            Send(manager, "OnGUI");
            Send(manager, "OnDrawGizmos");
            // OnGUI reaches modules as DrawGUI, and OnDrawGizmos as DrawGizmos.
            Assert.Equal(new[] { "A.DrawGUI", "B.DrawGUI", "A.DrawGizmos", "B.DrawGizmos" }, Take());
        }

        [Fact]
        public void Shutdown_QuitReachesEveryModule_DestroyUnloadsEachDespiteAThrow()
        {
            SystemManager manager = Boot(true, Module("A", "Unload"), Group(Module("B")));
            Frame(manager);
            Take();
            Send(manager, "OnApplicationQuit");
            Send(manager, "OnDestroy");
            Assert.Contains("A throws in Unload", errors.ToString());
            // A's throw in Unload is logged, and B inside the group still unloads after it.
            Assert.Equal(new[] { "A.ApplicationQuit", "B.ApplicationQuit", "A.Unload", "B.Unload" }, Take());
        }

        [Fact]
        public void Guards_NoHookBeforeLoad_NorBeforeStart_NorAfterUnload_AndOnUnloadOnlyIfLoaded()
        {
            Probe a = Module("A");
            // Before Load, StartRunning still runs its hook; the guarded entries and Unload record
            // nothing.
            a.StartRunning();
            CallEachGuardedEntry(a);
            a.Unload();
            Assert.Equal(new[] { "A.StartRunning" }, Take());
            // A null manager is enough here because Probe never uses it outside Host.
            a.Load(null);
            CallEachGuardedEntry(a);
            Assert.Equal(new[] { "A.Load" }, Take());
            a.StartRunning();
            a.Unload();
            CallEachGuardedEntry(a);
            // After Unload, none of the guarded entries runs, even though the module had started.
            Assert.Equal(new[] { "A.StartRunning", "A.Unload" }, Take());
        }

        /// <summary>
        /// These entries are expected to run only between StartRunning and Unload of a loaded,
        /// active module.
        /// </summary>
        private static void CallEachGuardedEntry(GameSystemBase module)
        {
            module.PreUpdate();
            module.Update();
            module.FixedUpdate();
            module.LateUpdate();
            module.UpdateTicks(1);
            module.UpdatePerSixtyTicks();
            module.UnscaleTimeUpdatePerSixtyTick();
            module.DrawGizmos();
            module.DrawGUI();
        }

        [Fact]
        public void AssetMenu_SystemGroupCarriesItsCreateAssetMenuAttribute()
        {
            // The menu path on SystemGroup must match exactly.
            Assert.Equal("Undying/Systems/SystemGroup", typeof(SystemGroup).GetCustomAttribute<CreateAssetMenuAttribute>().menuName);
        }
    }
}
