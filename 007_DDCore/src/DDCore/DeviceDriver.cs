/*
 * Runs one device connection on its own thread and leaves the device-specific steps to subclasses.
 * Start opens the channel, calls Initialize on the caller's thread and launches DriverThread; that
 * thread calls Connect, serves queued requests through Request until stopped, and then calls
 * CleanUp. The status moves from Stopped to Connecting, Running, Stopping and back to Stopped, and
 * is guarded by lock(this). The request queue has its own lock plus a ManualResetEvent that wakes
 * the driver thread. Stop hands shutdown to a separate thread that waits for the driver thread,
 * closes the channel and returns the status to Stopped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using Interfaces;
using CommCore;
using Util;

namespace DDCore {
    public abstract class DeviceDriver {
        private readonly Log m_log;
        /// <summary>
        /// Filled by AddRequest and drained in order by RequestImpl; it is locked on itself,
        /// separately from the status lock.
        /// </summary>
        private readonly Queue<RequestObj> m_requestQueue;
        /// <summary>
        /// Signalled when a request is queued or when a stop must wake the driver thread;
        /// RequestImpl resets it only while holding the queue lock.
        /// </summary>
        private readonly ManualResetEvent m_requestQueueEvent;
        /// <summary>
        /// DriverThread sets this as its last step, and StopDriverThread waits on it before closing
        /// the channel.
        /// </summary>
        private readonly ManualResetEvent m_driverThreadStopped = new ManualResetEvent(false);
        
        /// <summary>
        /// Read and written only under lock(this).
        /// </summary>
        private DeviceDriverStatus m_status;
        /// <summary>
        /// Set by Start and nulled by StopDriverThread after closing it, so Channel is null once a
        /// stop has completed.
        /// </summary>
        private CommChannel m_channel;
        private Thread m_driverThread;

        public event EventHandler StatusChanged;
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
        public abstract bool IsGensetController { get; }
        
        protected DeviceDriver() {
            this.m_log = LogManager.GetLogger(this.GetType());

            this.m_driverThreadStopped = new ManualResetEvent(false);
            this.m_requestQueue = new Queue<RequestObj>();
            this.m_requestQueueEvent = new ManualResetEvent(false);
        }

        public Boolean CanStart {
            get {
                lock(this) {
                    return this.m_status == DeviceDriverStatus.Stopped;
                }
            }
        }

        public Boolean CanStop {
            get {
                lock(this) {
                    return this.m_status == DeviceDriverStatus.Running;
                }
            }
        }

        public DeviceDriverStatus Status {
            get { 
                lock(this) {
                    return this.m_status;
                }
            }
        }

        /// <summary>
        /// Becomes false as soon as Stop sets Stopping, which is what ends the request loop in
        /// RequestImpl.
        /// </summary>
        protected Boolean Running {
            get {
                lock(this) {
                    return this.m_status == DeviceDriverStatus.Running;
                }
            }
        }

        /// <summary>
        /// Not locked; subclasses can rely on it from Initialize through CleanUp.
        /// </summary>
        protected CommChannel Channel {
            get {
                return this.m_channel;
            }
        }

        /// <summary>
        /// Returns true only when the driver was Stopped, the channel opened and Initialize
        /// returned true; the thread is then started and the status becomes Connecting. All of this
        /// runs under lock(this), so a StatusChanged handler on the new thread that reads Status
        /// blocks until Start leaves the lock, and then sees Connecting.
        /// </summary>
        public Boolean Start(CommChannel channel) {
            lock(this) {
                if (this.m_status != DeviceDriverStatus.Stopped) {
                    return false;
                }

                this.m_channel = channel;
                if (this.m_channel.Open()) {
                    Boolean initOk = false;

                    try {
                        // An exception from Initialize counts as a failed initialization, and the
                        // channel is then closed below.
                        initOk = Initialize();
                    } catch (Exception ex) {
                        this.m_log.Error("Start", "DeviceDriver Initialize threw an exception", ex);
                        // discard
                    }
                    if (initOk) {
                        // Cleared before the thread starts, so a later StopDriverThread waits for
                        // this run's thread and not for a signal left by the previous run.
                        m_driverThreadStopped.Reset();

                        this.m_driverThread = new Thread(DriverThread);
                        this.m_driverThread.Start();
                        this.m_status = DeviceDriverStatus.Connecting;
                        return true;
                    } else {
                        this.m_channel.Close();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Accepted only from Running or Connecting. Setting Stopping makes Running false at once.
        /// The actual shutdown runs on a new thread because StopDriverThread waits for the driver
        /// thread to finish, and DriverThread itself calls Stop after a failed connect, so waiting
        /// inline would make that thread wait on itself.
        /// </summary>
        public Boolean Stop() {
            lock(this) {
                if (this.m_status != DeviceDriverStatus.Running && this.m_status != DeviceDriverStatus.Connecting) {
                    return false;
                }

                this.m_status = DeviceDriverStatus.Stopping;
                // Start a new thread because the driver thread has to end:
                (new Thread(this.StopDriverThread)).Start();
            }

            return true;
        }

        /// <summary>
        /// Queues a request for the driver thread only while Running, and returns false otherwise.
        /// After Request has filled in eventArgs, eventHandler is invoked with this driver and
        /// eventArgs. Setting the event after enqueuing wakes RequestImpl if it is waiting.
        /// </summary>
        protected Boolean AddRequest(Object request, Delegate eventHandler, DeviceEventArgs eventArgs) {
            lock(this) {
                if (this.m_status != DeviceDriverStatus.Running) {
                    this.m_log.Error("AddRequest", String.Format("Device driver NOT running, cannot add request: {0}", request));
                    return false;
                }
            }

            lock(this.m_requestQueue) {
                this.m_requestQueue.Enqueue(new RequestObj(request, eventHandler, eventArgs));
            }
            this.m_requestQueueEvent.Set();
            return true;
        }

        /// <summary>
        /// Returns ConnectedDateTimeInvalid for DateTime.MinValue, and ConnectedDateTimeOOR when
        /// the controller clock differs from UtcNow by 1440 minutes (24 hours) or more in either
        /// direction; e.g. a controller 25 hours behind gives 1500 minutes and OOR. The subtraction
        /// ignores DateTime.Kind, so the value is compared as if it were UTC.
        /// </summary>
        protected ConnectionStatus CheckConnectedControllerDateTime(DateTime controllerDateTime) {
            DateTime utcNow = DateTime.UtcNow;
            if (controllerDateTime.Equals(DateTime.MinValue)) {
                this.m_log.Warning("CheckConnectedControllerDateTime", "Controller date/time is INVALID.");
                return ConnectionStatus.ConnectedDateTimeInvalid;
            } else {
                TimeSpan timespan = utcNow.Subtract(controllerDateTime);
                if (Math.Abs(timespan.TotalMinutes) >= 1440) {
                    this.m_log.Warning("CheckConnectedControllerDateTime", String.Format("Controller date/time differs {0} minutes (utcNow - controller date/time).", utcNow.Subtract(controllerDateTime).TotalMinutes));
                    return ConnectionStatus.ConnectedDateTimeOOR;
                } else {
                    return ConnectionStatus.Connected;
                }
            }
        }

        /// <summary>
        /// Runs the subclass Connect inside a progress reporter and reports success for any of the
        /// four Connected statuses, including the clock and flash-load variants. Any other status,
        /// or an exception from Connect, yields false. status and message go back to DriverThread
        /// for the ConnectionStatusChanged event.
        /// </summary>
        private Boolean ConnectImpl(ref ConnectionStatus status, ref String message) {
            Boolean result = false;

            try {
                using (ProgressReporter pr = new ProgressReporter("Controller")) {
                    pr.SetMessage("Connecting...");

                    this.Connect(pr, ref status, ref message);
                    switch (status) {
                        case ConnectionStatus.Connected:
                        case ConnectionStatus.ConnectedDateTimeOOR:
                        case ConnectionStatus.ConnectedDateTimeInvalid:
                        case ConnectionStatus.ConnectedFlashLoadMode:
                            pr.SetFinalMessage("Connected");
                            result = true;
                            break;
                        default:
                            break;
                    }
                }
            } catch(Exception ex) {
                this.m_log.Catastrophic("ConnectImpl", "Fatal error during connect!", ex);
                // discard
            }
            
            return result;
        }

        /// <summary>
        /// Serves requests one at a time on the driver thread until Running turns false.
        /// </summary>
        private void RequestImpl() {
#pragma warning disable IDE0059 // Value assigned to symbol is never used
            Timer keepAliveTimer = null;
#pragma warning restore IDE0059 // Value assigned to symbol is never used
            while (this.Running) {
                RequestObj requestObj = null;

                lock(this.m_requestQueue) {
                    if (this.m_requestQueue.Count == 0) {
                        // Resetting inside the queue lock means that any AddRequest enqueuing
                        // after this point sets the event again afterwards, so the wait below
                        // cannot miss a request.
                        this.m_requestQueueEvent.Reset();
                    } else {
                        requestObj = this.m_requestQueue.Dequeue();
                    }
                }

                if (requestObj != null) {
                    try {
                        // If Request throws, its handler is still called, with Result set to
                        // Exception.
                        this.Request(requestObj.Type, requestObj.EventArgs);
                    } catch (Exception ex) {
                        requestObj.EventArgs.Result = DeviceResult.Exception;
                        this.m_log.Error("RequestImpl", "The device driver threw an exception during request processing", ex);
                    }

                    try {
                        if (requestObj.EventHandler != null) {
                            // The handler is called through reflection on its Invoke method, so
                            // any delegate whose parameters accept (this, DeviceEventArgs) works;
                            // exceptions from it are logged and do not end the loop.
                            MethodInfo mi = requestObj.EventHandler.GetType().GetMethod("Invoke");
                            mi.Invoke(requestObj.EventHandler, new object[] { this, requestObj.EventArgs });
                        } else {
                            this.m_log.Warning("RequestImpl", String.Format("Request {0} did not specify a delegate", requestObj.Type));
                        }
                    } catch (Exception ex) {
                        this.m_log.Catastrophic("RequestImpl", "Error invoking reponse delegate", ex);
                    }
                } else {
                    // if no request, wait
                    if (keepAliveTimer != null) {
                        keepAliveTimer.Dispose();
                        keepAliveTimer = null;
                    }
                    if (this.Running) {
                        // Woken either by AddRequest or by StopDriverThread, after which the loop
                        // re-checks Running.
                        this.m_requestQueueEvent.WaitOne();
                    }
               }
            }

            if (keepAliveTimer != null) {
                keepAliveTimer.Dispose();
            }
        }

        private void CleanUpImpl() {
            try {
                this.CleanUp();
            } catch (Exception ex) {
                this.m_log.Error("CleanUpImpl", "DeviceDriver CleanUp method threw an exception!", ex);
                // discard
            }            
        }

        /// <summary>
        /// Connects, then promotes the status to Running only if it is still Connecting; a Stop
        /// during the connect leaves it at Stopping. It then serves requests, cleans up and reports
        /// NotConnected. After a failed connect it cleans up and calls Stop itself. Setting
        /// m_driverThreadStopped last releases the stopper thread.
        /// </summary>
        private void DriverThread() {
            ConnectionStatus status = ConnectionStatus.NotConnected;
            string message = String.Empty;

            // Raised while the status is Connecting.
            RaiseStatusChangedEvent();

            if (ConnectImpl(ref status, ref message)) {
                lock (this) {
                    if (this.m_status == DeviceDriverStatus.Connecting) {
                        this.m_status = DeviceDriverStatus.Running;
                    }
                }
                RaiseStatusChangedEvent();
                RaiseConnectionStatusChanged(new ConnectionStatusEventArgs(status, message));
                RequestImpl();
                CleanUpImpl();
                RaiseConnectionStatusChanged(new ConnectionStatusEventArgs(ConnectionStatus.NotConnected));
            } else {
                CleanUpImpl();
                RaiseConnectionStatusChanged(new ConnectionStatusEventArgs(ConnectionStatus.NotConnected));
                // Starts the stopper thread; this returns false and does nothing if a stop is
                // already under way.
                Stop();
            }

            this.m_driverThreadStopped.Set();
        }

        /// <summary>
        /// Runs on its own thread while the status is Stopping. Pending requests are dropped
        /// without their handlers being called, the event wakes a waiting RequestImpl, and the
        /// driver thread gets 30 seconds to finish. If it does not finish, it is aborted and
        /// NotConnected is reported here, because that thread will not report it. Only then is the
        /// channel closed and the status set to Stopped.
        /// </summary>
        private void StopDriverThread() {
            RaiseStatusChangedEvent();

            //clear any requests
            lock (this.m_requestQueue) {
                this.m_requestQueue.Clear();
            }

            // Stop DriverThread:
            this.m_requestQueueEvent.Set();
            bool res = this.m_driverThreadStopped.WaitOne(30000, false /*don't exit context*/);

            if (!res) {
                try {
                    this.m_driverThread.Abort();
                } catch (Exception ex) {
                    this.m_log.Error("StopDriverThread", "Failed to abort the DeviceDriver thread!", ex);
                    // discard
                }

                // in worst case drive thread doesn't stop, so report: not connected
                RaiseConnectionStatusChanged(new ConnectionStatusEventArgs(ConnectionStatus.NotConnected));
            }
            
            this.m_channel.Close();
            this.m_channel = null;

            lock (this) {
                this.m_status = DeviceDriverStatus.Stopped;
            }

            RaiseStatusChangedEvent();
        }


        /// <summary>
        /// Called on the caller's thread inside Start, while lock(this) is held and after the
        /// channel has opened; returning false or throwing stops the start and closes the channel.
        /// </summary>
        protected abstract Boolean Initialize();

        /// <summary>
        /// Is called from the driver thread and should connect to the controller.
        /// </summary>
        protected abstract void Connect(ProgressReporter pr, ref ConnectionStatus status, ref String message);

        /// <summary>
        /// Is called from the driver thread.
        /// </summary>
        protected abstract void Request(Object request, DeviceEventArgs args);

        /// <summary>
        /// Called on the driver thread after the request loop ends or after a failed connect,
        /// before the channel is closed; its exceptions are logged and dropped.
        /// </summary>
        protected abstract void CleanUp();

        /// <summary>
        /// Handlers run synchronously on the driver or stopper thread, not on the thread that
        /// called Start or Stop.
        /// </summary>
        private void RaiseStatusChangedEvent() {
            if (this.StatusChanged != null) {
                this.StatusChanged(this, EventArgs.Empty);
            }
        }

        private void RaiseConnectionStatusChanged(ConnectionStatusEventArgs args) {
            if (this.ConnectionStatusChanged != null) {
                this.ConnectionStatusChanged(this, args);
            }
        }

        /// <summary>
        /// Pairs a queued request with the delegate and arguments used to answer it; Type returns
        /// the request object that is passed to Request.
        /// </summary>
        internal class RequestObj {
            private readonly Object m_request;
            private readonly Delegate m_eventHandler;
            private readonly DeviceEventArgs m_eventArgs;

            internal RequestObj(Object request, Delegate eventHandler, DeviceEventArgs eventArgs) {
                this.m_request = request;
                this.m_eventHandler = eventHandler;
                this.m_eventArgs = eventArgs;
            }

            internal Object Type {
                get { return this.m_request; }
            }

            internal Delegate EventHandler {
                get { return this.m_eventHandler; }
            }

            internal DeviceEventArgs EventArgs {
                get { return this.m_eventArgs; }
            }
        }
    }
}
