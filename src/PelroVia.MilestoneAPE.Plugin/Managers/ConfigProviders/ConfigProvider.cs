/*
 * Base for providers that turn data from an IAPEConfigService into ACElement lists. A subclass
 * declares its TotalWork and reports each completed unit through the WorkDone event, so a listener
 * can track progress against that total.
 */
using PelroVia.MilestoneAPE.Client.Contracts;
using System.Collections.Generic;
using System.Threading;
using VideoOS.Platform.AccessControl.Elements;

namespace PelroVia.MilestoneAPE.Plugin.Managers.ConfigProviders
{
    public abstract class ConfigProvider
    {
        public abstract int TotalWork { get; }

        public abstract IEnumerable<ACElement> GetACElements(IAPEConfigService configService,
                                                             CancellationToken cancellationToken);

        public event WorkDoneHandler WorkDone;

        /// <summary>
        /// Waits half a second, then reports the work only if the token is not cancelled. A false
        /// result tells the caller to stop.
        /// </summary>
        protected bool SimulateProgress(int workDone, string workDescription, CancellationToken cancellationToken)
        {
            Thread.Sleep(500);

            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            ReportWorkDone(workDone, workDescription);

            return true;
        }

        protected void ReportWorkDone(int workAmount, string workDescription)
        {
            WorkDone?.Invoke(workAmount, workDescription);
        }
    }
}
