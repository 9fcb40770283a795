/*
 * Runs a step-by-step actuator identification wizard on the 3D platform view. Each press of Next
 * asks the motion service to move one actuator, then to run a silent check where nothing should
 * move, and the label tells the operator what to look for. Activate wires the Next, Previous and
 * Cancel buttons, resets to Start, starts a background loop and locks the other tabs; Deactivate
 * undoes all of that. The handlers share oState, oIterator, nPost and nPostAbs with the loop,
 * which every 10 ms posts back to the dispatcher to give the current actuator its Test1 or Test2
 * look, and Previous works by resetting and replaying Next one step fewer.
 */
using DevicePanelUI.External;
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace telneno.HWMonitor
{
    /// <summary>
    /// The actuators it steps through come from m_oActuator3DCollection, a dictionary keyed by int
    /// whose values are Actuator3D items.
    /// </summary>
    internal class CalibrationView : Overview
    {
        #region Constants

        private const string IDENTIFICATION_FAIL = "Failed to execute Actuator Identification Test.";
        /// <summary>
        /// {0} is filled with the current actuator's Location, so the shown text depends on how
        /// Location formats itself.
        /// </summary>
        private const string IDENTIFICATION_VERIF_MOVE = "Visually inspect and check that the {0} actuator is moving.";
        private const string IDENTIFICATION_VERIF_NO_MOVE = "Visually inspect and check that no actuator is moving.";
        private const string IDENTIFICATION_COMPLETE = "Actuator Identification Test completed.";
        private const string IDENTIFICATION_START = "Start Actuator Identification Test.";
        private const string IDENTIFICATION_CANCEL = "Actuator Identification Test canceled.";
        private const string IDENTIFICATION_NEXT = "Next";
        private const string IDENTIFICATION_END = "End";

        #endregion

        #region Events

        /// <summary>
        /// Raised by OnStateChange on every transition; End is only announced through this event,
        /// when Next is pressed in Finish.
        /// </summary>
        public delegate void StateChangeHandler(object sender, State oNewState);
        public event StateChangeHandler StateChange;

        #endregion

        #region Enumerations

        /// <summary>
        /// Start waits for the first Next; Test1 is the move test of the current actuator, Test2
        /// the silent test after it; Finish follows success, failure or cancel.
        /// </summary>
        public enum State
        {
            Start,
            Test1,
            Test2,
            Finish,
            End
        }

        #endregion

        #region Constructors

        public CalibrationView(Platform oSelectedPlatform,
            TabItem m_oTabItem,
            HelixViewport3D oViewport3D,
            bool bShowBoxOverview,
            Label m_LblMessage,
            System.Windows.Controls.Button m_BtnNext,
            System.Windows.Controls.Button m_BtnPrevious,
            System.Windows.Controls.Button m_BtnCancel,
            IMotionServiceWrapper m_oMotionServiceWrapper)
            : base(oSelectedPlatform, m_oTabItem, oViewport3D, bShowBoxOverview)
        {
            this.m_BtnNext = m_BtnNext;
            this.m_BtnPrevious = m_BtnPrevious;
            this.m_BtnCancel = m_BtnCancel;
            this.m_LblMessage = m_LblMessage;
            this.m_oMotionServiceWrapper = m_oMotionServiceWrapper;
            this.m_oTabItem = m_oTabItem;

            // Read once and passed unchanged to every TestLocationDevice call.
            nCountActuator = oSelectedPlatform.GetVerticalActuatorCount;
        }

        #endregion

        #region Methods

        private void OnStateChange(State oNewState)
        {
            // Stored before raising the event, so the event fires even when the state is
            // unchanged.
            oState = oNewState;

            if (StateChange != null)
            {
                StateChange(this, oNewState);
            }
        }

        public override void Deactivate()
        {
            // Stopped first, so the device is halted whatever step the wizard had reached when the
            // view is left.
            m_oMotionServiceWrapper.StopLocationDevice();

            base.Deactivate();

            if (oBackgroundWorker != null)
            {
                /*
                 * It is very important to cancel (the thread has), and not only to wait 
                 * so that the thread does not continue indefinitely.
                 */
                oBackgroundWorker.CancelAsync();
                oBackgroundWorker.Dispose();
            }

            // Activate adds these handlers on every activation; without removing them here, a
            // second activation would run each click twice.
            m_BtnNext.Click -= m_BtnNext_Click;
            m_BtnCancel.Click -= m_BtnCancel_Click;
            m_BtnPrevious.Click -= m_BtnPrevious_Click;

            // Re-enables every sibling tab that Activate disabled.
            TabVisibilityChange((TabControl)m_oTabItem.Parent, true);
        }

        public override void Activate()
        {
            // Held true through setup and cleared only once the worker runs and SetStart has reset
            // the counters.
            bWaitClicking = true;

            base.Activate();

            m_BtnNext.Click += m_BtnNext_Click;
            m_BtnCancel.Click += m_BtnCancel_Click;
            m_BtnPrevious.Click += m_BtnPrevious_Click;

            // SetStart sets nPostAbs to 0, so the loop marks nothing until the first Next.
            SetStart();

            // A fresh worker for each activation; the earlier one was cancelled and disposed in
            // Deactivate.
            oBackgroundWorker = new BackgroundWorker()
            {
                WorkerSupportsCancellation = true
            };

            oBackgroundWorker.DoWork += Run;
            oBackgroundWorker.RunWorkerAsync();

            bWaitClicking = false;

            // Locks the other tabs until Deactivate; the tab item's parent must be a TabControl or
            // the cast throws.
            TabVisibilityChange((TabControl)m_oTabItem.Parent, false);
        }

        private void TabVisibilityChange(TabControl oTabControl, bool oValue)
        {
            foreach (TabItem oTabItem in oTabControl.Items)
            {
                if (oTabItem != m_oTabItem)
                {
                    oTabItem.IsEnabled = oValue;
                }
            }
        }

        public void Run(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "Calibration Overview Run";

            // The only way out of this loop is bRunThread turning false.
            while (bRunThread)
            {
                if (!bWaitClicking)
                {
                    // nPostAbs above 0 means at least one Next step was taken since the last start
                    // or cancel, so oIterator points at an actuator.
                    if (nPostAbs > 0)
                    {
                        // BeginInvoke queues the update on the UI thread without waiting, so a new
                        // update is queued about every 10 ms.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                // Checked again because a click may have begun between queuing and
                                // running this action.
                                if (!bWaitClicking)
                                {
                                    if (bRunThread)
                                    {
                                        // Re-applied each tick, so the current actuator keeps its
                                        // test look even if something else resets IsInAlarm; Start
                                        // and Finish leave it alone.
                                        switch (oState)
                                        {
                                            case State.Test1:
                                                oIterator.Current.Value.IsInAlarm = Actuator3D.eState.Test1;
                                                break;
                                            case State.Test2:
                                                oIterator.Current.Value.IsInAlarm = Actuator3D.eState.Test2;
                                                break;
                                        }
                                    }
                                }
                            }
                            catch (Exception oEx)
                            {
                                ErrorClass.GetInstance.Write(oEx);
                            }
                        }));
                    }
                }

                if (bRunThread)
                {
                    // Sleeping only while running lets the loop exit at once when bRunThread
                    // drops.
                    Thread.Sleep(10);
                }
            }
        }

        #region Button Management

        private void m_BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            bWaitClicking = true;

            SetCancel();

            bWaitClicking = false;
        }

        private void m_BtnPrevious_Click(object sender, RoutedEventArgs e)
        {
            bWaitClicking = true;

            // One step fewer than taken: with two actuators, after step 3 (move test of the
            // second) two steps are replayed, landing on the silent test of the first. Each
            // replayed step sends its request to the motion service again.
            int nTempPostAbs = nPostAbs - 1;

            // Resets state, counters and marks, so the replay starts from a stopped device.
            SetStart();

            for (int i = 0; i < nTempPostAbs; i++)
            {
                Next();
            }

            bWaitClicking = false;
        }

        private void m_BtnNext_Click(object sender, RoutedEventArgs e)
        {
            bWaitClicking = true;

            // True means a new move or silent test is shown, so stale Test1/Test2 marks are
            // cleared and the loop then re-marks the current actuator.
            if (Next())
            {
                ClearTest();
            }

            bWaitClicking = false;
        }

        #endregion

        #region State Management

        /// <returns>Tells if a test stage is running.</returns>
        private bool Next()
        {
            // Demande de mouvement des actionneurs
            EMotionServiceTestErrorType result = EMotionServiceTestErrorType.UNKNOWN_ERROR;

            // Each actuator takes two presses. With two actuators: press 1 moves A (nPost 1,
            // nPostAbs 1), 2 silent A, 3 moves B (nPost 2), 4 silent B, 5 Finish (nPostAbs 5), 6
            // announces End.
            switch (oState)
            {
                // SetTest1 only sets the state and a new enumerator; nPost is still 0, so the code
                // below skips the silent branch and runs the first move test.
                case State.Start:
                    SetTest1();
                    break;
                // From Finish, a press only announces End and leaves the counters as they are.
                case State.Finish:
                    OnStateChange(State.End);
                    return false;
                default:
                    // Every actuator has had its move test; the last one may still need its silent
                    // test.
                    if (nPost == m_oActuator3DCollection.Count)
                    {
                        if ((oState == State.Test1) && (nPost > 0))
                        {
                            if (HaveSendTest(ref result))
                            {
                                switch (result)
                                {
                                    case EMotionServiceTestErrorType.SUCCESS:
                                    // A stroke limitation (NO_TEST_REQUIRED) still lets the silent test go ahead, in
                                    // the same way as SUCCESS.
                                    case EMotionServiceTestErrorType.NO_TEST_REQUIRED:
                                        {
                                            // The last silent test is a step too, as in the
                                            // branch below, so Previous can replay it.
                                            nPostAbs++;
                                            SilentTest();
                                            return true;
                                        }
                                    default:
                                        {
                                            SetFail();
                                            return false;
                                        }
                                }
                            }
                        }

                        // Reached from Test2 after the last silent test, or when the silent
                        // request gave UNKNOWN_ERROR; the step still counts, so Previous can
                        // return here.
                        nPostAbs++;
                        SetFinish();
                        return false;
                    }
                    break;
            }

            // Counted before any request, so a failing step below still counts for Previous.
            nPostAbs++;
            // In Test1 after a move test, this press runs the silent test of the same actuator
            // instead of advancing.
            if ((oState == State.Test1) && (nPost > 0))
            {
                if (HaveSendTest(ref result))
                {
                    switch (result)
                    {
                        case EMotionServiceTestErrorType.SUCCESS:
                        case EMotionServiceTestErrorType.NO_TEST_REQUIRED:
                            {
                                SilentTest();
                                return true;
                            }
                        default:
                            {
                                SetFail();
                                return false;
                            }
                    }
                }
            }

            // From Test2, or just after Start, a new move test begins.
            OnStateChange(State.Test1);

            // oIterator is a struct enumerator used through the field, so MoveNext advances the
            // stored one; nPost counts the actuators reached and equals Count at the last one.
            if (oIterator.MoveNext())
            {
                nPost++;
            }
            // The communication unit Id is taken from the parent of the Platform two levels above
            // the actuator; the last argument true goes with the 'is moving' message below.
            result = m_oMotionServiceWrapper.TestLocationDevice(((CommunicationUnit)((Platform)oIterator.Current.Value.Actuator.Parent.Parent).Parent).Id,
                                                                    nCountActuator,
                                                                    oIterator.Current.Value.Actuator.Location.IndexMotion,
                                                                    true);
            // Any result other than SUCCESS ends the wizard, NO_TEST_REQUIRED included, although
            // the silent step accepts it.
            if (result != EMotionServiceTestErrorType.SUCCESS)
            {
                SetFail();
                return false;
            }
            else
            {
                m_LblMessage.Content = string.Format(IDENTIFICATION_VERIF_MOVE, oIterator.Current.Value.Actuator.Location);
            }

            return true;
        }

        private void SilentTest()
        {
            // Only the state and message change; HaveSendTest has already sent the request.
            OnStateChange(State.Test2);
            m_LblMessage.Content = IDENTIFICATION_VERIF_NO_MOVE;
        }

        private bool HaveSendTest(ref EMotionServiceTestErrorType oResult)
        {
            // Same target as the move test in Next, with false as last argument, which goes with
            // the 'no actuator is moving' message.
            oResult = m_oMotionServiceWrapper.TestLocationDevice(((CommunicationUnit)((Platform)oIterator.Current.Value.Actuator.Parent.Parent).Parent).Id,
                                                                    nCountActuator,
                                                                    oIterator.Current.Value.Actuator.Location.IndexMotion,
                                                                    false);

            // UNKNOWN_ERROR means no test was sent, and the caller falls through to the next
            // step instead of showing a silent test or a failure.
            return oResult != EMotionServiceTestErrorType.UNKNOWN_ERROR;
        }

        private void SetFail()
        {
            m_oMotionServiceWrapper.StopLocationDevice();

            // Unlike SetCancel, nPostAbs is kept and Previous enabled, so the operator can step
            // back towards the failing step.
            m_BtnPrevious.IsEnabled = true;
            m_BtnCancel.IsEnabled = false;

            OnStateChange(State.Finish);

            // Next in Finish doesn't read nPost; it's zeroed so a replay starts a fresh count.
            nPost = 0;
            m_LblMessage.Content = IDENTIFICATION_FAIL;
            m_BtnNext.Content = IDENTIFICATION_END;

            ClearTest();
        }

        private void SetFinish()
        {
            m_oMotionServiceWrapper.StopLocationDevice();

            m_BtnPrevious.IsEnabled = true;
            m_BtnCancel.IsEnabled = false;

            OnStateChange(State.Finish);

            nPost = 0;
            m_LblMessage.Content = IDENTIFICATION_COMPLETE;
            m_BtnNext.Content = IDENTIFICATION_END;

            ClearTest();
        }

        /// <summary>
        /// Also used by Previous before replaying; oIterator is not reset here but by SetTest1 on
        /// the first Next.
        /// </summary>
        private void SetStart()
        {
            nPost = 0;
            nPostAbs = 0;

            m_oMotionServiceWrapper.StopLocationDevice();

            m_BtnPrevious.IsEnabled = false;
            m_BtnCancel.IsEnabled = true;

            OnStateChange(State.Start);

            m_LblMessage.Content = IDENTIFICATION_START;
            m_BtnNext.Content = IDENTIFICATION_NEXT;

            ClearTest();
        }

        private void SetTest1()
        {
            m_BtnPrevious.IsEnabled = true;
            m_BtnCancel.IsEnabled = true;

            OnStateChange(State.Test1);

            // A new enumerator makes each pass start at the dictionary's first entry; a Dictionary
            // enumerator becomes invalid if the collection changes during the pass.
            oIterator = m_oActuator3DCollection.GetEnumerator();

            m_BtnNext.Content = IDENTIFICATION_NEXT;
        }

        /// <summary>
        /// nPostAbs is reset too and Previous disabled, so a cancelled run can't be replayed, only
        /// ended with Next.
        /// </summary>
        private void SetCancel()
        {
            m_oMotionServiceWrapper.StopLocationDevice();

            m_BtnPrevious.IsEnabled = false;
            m_BtnCancel.IsEnabled = false;

            OnStateChange(State.Finish);

            nPost = 0;
            nPostAbs = 0;
            m_LblMessage.Content = IDENTIFICATION_CANCEL;
            m_BtnNext.Content = IDENTIFICATION_END;

            ClearTest();
        }

        /// <summary>
        /// Turns test marks back into real status. Stroke 0 always gives NoCommunication, whatever
        /// the mark; otherwise only Test1/Test2 actuators change: Error if IsInAlarm holds for both
        /// true and false, Warning if only for true, Normal if not for true.
        /// </summary>
        private void ClearTest()
        {
            foreach (KeyValuePair<int, Actuator3D> oItem in m_oActuator3DCollection)
            {
                if (oItem.Value.Actuator.Stroke == 0)
                {
                    oItem.Value.IsInAlarm = Actuator3D.eState.NoCommunication;
                }
                else if ((oItem.Value.IsInAlarm == Actuator3D.eState.Test1)
                    || (oItem.Value.IsInAlarm == Actuator3D.eState.Test2))
                {
                    if (oItem.Value.Actuator.IsInAlarm(true))
                    {
                        if (oItem.Value.Actuator.IsInAlarm(false))
                        {
                            oItem.Value.IsInAlarm = Actuator3D.eState.Error;
                        }
                        else
                        {
                            oItem.Value.IsInAlarm = Actuator3D.eState.Warning;
                        }
                    }
                    else
                    {
                        oItem.Value.IsInAlarm = Actuator3D.eState.Normal;
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// A mutable struct: it must stay in this field and be called through it, since a copy
        /// would advance on its own.
        /// </summary>
        private Dictionary<int, Actuator3D>.Enumerator oIterator;

        private readonly System.Windows.Controls.Button m_BtnCancel;
        private readonly System.Windows.Controls.Button m_BtnNext;
        private readonly System.Windows.Controls.Button m_BtnPrevious;
        private readonly Label m_LblMessage;

        /// <summary>
        /// Position of the current actuator in this pass, 1-based; 0 before the first move and
        /// after finish, fail or cancel.
        /// </summary>
        private int nPost;
        /// <summary>
        /// Next steps taken since the last start or cancel; Previous replays this count minus one,
        /// and the loop needs it above 0 to mark anything.
        /// </summary>
        private int nPostAbs;

        /// <summary>
        /// Raised while a handler or setup changes state; the loop marks nothing while it is set.
        /// </summary>
        private bool bWaitClicking;

        private readonly IMotionServiceWrapper m_oMotionServiceWrapper;
        private BackgroundWorker oBackgroundWorker;
        private State oState;

        private readonly int nCountActuator;
        private readonly TabItem m_oTabItem;

        #endregion
    }
}
