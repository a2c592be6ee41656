/*
 * Groups child systems under one asset so they can be loaded, started, updated and unloaded as a
 * unit. Each hook forwards its call to every non-null child in list order. Most calls reach
 * children only when the group passes its own flag checks, so an inactive or unstarted group
 * silences them. Load, MonoStart, start, unload and quit forwards catch and log each child's
 * exception so the siblings still run. Per-frame and tick forwards do not catch, so one throwing
 * child stops the rest for that call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Undying.GameSystem
{
    [CreateAssetMenu(menuName = "Undying/Systems/SystemGroup")]
    public class SystemGroup : GameSystemBase
    {
        /// <summary>
        /// Must be non-null before any hook runs; null entries are skipped. Children may themselves
        /// be groups, which forms a tree.
        /// </summary>
        public List<GameSystemBase> systems;

        /// <summary>
        /// Runs inside the group's Load after SystemManager is set, so children receive the same
        /// manager as the group.
        /// </summary>
        protected override void OnLoad()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                try
                {
                    systems[i].Load(SystemManager);
                }
                catch(Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
            loaded = true;
        }

        protected override void OnMonoStart()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                try
                {
                    systems[i].MonoStart();
                }
                catch(Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>
        /// Runs before the group's own started flag is set, so the children are already started
        /// when the group begins forwarding updates.
        /// </summary>
        protected override void OnStartRunning()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                try
                {
                    systems[i].StartRunning();
                }
                catch(Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>
        /// The group's own Interval countdown gates this call, and each child then applies its own
        /// mode and countdown, so a child's effective rate is limited by both.
        /// </summary>
        protected override void OnPreUpdate()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                systems[i].PreUpdate();
            }
        }

        protected override void OnUpdate()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                systems[i].Update();
            }
        }

        protected override void OnFixedUpdate()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                systems[i].FixedUpdate();
            }
        }

        protected override void OnLateUpdate()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                systems[i].LateUpdate();
            }
        }

        /// <summary>
        /// Passes the same tick count unchanged to every child.
        /// </summary>
        protected override void OnUpdateTicks(int ticks)
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                systems[i].UpdateTicks(ticks);
            }
        }

        protected override void OnUpdatePerSixtyTick()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                systems[i].UpdatePerSixtyTicks();
            }
        }

        protected override void OnUnscaleTimeUpdatePerSixtyTick()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                systems[i].UnscaleTimeUpdatePerSixtyTick();
            }
        }

        /// <summary>
        /// Children are unloaded before the base Unload clears the group's flags; each child's own
        /// loaded flag decides whether its OnUnload runs.
        /// </summary>
        protected override void OnUnload()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                try
                {
                    systems[i].Unload();
                }
                catch(Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
            loaded = false;
        }

        protected override void OnDrawGizmos()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                systems[i].DrawGizmos();
            }
        }

        protected override void OnDrawGUI()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                systems[i].DrawGUI();
            }
        }

        protected override void OnApplicationQuit()
        {
            for (int i = 0; i < systems.Count; i++)
            {
                if (systems[i] == null)
                    continue;
                try
                {
                    systems[i].ApplicationQuit();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        /// <summary>
        /// Searches depth-first in list order: a nested group is searched fully before later
        /// entries, and the type test also matches subclasses. Example: with [A, Group{B}, B2] and
        /// T as B's type, the B inside the group is returned, not B2. Asking for SystemGroup
        /// returns the first group entry itself. No loaded or active check applies, and null is
        /// returned when nothing matches.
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
    }
}
