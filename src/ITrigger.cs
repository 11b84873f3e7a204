/*
 * An opaque trigger value, made by ITriggerBuilder and passed to AddJob.
 */
namespace Moonlit.Scheduling
{
    public interface ITrigger
    {
    }
}
