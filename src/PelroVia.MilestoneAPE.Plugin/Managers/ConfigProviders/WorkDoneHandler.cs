/*
 * Callback signature passing an amount of work done and its description.
 */
namespace PelroVia.MilestoneAPE.Plugin.Managers.ConfigProviders {
    public delegate void WorkDoneHandler(int workAmount, string workDescription);
}
