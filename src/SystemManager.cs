/*
 * Drives the listed systems from Unity's component callbacks. Awake loads each system with this
 * manager; Start calls MonoStart on each and, if autoRun is set, marks the manager as running.
 * StartRunning only sets a flag, and the systems' own StartRunning runs on the first Update or
 * LateUpdate after that. Per-frame forwards happen only while running; the tick methods are public
 * and are not called by Unity. Null entries are skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying.GameSystem
{
    public class SystemManager : MonoBehaviour, ISystemManager
    {
        [SerializeField]
        public List<GameSystemBase> systems;
        [SerializeField]
        private bool autoRun = false;

        /// <summary>
        /// Set by StartRunning; gates Update, FixedUpdate and LateUpdate.
        /// </summary>
        private bool Running = false;

        /// <summary>
        /// Latch set only in Update or LateUpdate, so the systems receive StartRunning at most once
        /// in this manager's lifetime.
        /// </summary>
        private bool alreadyRunning = false;

        private void Awake()
        {
            LoadSystems();
        }

        /// <summary>
        /// MonoStart is not caught here, so one throwing system aborts Start before later systems
        /// and before autoRun takes effect.
        /// </summary>
        private void Start()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                systems[i]?.MonoStart();
            }

            if (autoRun)
                StartRunning();
        }

        private void LoadSystems()
        {
            for (int i = 0; i < systems.Count; i ++)
            {
                try
                {
                    systems[i]?.Load(this);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>
        /// Same depth-first search as SystemGroup.GetSystem, over the top-level list.
        /// </summary>
        public T GetSystem<T>() where T : GameSystemBase
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] is T)
                    return systems[i] as T;

                if (systems[i] is SystemGroup group)
                {
                    T subresult = group.GetSystem<T>();
                    if (subresult != null)
                        return subresult;
                }
            }
            return default;
        }

        private void OnStartRunning()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                try
                {
                    systems[i]?.StartRunning();
                }
                catch(Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>
        /// Per-frame calls are not caught, so an exception in one system skips the systems after it
        /// for that frame.
        /// </summary>
        private void Update()
        {
            if (!Running)
                return;

            if (!alreadyRunning)
            {
                alreadyRunning = true;
                OnStartRunning();
            }

            for (int i = 0; i < systems.Count; i++)
            {
                systems[i]?.Update();
            }
        }

        /// <summary>
        /// Does not trigger the deferred start. Unity may run this before the first Update, and
        /// until then each system's started check makes these calls no-ops.
        /// </summary>
        private void FixedUpdate()
        {
            if (!Running)
                return;

            for (int i = 0; i < systems.Count; i++)
            {
                systems[i]?.FixedUpdate();
            }
        }

        /// <summary>
        /// Also checks the latch, so starting happens even if this runs first; normally Update has
        /// already set it.
        /// </summary>
        private void LateUpdate()
        {
            if (!Running)
                return;

            if (!alreadyRunning)
            {
                alreadyRunning = true;
                OnStartRunning();
            }

            for (int i = 0; i < systems.Count; i++)
            {
                systems[i]?.LateUpdate();
            }
        }

        /// <summary>
        /// Unload is caught per system, so one failure does not stop the others from unloading.
        /// </summary>
        private void OnDestroy()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                try
                {
                    systems[i]?.Unload();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        private void OnDrawGizmos()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                systems[i]?.DrawGizmos();
            }
        }

        private void OnGUI()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                systems[i]?.DrawGUI();
            }
        }

        /// <summary>
        /// Not gated on Running, and GameSystemBase.ApplicationQuit has no flag checks, so every
        /// listed system gets this call, even one that never loaded.
        /// </summary>
        private void OnApplicationQuit()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                systems[i]?.ApplicationQuit();
            }
        }

        /// <summary>
        /// Only sets the flag; the systems start on the next Update or LateUpdate, so they have not
        /// started yet when this returns.
        /// </summary>
        public void StartRunning()
        {
            Running = true;
        }

        /// <summary>
        /// Not gated on Running; each system's started check filters the calls instead.
        /// </summary>
        public void UpdateTicks(int ticks)
        {
            for (int i = 0; i < systems.Count; i++)
            {
                systems[i]?.UpdateTicks(ticks);
            }
        }

        public void UpdatePerSixtyTicks()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                systems[i]?.UpdatePerSixtyTicks();
            }
        }

        /// <summary>
        /// Not part of ISystemManager, so callers need this concrete type.
        /// </summary>
        public void UnscaleTimeUpdatePerSixtyTicks()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                systems[i]?.UnscaleTimeUpdatePerSixtyTick();
            }
        }
    }
}
