/*
 * Lets systems find other systems by type and trigger starting and tick updates.
 */
namespace Undying.GameSystem
{
    public interface ISystemManager
    {
        T GetSystem<T>() where T : GameSystemBase;
        void StartRunning();
        void UpdateTicks(int ticks);
        void UpdatePerSixtyTicks();
    }
}
