/*
 * Extends the alarm list so that every update for which the base UpdateAlarmList returns true
 * schedules CheckWarnings on the thread pool. Runs are serialized: a new task starts when none is
 * marked running, and otherwise the run is chained as a continuation of the current task.
 * m_bThreadCheckWarnings is the shared running flag, set when a task is started and cleared when a
 * run ends. StopCheckWarningsThread cancels the token and drops the task.
 */
using System.Threading;
using System.Threading.Tasks;
using ZalleLor.Global;

namespace ZalleLor
{
    namespace DotNet
    {
        namespace IOServer
        {
            namespace Alarms
            {
                public partial class AlarmListWarning : AlarmListAdd
                {
                    /// <summary>
                    /// The task runs CheckWarnings once and clears m_bThreadCheckWarnings when it
                    /// ends.
                    /// </summary>
                    private Task m_pThreadCheckWarnings;
                    /// <summary>
                    /// Created afresh for each new task, while continuations reuse the current one,
                    /// so one Cancel stops every chained run that has not yet started.
                    /// </summary>
                    private CancellationTokenSource m_threadCheckWarningsToken;
                    private bool m_bThreadCheckWarnings;

                    public AlarmListWarning()
                    {
                        /* constructor */

                        m_pThreadCheckWarnings = null;
                        m_bThreadCheckWarnings = false;
                    }

                    /// <summary>
                    /// Runs on the finalizer thread. It only cancels the token and drops the task
                    /// reference, without waiting for a running check.
                    /// </summary>
                    ~AlarmListWarning()
                    {
                        /* destructor */

                        StopCheckWarningsThread();
                    }

                    /// <summary>
                    /// Starts a new run when none is marked running; otherwise the check runs once
                    /// more after the running one, so that it sees the new entry.
                    /// </summary>
                    private void StartCheckWarningsThread()
                    {
                        /* start threadfunction */

                        if (m_pThreadCheckWarnings == null || m_bThreadCheckWarnings == false)
                        {
                            m_bThreadCheckWarnings = true;
                            m_threadCheckWarningsToken = new CancellationTokenSource();
                            m_pThreadCheckWarnings = Task.Run(() => ThreadCheckWarnings(), m_threadCheckWarningsToken.Token);
                        }
                        else
                        {
                            // A chained run shares the token of the task that started the chain.
                            m_pThreadCheckWarnings = m_pThreadCheckWarnings.ContinueWith(t => ThreadCheckWarnings(), m_threadCheckWarningsToken.Token);
                        }
                        return;
                    }

                    private void StopCheckWarningsThread()
                    {
                        /* stop threadfunction */

                        if (m_bThreadCheckWarnings == true)
                        {
                            m_bThreadCheckWarnings = false;
                            if (m_threadCheckWarningsToken != null) m_threadCheckWarningsToken.Cancel();
                            m_pThreadCheckWarnings = null;
                        }
                        return;
                    }

                    private uint ThreadCheckWarnings()
                    {
                        /* the threadfunction */

                        m_threadCheckWarningsToken.Token.ThrowIfCancellationRequested();
                        try
                        {
                            return CheckWarnings();
                        }
                        finally
                        {
                            // Cleared on both normal return and exception, so the next
                            // StartCheckWarningsThread call starts a fresh task instead of
                            // chaining.
                            m_bThreadCheckWarnings = false;
                        }
                    }

                    public override bool UpdateAlarmList(AlarmEntry io_paeNewAlarm)
                    {
                        // A check starts only on a true base result, meaning a newly inserted
                        // entry with no earlier entry of the same channel and type.
                        bool bResult = base.UpdateAlarmList(io_paeNewAlarm);
                        if (bResult == true)
                        {
                            StartCheckWarningsThread();
                        }
                        return bResult;
                    }
                }
            }
        }
    }
}
