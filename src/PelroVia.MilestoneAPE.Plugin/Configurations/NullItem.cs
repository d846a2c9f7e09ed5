/*
 * Empty placeholder type; SignalItem passes it as its child type argument.
 */
namespace PelroVia.MilestoneAPE.Plugin.Configurations
{
    public abstract class NullItem
    {
        protected NullItem()
        {
        }
    }
}
