/*
 * Defines the asset-based base class for game systems: a manager or group calls its public
 * lifecycle methods, and most of them check the systemActive, loaded and started flags before
 * forwarding to an empty protected virtual hook that subclasses override. The expected order is
 * Load, then MonoStart, then StartRunning, then the per-frame and tick calls, and finally Unload.
 * Load sets loaded, StartRunning sets started, and Unload clears both. Interval mode makes
 * PreUpdate and Update skip calls until a shared countdown runs out.
 */
using UnityEngine;

namespace Undying.GameSystem
{
    public class GameSystemBase : ScriptableObject, IGameSystem
    {
        /// <summary>
        /// Returns "Unknown" until Load runs, then the asset's name as cached at that moment, so a
        /// later rename is not reflected.
        /// </summary>
        public string Name => nameCache;

        [SerializeField]
        private bool systemActive = true;
        [SerializeField]
        protected float updateInterval = 0.5f;
        [SerializeField]
        private UpdateMode updateMode = UpdateMode.DynamicUpdate;
        /// <summary>
        /// Seconds left before the next Interval-mode call. PreUpdate and Update share it, so when
        /// both are called in one frame each subtracts the frame time.
        /// </summary>
        private float timer = 0;
        private string nameCache = "Unknown";
        protected ISystemManager SystemManager;
        protected bool loaded = false;
        protected bool started = false;
        /// <summary>
        /// Only Interval is checked in this class; DynamicUpdate and FixedUpdate both let PreUpdate
        /// and Update call their hooks on every call.
        /// </summary>
        public enum UpdateMode
        {
            DynamicUpdate,
            FixedUpdate,
            Interval
        }
        /// <summary>
        /// An inactive system returns without storing the manager or setting loaded, so every gated
        /// method on it stays a no-op. loaded is set before OnLoad, so it stays true even if OnLoad
        /// throws.
        /// </summary>
        public void Load(ISystemManager systemManager)
        {
            if (!systemActive)
                return;
            this.SystemManager = systemManager;
            loaded = true;
            timer = 0;
            nameCache = name;
            OnLoad();
        }
        /// <summary>
        /// Has no flag checks, unlike the gated entry points, so OnMonoStart runs even for inactive
        /// or unloaded systems.
        /// </summary>
        public void MonoStart()
        {
            OnMonoStart();
        }
        /// <summary>
        /// Does not check loaded. started is set only after OnStartRunning returns, so the hook
        /// sees started as false, and if the hook throws, the system's update hooks stay silent.
        /// </summary>
        public void StartRunning()
        {
            if (!systemActive)
                return;
            OnStartRunning();
            started = true;
        }
        /// <summary>
        /// OnUnload runs only if loaded was set. Both flags are cleared afterwards, so the system
        /// needs Load and StartRunning again before it updates.
        /// </summary>
        public void Unload()
        {
            if (!systemActive)
                return;
            if (loaded)
                OnUnload();
            loaded = false;
            started = false;
        }
        public void PreUpdate()
        {
            if (!systemActive)
                return;
            if (!loaded)
                return;
            if (!started)
                return;
            // Example with updateInterval 0.5 and 0.1 s frames: the first call sees timer 0,
            // resets it to 0.5 and runs the hook. The next five calls count it down to about 0 and
            // return, and the sixth runs again. Time below zero is discarded, not carried over.
            // Unscaled time keeps counting when the time scale is zero.
            if (updateMode == UpdateMode.Interval)
            {
                if (timer > 0)
                {
                    timer -= Time.unscaledDeltaTime;
                    return;
                }
                else
                {
                    timer = updateInterval;
                }
            }
            OnPreUpdate();
        }
        public void Update()
        {
            if (!systemActive)
                return;
            if (!loaded)
                return;
            if (!started)
                return;
            // Same countdown as PreUpdate, on the same timer field.
            if (updateMode == UpdateMode.Interval)
            {
                if (timer > 0)
                {
                    timer -= Time.unscaledDeltaTime;
                    return;
                }
                else
                {
                    timer = updateInterval;
                }
            }
            OnUpdate();
        }
        public void LateUpdate()
        {
            if (!systemActive)
                return;
            if (!loaded)
                return;
            if (!started)
                return;
            OnLateUpdate();
        }
        public void UpdateTicks(int ticks)
        {
            if (!systemActive)
                return;
            if (!loaded)
                return;
            if (!started)
                return;
            OnUpdateTicks(ticks);
        }
        public void UpdatePerSixtyTicks()
        {
            if (!systemActive)
                return;
            if (!loaded)
                return;
            if (!started)
                return;
            OnUpdatePerSixtyTick();
        }
        public void UnscaleTimeUpdatePerSixtyTick()
        {
            if (!systemActive)
                return;
            if (!loaded)
                return;
            if (!started)
                return;
            OnUnscaleTimeUpdatePerSixtyTick();
        }
        public void FixedUpdate()
        {
            if (!systemActive)
                return;
            if (!loaded)
                return;
            if (!started)
                return;
            OnFixedUpdate();
        }
        public void DrawGizmos()
        {
            if (!systemActive)
                return;
            if (!loaded)
                return;
            if (!started)
                return;
            OnDrawGizmos();
        }
        public void DrawGUI()
        {
            if (!systemActive)
                return;
            if (!loaded)
                return;
            if (!started)
                return;
            OnDrawGUI();
        }
        /// <summary>
        /// Like MonoStart, this forwards with no flag checks.
        /// </summary>
        public void ApplicationQuit()
        {
            OnApplicationQuit();
        }
        protected virtual void OnLoad()
        {
        }
        protected virtual void OnMonoStart()
        {
        }
        protected virtual void OnStartRunning()
        {
        }
        protected virtual void OnPreUpdate()
        {
        }
        protected virtual void OnUpdate()
        {
        }
        protected virtual void OnFixedUpdate()
        {
        }
        protected virtual void OnLateUpdate()
        {
        }
        protected virtual void OnUpdateTicks(int ticks)
        {
        }
        protected virtual void OnUpdatePerSixtyTick()
        {
        }
        protected virtual void OnUnscaleTimeUpdatePerSixtyTick()
        {
        }
        protected virtual void OnUnload()
        {
        }
        protected virtual void OnDrawGizmos()
        {
        }
        protected virtual void OnDrawGUI()
        {
        }
        protected virtual void OnApplicationQuit()
        {
        }
    }
}
