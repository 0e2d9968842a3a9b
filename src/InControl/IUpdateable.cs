/*
 * Contract for objects updated each tick with a tick counter and elapsed time.
 */
namespace InControl
{
    public interface IUpdateable
    {
        void Update(ulong updateTick, float deltaTime);
    }
}
