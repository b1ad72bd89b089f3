/*
 * Uploads a device configuration over a CommunicationHandler, reads it back into a separate device
 * object and checks that every register of the configuration tables matches. DoWork drives a state
 * machine in a loop: StartUpload queues table writes, Wait4Upload polls the write queue,
 * StartReadback reconnects with a fresh device and requests all reads, Wait4Readback polls the
 * read queue, and Compare checks the values. Bool-returning callbacks can cancel the run or ask
 * for another upload round, and progress events report steps out of StepCount. Configuration and
 * Communication must be set before DoWork runs, because Device reads through Configuration and
 * every state uses the handler.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Zalrirel
{
    public class ConfigDownloader
    {
        /// <summary>
        /// A pair of counts set only by its constructor; DoWork reports progress through
        /// ProgressChangeEventArgs instead.
        /// </summary>
        public class DownloadProgress
        {
            public int
                BytesTotal
            {
                get;
            }

            public int
                BytesProcessed
            {
                get;
            }

            public
                DownloadProgress(
                  int bytesProcessed,
                  int bytesTotal) :
                base()
                {
                BytesProcessed = bytesProcessed;
                BytesTotal = bytesTotal;
                }
        }
        /// <summary>
        /// Countdown in loop passes, not in time: each waiting state decrements it once per pass,
        /// so its real length depends on the delay taken in that pass.
        /// </summary>
        int
            _Timeout;
        /// <summary>
        /// Normal order is Idle, StartUpload, Wait4Upload, StartReadback, Wait4Readback, Compare,
        /// Quit, then back to Idle; Error always goes on to Quit.
        /// </summary>
        public enum DownloaderStates
        {
            Idle = 0,
            StartUpload = 1,
            Wait4Upload = 2,
            StartReadback = 3,
            Wait4Readback = 4,
            Compare = 5,
            Error = 6,
            Quit = 7
        }

        /// <summary>
        /// Reset to zero at the start of DoWork and increased once per finished step, but not reset
        /// when AfterReadback asks for another round, so it can grow past StepCount.
        /// </summary>
        public int
            CurrentStepNumber
        {
            get;
            set;
        }
        public ushort
            FirmwareVersion
        {
            get;
            set;
        }
        /// <summary>
        /// Total and Current are doubles, so Percent divides without integer truncation before
        /// scaling.
        /// </summary>
        public class ProgressChangeEventArgs:
            EventArgs
        {
            public int
                Percent
            {
                // For example, Current 1 and Total 6 give 16.67, cast to 16; Current 7 and Total 6
                // give 116, which is capped at 100. A Total of 0 with a positive Current gives
                // infinity, which is also capped.
                get
                {
                    if ((Current / Total * 100) > 100)
                        return 100;
                    return (int)(Current / Total * 100);
                }

            }

            public
                double
                Total { get; set; }

            public
                double
                Current { get; set; }

            public
                ProgressChangeEventArgs(
                  double total,
                  double current) :
                base()
            {
                Total = total;
                Current = current;
            }

            /// <summary>
            /// Copies both values, so a subscriber that changes its arguments cannot change the
            /// caller's object.
            /// </summary>
            public
              ProgressChangeEventArgs(ProgressChangeEventArgs a) :
                base()
            {
                Total = a.Total;
                Current = a.Current;
            }
        }

        event
            EventHandler<ProgressChangeEventArgs>
            onProgressChanged;
        public event EventHandler<ProgressChangeEventArgs>
            ProgressChange
        {
            add { onProgressChanged += value; }
            remove { onProgressChanged -= value; }
        }

        /// <summary>
        /// Each subscriber gets a fresh copy of the arguments, and any exception from a subscriber
        /// is swallowed so it cannot end a running download.
        /// </summary>
        public virtual void
            OnProgressChanged(
              ProgressChangeEventArgs progressstate)
        {
            if (onProgressChanged != null)
                try { onProgressChanged(this, new ProgressChangeEventArgs(progressstate)); } catch { }
        }

        /// <summary>
        /// With several subscribers, invoking the event returns only the last subscriber's result,
        /// so one handler returning false can be outvoted by a later one returning true.
        /// </summary>
        public
            delegate
            bool
            StateChangedEventDelegate();

        public virtual event StateChangedEventDelegate
            ReadbackStart;

        public virtual event StateChangedEventDelegate
            ReadbackReady;

        public virtual event StateChangedEventDelegate
            BeforeUpload;

        public virtual event StateChangedEventDelegate
            AfterUpload;

        public virtual event StateChangedEventDelegate
            AfterReadback;

        public virtual event StateChangedEventDelegate
            Onerror;

        public virtual event StateChangedEventDelegate
            OnSuccess;

        public virtual event StateChangedEventDelegate
            TaskStart;

        public virtual event StateChangedEventDelegate
            TaskFinished;

        /// <summary>
        /// True from the first pass of DoWork until the Quit state or the exception handler sets
        /// Idle again.
        /// </summary>
        public bool
            InProgress
        {
            get
            {
                return _DownloaderState != DownloaderStates.Idle;
            }
        }

        DownloaderStates
            _DownloaderState;

        DownloaderStates
            _ReadbackState;

        CommunicationHandler
            _Communication;

        public
            CommunicationHandler
            Communication
        {
            get
            {
                return _Communication;
            }
            set
            {
                _Communication = value;
            }
        }

        /// <summary>
        /// Reads through Configuration on each access, so it throws while Configuration is null,
        /// for example after ShutDown.
        /// </summary>
        public
            DIODevice
            Device
        {
            get
            {
                return Configuration.Device;
            }
        }

        /// <summary>
        /// Created anew on every read-back so the values read from the box are kept apart from the
        /// uploaded values still held in Device.
        /// </summary>
        DIODevice
            _ReadBackDevice;

        public string Filename { get; set; } = "";
        /// <summary>
        /// Denominator of progress: five steps are counted in a normal run, and the success path
        /// then reports StepCount out of StepCount, giving 100 percent.
        /// </summary>
        public int StepCount { get; set; } = 6;

        public ConfigDownloader(ushort targetFirmware)
        {
            FirmwareVersion = targetFirmware;
        }

        DIOConfiguration _Configuration;
        public DIOConfiguration Configuration { get => _Configuration; set => _Configuration = value; }

        /// <summary>
        /// Clears the configuration and sets the state to Idle; if DoWork is waiting in a delay,
        /// its loop stops at the next state check.
        /// </summary>
        public void ShutDown()
        {
            Configuration = null;
            _DownloaderState = DownloaderStates.Idle;
            _ReadbackState = DownloaderStates.Idle;
        }

        /// <summary>
        /// Runs one complete upload and verify cycle, or several if AfterReadback keeps returning
        /// true, and returns when the state is back at Idle. Any exception from a state ends the
        /// run through the catch block below.
        /// </summary>
        public async Task DoWork()
        {
            try
            {
                CurrentStepNumber = 0;
                // A false result returns before any state change or connection work, and
                // TaskFinished is not raised.
                if (TaskStart != null)
                    if (!TaskStart())
                        return;
                do
                {
                    switch (_DownloaderState)
                    {
                        case DownloaderStates.Idle:
                            _DownloaderState = DownloaderStates.StartUpload;
                            break;
                        case DownloaderStates.StartUpload:
                            if (BeforeUpload != null)
                                if (!BeforeUpload())
                                {
                                    _DownloaderState = DownloaderStates.Quit;
                                    break;
                                }
                            Configuration.RestoreRegisters();
                            //
                            // Prepare Communication
                            // stop, remove all devices,add device, connect, upload device
                            _Communication.Stop();
                            _Communication.RemoveDevice();
                            _Communication.AddDevice(Device);
                            _Communication.Connect();
                            // Only Configuration tables and writable information tables are written.
                            // Read-only information tables are skipped.
                            var tablesToWrite = Device.Tables.Where(table => table.Type == DIODevice.TableTypes.Configuration
                            || (table.Type == DIODevice.TableTypes.Information && table.Readonly == false)).ToList();
                            // Writes are only queued here; Wait4Upload detects completion when
                            // WriteQCount drops to zero.
                            foreach (var t in tablesToWrite)
                              _Communication.WriteTable(t);
                            // With the 100 ms delay after each waiting pass, 60 passes give the
                            // upload about six seconds before Error.
                            _Timeout = 60;
                            _DownloaderState = DownloaderStates.Wait4Upload;
                            OnProgressChanged(new ProgressChangeEventArgs(StepCount, ++CurrentStepNumber));
                            break;

                        case DownloaderStates.Wait4Upload:
                            if (_Communication.WriteQCount == 0)
                            {
                                if(AfterUpload!=null)
                                if (!AfterUpload())
                                {
                                    _DownloaderState = DownloaderStates.Quit;
                                    break;
                                }
                                // StartReadback waits 200 ms per pass while writes remain, so 20
                                // passes give it about four more seconds.
                                _Timeout = 20;
                                _DownloaderState = DownloaderStates.StartReadback;
                                OnProgressChanged(new ProgressChangeEventArgs(StepCount, ++CurrentStepNumber));
                            }
                            else
                            {
                                if (--_Timeout < 1)
                                    _DownloaderState = DownloaderStates.Error;
                            }
                            break;
                        case DownloaderStates.StartReadback:
                            //
                            // Prepare Communication
                            // stop, remove all devices,add device, connect, read back device
                            if (_Communication.WriteQCount != 0)
                            {
                                // The delay for this state is taken here, because the shared delay
                                // after the switch covers only the two Wait4 states.
                                if (--_Timeout < 1)
                                    _DownloaderState = DownloaderStates.Error;
                                else
                                    await Task.Delay(200);
                                break;
                            }

                            // Only the identity and slave ID are copied; the register values must
                            // come from the box through RefreshAll.
                            _ReadBackDevice = new DIODevice(Device.WhoAmI);
                            _ReadBackDevice.SlaveID = Device.SlaveID;
                            _Communication.Stop();
                            _Communication.RemoveDevice();
                            _Communication.AddDevice(_ReadBackDevice);
                            _Communication.Connect();
                            // Reads are only queued; Wait4Readback moves on once ReadQCount
                            // reaches zero.
                            _Communication.RefreshAll();
                            _DownloaderState = DownloaderStates.Wait4Readback;
                            _Timeout = 60;
                            OnProgressChanged(new ProgressChangeEventArgs(StepCount, ++CurrentStepNumber));
                            break;

                        case DownloaderStates.Wait4Readback:
                            if (_Communication.ReadQCount == 0)
                            {
                                _DownloaderState = DownloaderStates.Compare;
                                OnProgressChanged(new ProgressChangeEventArgs(StepCount, ++CurrentStepNumber));
                            }

                            else
                            {
                                if (--_Timeout < 1)
                                {
                                    // The handler is detached here before Error, and Quit detaches
                                    // it again afterwards.
                                    _Communication.Stop();
                                    _Communication.RemoveDevice();
                                    _DownloaderState = DownloaderStates.Error;
                                }
                            }
                            break;

                        case DownloaderStates.Compare:
                            bool allEqual = true;
                            string errors = "";
                            Decimal v, r;
                            // Only registers from Configuration tables are collected, so the
                            // ParentTable check below always holds for them. Each register is
                            // looked up by UniqName in both devices, so a name missing from the
                            // read-back device would throw, and the outer catch would end the run
                            // as an error.
                            foreach (var i in (from n in Device.Tables where n.Type == DIODevice.TableTypes.Configuration  select n.Registers).SelectMany(i => i).ToListWithEvents())
                            {
                                v = Device[i.UniqName].Value;
                                r = _ReadBackDevice[i.UniqName].Value;
                                if (v != r)
                                    if (Device[i.UniqName].ParentTable.Type == DIODevice.TableTypes.Configuration)
                                    {
                                        errors += i?.ToString() + " config: " + v + " - Box " + r + "\n";
                                        allEqual = false;
                                    }
                            }

                            if (!allEqual)
                            {
                                // The firmware versions of both devices head the list of
                                // mismatches, one line per register showing the uploaded value and
                                // the box value.
                                errors = "Config source firmware: " + Device.FirmwareVersion.ToString() + "\nBox firmware: " + _ReadBackDevice.FirmwareVersion.ToString() + "\n\n" + errors;
                                if(Device.FirmwareVersion != _ReadBackDevice.FirmwareVersion )
                                {
                                    errors += "\n\nPossible you have to update your configuration file!";
                                }
                                // The message box is modal, so DoWork stays in this state until
                                // the user closes it.
                                System.Windows.Forms.MessageBox.Show(errors, "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                _DownloaderState = DownloaderStates.Error;
                            }
                            else
                            {
                                OnProgressChanged(new ProgressChangeEventArgs(StepCount, ++CurrentStepNumber));
                                if (_DownloaderState != DownloaderStates.Error)
                                {
                                    // A true result starts a new upload round without the final
                                    // report or OnSuccess; an exception from the callback is
                                    // swallowed and the run ends as a success.
                                    if (AfterReadback != null)
                                        try
                                        {
                                            if (AfterReadback())
                                            {
                                                _DownloaderState = DownloaderStates.StartUpload;
                                                break;
                                            }
                                        }
                                        catch { }
                                    // Forces 100 percent, since the counted steps may not add up
                                    // to StepCount.
                                    OnProgressChanged(new ProgressChangeEventArgs(StepCount, StepCount));
                                    if (OnSuccess != null)
                                        try { OnSuccess(); } catch { }
                                    _DownloaderState = DownloaderStates.Quit;
                                }
                            }
                            break;

                        // Onerror is raised once here, and any exception from it is ignored so
                        // Quit still follows.
                        case DownloaderStates.Error:
                            if (Onerror != null)
                                try { Onerror(); } catch { }
                            _DownloaderState = DownloaderStates.Quit;
                            break;

                        // Setting Idle ends the loop after this pass, then the link is stopped and
                        // the device removed.
                        case DownloaderStates.Quit:
                            _DownloaderState = DownloaderStates.Idle;
                            _Communication.Stop();
                            _Communication.RemoveDevice();
                            break;
                    }
                    // Only the two polling states pause here; other states move straight on to the
                    // next pass.
                    if (_DownloaderState == DownloaderStates.Wait4Readback
                      || _DownloaderState == DownloaderStates.Wait4Upload)
                        await Task.Delay(100);
                }
                while (_DownloaderState != DownloaderStates.Idle);

                // Raised only when the loop ends normally, including after an error or a cancel
                // inside the loop, but not on the exception path below.
                if (TaskFinished != null)
                {
                    try { TaskFinished(); } catch { }
                }
            }
            catch (Exception)
            {
                // A failure in any state ends the run as the Error and Quit states do.
                if (Onerror != null)
                    try { Onerror(); } catch { }
                // The state is forced to Idle so that InProgress turns false and a later DoWork
                // starts from StartUpload.
                _DownloaderState = DownloaderStates.Idle;
                _Communication.Stop();
                _Communication.RemoveDevice();
            }
        }
    }
}
