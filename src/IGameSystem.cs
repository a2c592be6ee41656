/*
 * Lists the lifecycle calls a system accepts; PreUpdate, FixedUpdate, LateUpdate and
 * UnscaleTimeUpdatePerSixtyTick exist only on GameSystemBase.
 */
namespace Undying.GameSystem
{
    public interface IGameSystem
    {
        void Load(ISystemManager systemManager);
        void MonoStart();
        void StartRunning();
        void Update();
        void UpdateTicks(int ticks);
        void UpdatePerSixtyTicks();
        void Unload();
        void DrawGizmos();
        void DrawGUI();
        void ApplicationQuit();
    }
}
